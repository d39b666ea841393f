/*
 * Search target for a numeric column, offering the same four comparison terms as the byte target
 * but accepting up to eight hex digits.
 */
using System;
using System.Windows;
using System.Data.SQLite;
using System.Collections.ObjectModel;

namespace aetrace {
    // Int4データセルをターゲットにしたItem

    public class TraceSearchItemNum : TraceSearchItem
    {
        /// <summary>
        /// A static list of its own, separate from the byte target's, built once by the first
        /// constructor call.
        /// </summary>
        private static ReadOnlyObservableCollection<string> termsListNum;

        public TraceSearchItemNum(string target, string column, string menber)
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
            if (string.IsNullOrWhiteSpace(txt))
                return null;

            // Convert.ToInt32 with base 16 reads eight digits as two's complement, so "FFFFFFFF"
            // becomes -1 and term 0 gives "(column == -1)"; blank text and unknown term indexes
            // yield null.
            int val = Convert.ToInt32(txt, 16);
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
