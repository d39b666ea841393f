/*
 * Search target whose value is picked from a list: UpdateList reads the distinct values of the
 * column from the trace table as hex, and GetWhere turns the chosen hex into an equal or not-equal
 * condition. UpdateList is protected, so subclasses decide when to refresh it.
 */
using System;
using System.Windows;
using System.Data.SQLite;
using System.Collections.ObjectModel;

namespace aetrace
{
    // 選択できるものをターゲットにしたItem

    public class TraceSearchItemSelection : TraceSearchItem
    {
        private static ReadOnlyObservableCollection<string> termsSearchItemList;

        public TraceSearchItemSelection(string target, string column, string menber)
            : base(target, column, menber)
        {
            if (termsSearchItemList == null) {
                termsSearchItemList = new ReadOnlyObservableCollection<string>(new ObservableCollection<string> { Properties.Resources.SerachTermsMatch, Properties.Resources.SerachTermsMismatch });
            }
        }

        public override ReadOnlyObservableCollection<string> TermsList { get { return termsSearchItemList; } }
        public override Visibility SelectionVisibility { get { return Visibility.Visible; } }

        // 更新リスト取得

        protected ObservableCollection<string> UpdateList(MyDb dB)
        {
            ObservableCollection<string> newlist = new ObservableCollection<string>();
            // The leading empty entry lets the user choose nothing, which GetWhere turns into
            // null.
            newlist.Add("");

            // データベースから
            SQLiteCommand dbCmd = dB.Connection.CreateCommand();
            // Distinct and ordered, so each value appears once, in ascending order.
            dbCmd.CommandText = string.Format("select distinct {0} from trace order by {0};", TargetColumn);

            try {
                // Any exception is swallowed, so the list may be partial or hold only the empty
                // entry; the reader is closed either way.
                using (SQLiteDataReader dbReader = dbCmd.ExecuteReader()) {
                    while (dbReader.Read()) {
                        // Each value is read as an integer and formatted with at least two hex
                        // digits, so 10 becomes "0A" and 300 "12C".
                        int val = Convert.ToInt32(dbReader.GetValue(0));
                        newlist.Add(string.Format("{0:X02}", val));
                    }
                }
            }
            catch {
            }

            dbCmd.Dispose();
            return newlist;
        }

        // 検索文字取得

        public override string GetWhere(int term_idx, string txt)
        {
            if (string.IsNullOrWhiteSpace(txt))
                return null;

            // Only terms 0 and 1 exist here, and the hex text must fit in a byte.
            Byte val = Convert.ToByte(txt, 16);
            switch (term_idx) {
                case 0:
                    return string.Format("({0} == {1})", TargetColumn, val);
                case 1:
                    return string.Format("({0} != {1})", TargetColumn, val);
            }
            return null;
        }
    }
}
