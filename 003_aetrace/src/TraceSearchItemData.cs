using System;
using System.Windows;
using System.Data.SQLite;
using System.Collections.ObjectModel;

namespace aetrace
{
    // データデータセルをターゲットにしたItem

    public class TraceSearchItemData : TraceSearchItem
    {
        /// <summary>
        /// This list holds eight terms. The order sets term_idx.
        /// </summary>
        private static ReadOnlyObservableCollection<string> termsListData;

        public TraceSearchItemData(string target, string column, string menber)
            : base(target, column, menber)
        {
            if (termsListData == null) {
                termsListData = new ReadOnlyObservableCollection<string>(new ObservableCollection<string> {
                    Properties.Resources.SerachTermsUd16Contains,
                    Properties.Resources.SerachTermsDu16Contains,
                    Properties.Resources.SerachTerms1bSined,
                    Properties.Resources.SerachTerms2bSined,
                    Properties.Resources.SerachTerms4bSined,
                    Properties.Resources.SerachTerms1bUnsined,
                    Properties.Resources.SerachTerms2bUnsined,
                    Properties.Resources.SerachTerms4bUnsined });
            }
        }

        public override ReadOnlyObservableCollection<string> TermsList { get { return termsListData; } }
        public override Visibility TextVisibility { get { return Visibility.Visible; } }

        /// <summary>
        /// Only term_idx 0–3 give a clause. Indices 4–7 return null.
        /// </summary>
        public override string GetWhere(int term_idx, string txt)
        {
            if (string.IsNullOrWhiteSpace(txt))
                return null;

            // Hex input, with a range of 00–FF. Other text throws.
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
