/*
 * Search target for a byte column, offering four comparison terms and building a condition from
 * hex text.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Data.SQLite;

namespace aetrace
{
    // ByteデータセルをターゲットにしたItem

    public class TraceSearchItemByte : TraceSearchItem
    {
        /// <summary>
        /// Shared by every instance and built by the first constructor call, so all byte items
        /// expose the same list object.
        /// </summary>
        private static ReadOnlyObservableCollection<string> termsListNum;

        public TraceSearchItemByte(string target, string column, string menber)
            : base(target, column, menber)
        {
            if (termsListNum == null) {
                termsListNum = new ReadOnlyObservableCollection<string>(new ObservableCollection<string> { Properties.Resources.SerachTermsMatch, Properties.Resources.SerachTermsMismatch, Properties.Resources.SerachTermsExceedsthefollowingvalue, Properties.Resources.SerachTermsBelowthefollowingvalue });
            }
        }

        public override ReadOnlyObservableCollection<string> TermsList { get { return termsListNum; } }
        public override Visibility TextVisibility { get { return Visibility.Visible; } }

        public override string GetWhere(int term_idx, string txt)
        {
            // Blank text yields null instead of a clause.
            if (string.IsNullOrWhiteSpace(txt))
                return null;

            // Hex text is parsed and written back in decimal, so term 2 with "1F" gives "(column >
            // 31)"; a value above FF throws OverflowException and other term indexes return null.
            Byte val = Convert.ToByte(txt, 16);
            switch (term_idx) {
                case 0:
                    return string.Format("({0} == {1})", TargetColumn, val);
                case 1:
                    return string.Format("({0} != {1})", TargetColumn, val);
                case 2:
                    return string.Format("({0} > {1})", TargetColumn, val);
                case 3:
                    return string.Format("({0} < {1})", TargetColumn, val);
            }
            return null;
        }
    }
}
