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
        /// Each term turns the text into bytes and keeps the rows whose data text holds them, as
        /// the data column lists bytes ("34 12"). Values are written low byte first. Text that does
        /// not fit the term throws.
        /// </summary>
        public override string GetWhere(int term_idx, string txt)
        {
            if (string.IsNullOrWhiteSpace(txt))
                return null;

            byte[] val;
            switch (term_idx) {
                case 0:
                    // A hex value takes as many bytes as it needs, so "1234" looks for "34 12".
                    uint v = Convert.ToUInt32(txt, 16);
                    val = BitConverter.GetBytes(v);
                    Array.Resize(ref val, v > 0xFFFFFF ? 4 : v > 0xFFFF ? 3 : v > 0xFF ? 2 : 1);
                    break;
                case 1:
                    // Hex digits in the order typed, so "1234" looks for "12 34"; an odd count
                    // gets a leading zero.
                    if (txt.Length % 2 == 1)
                        txt = "0" + txt;
                    val = new byte[txt.Length / 2];
                    for (int i = 0; i < val.Length; i++)
                        val[i] = Convert.ToByte(txt.Substring(i * 2, 2), 16);
                    break;
                case 2:
                    val = new byte[] { (byte)Convert.ToSByte(txt) };
                    break;
                case 3:
                    val = BitConverter.GetBytes(Convert.ToInt16(txt));
                    break;
                case 4:
                    val = BitConverter.GetBytes(Convert.ToInt32(txt));
                    break;
                case 5:
                    val = new byte[] { Convert.ToByte(txt) };
                    break;
                case 6:
                    val = BitConverter.GetBytes(Convert.ToUInt16(txt));
                    break;
                case 7:
                    val = BitConverter.GetBytes(Convert.ToUInt32(txt));
                    break;
                default:
                    return null;
            }
            return string.Format("({0} like '%{1}%')", TargetColumn, Global.ChgBin2String(val).Trim());
        }
    }
}
