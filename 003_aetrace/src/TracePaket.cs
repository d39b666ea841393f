/*
 * Holds one row of the SQLite "trace" table, mapped column by column through LINQ to SQL
 * attributes: the length, address and command or status bytes of a sent and a received frame,
 * their data as space-separated hex text, a timestamp string and an error id. Read-only properties
 * show the header bytes as two-digit hex and decode the data tokens into decimal integers through
 * byte2string, which reads tokens low byte first. The export methods build a tab-separated row, a
 * "send" script line and a C call from the stored fields each time they are called.
 */
using System;
using System.Data.SQLite;
using System.Data.Linq.Mapping;
using System.Windows;

namespace aetrace
{
    [Table(Name = "trace")]
    public class TracePaket
    {
        public TracePaket() { }

        /// <summary>
        /// The primary key "id" serves as the row number and is the first field of the
        /// tab-separated export.
        /// </summary>
        [Column(Name = "id", IsPrimaryKey = true)]
        public Int32 No { get; set; }

        [Column(Name = "add_deta")]
        public string DateTime { get; set; }

        [Column(Name = "send_pkat")]
        public Byte SndPaketLength { get; set; }

        [Column(Name = "send_axis")]
        public Byte SndAddress { get; set; }

        [Column(Name = "send_cmd")]
        public Byte SndCommand { get; set; }

        /// <summary>
        /// Data bytes are held as hex tokens separated by single spaces; the decoders below split
        /// this text, so a null value throws when they run.
        /// </summary>
        [Column(Name = "send_data")]
        public string SndData { get; set; }

        [Column(Name = "recv_pkat")]
        public Byte RcvPaketLength { get; set; }

        [Column(Name = "recv_axis")]
        public Byte RcvAddress { get; set; }

        [Column(Name = "recv_sts")]
        public Byte RcvStatus { get; set; }

        [Column(Name = "recv_data")]
        public string RcvData { get; set; }

        [Column(Name = "err_id")]
        public Int32 Error { get; set; }

        // スマートサーボ送信フレームのAT

        public string SndPaketLengthText { get { return SndPaketLength.ToString("X2"); } }
        public string SndAddressText { get { return SndAddress.ToString("X2"); } }
        public string SndCommandText { get { return SndCommand.ToString("X2"); } }

        // スマートサーボ受信フレームのAT

        public string RcvPaketLengthText { get { return RcvPaketLength.ToString("X2"); } }
        public string RcvAddressText { get { return RcvAddress.ToString("X2"); } }
        public string RcvStatusText { get { return RcvStatus.ToString("X2"); } }

        // このパケットを含むデータベース

        public MyDb DB { get; set; }

        // データ値を数字に変換

        private string byte2string(string[] datas, int offset, int keta) {
            // Combines keta hex tokens starting at offset into one integer, low byte first: tokens
            // {"34","12"} with offset 0 and keta 2 give 0x34 + (0x12 << 8) = 4660, returned as
            // decimal text.
            int val = 0;
            int ketamul = 0;

            for(int ii = offset; ii < offset+keta; ii++) {
                // Each token is parsed as hex, so a non-hex token throws FormatException; the
                // shift grows by 8 per token.
                val += Convert.ToInt32(datas[ii], 16) << ketamul;
                ketamul += 8;
            }

            return val.ToString();
        }

        // スレーブ通信状態メッセージ

        public string SlaveMessage { get {
            return "";
        } }

        // 送信データ

        public string SlaveSendData1 { get {
            // The case comes from the token count minus one, so the last token is never decoded:
            // "01 02 03" gives case 2 and the value 0x0201 = 513. An empty string yields one
            // token, no case matches and the result is empty.
            string[] datas = SndData.Trim().Split(' ');
            switch (datas.Length-1) {
                case 1: // 1バイト送信
                    return byte2string(datas, 0, 1);
                case 2: // 2バイト送信
                    return byte2string(datas, 0, 2);
                case 3: // 3バイト送信
                    return byte2string(datas, 0, 3);
                case 4: // 4バイト送信
                    return byte2string(datas, 0, 4);
                case 5: // 5バイトデータ送信の先頭1バイト
                    return byte2string(datas, 0, 1);
                case 6: // 6バイトデータ送信の先頭4バイト
                    return byte2string(datas, 0, 4);
                case 7: // 7バイトデータ送信の先頭3バイト
                    return byte2string(datas, 0, 3);
                case 8: // 8バイトデータ送信の先頭4バイト
                    return byte2string(datas, 0, 4);
                }

            return "";
        } }

        public string SlaveSendData2 { get {
            // Only counts 5 to 8 carry a second value, read from the tokens right after those
            // SlaveSendData1 takes; shorter data yields an empty string.
            string[] datas = SndData.Trim().Split(' ');
            switch (datas.Length-1) {
                case 5: // 5バイトデータ送信
                    return byte2string(datas, 1, 4);
                case 6: // 6バイトデータ送信の後半2バイト
                    return byte2string(datas, 4, 2);
                case 7: // 7バイトデータ送信
                    return byte2string(datas, 3, 4);
                case 8: // 8バイトデータ送信
                    return byte2string(datas, 4, 4);
                }

            return "";
        } }

        // 受信地データ

        public string SlaveRcevData1 { get {
            // Decodes the received data with the same count-minus-one rule; for counts 5 to 8 the
            // first value covers only the tokens before the four read by SlaveRcevData2.
            string[] datas = RcvData.Trim().Split(' ');

            // 送信処理の数に従って
            switch (datas.Length-1) {
                case 1: // 1バイト受信
                    return byte2string(datas,0,1);
                case 2: // 2バイト受信
                    return byte2string(datas, 0, 2);
                case 3: // 3バイト受信
                    return byte2string(datas, 0, 3);
                case 4: // 4バイト受信
                    return byte2string(datas, 0, 4);
                case 5: // 5バイト受信
                    return byte2string(datas, 0, 1);
                case 6: // 6バイト受信
                    return byte2string(datas, 0, 2);
                case 7: // 7バイト受信
                    return byte2string(datas, 0, 3);
                case 8: // 8バイト受信
                    return byte2string(datas, 0, 4);
                }
            return "";
        } }

        public string SlaveRcevData2 { get {
            string[] datas = RcvData.Trim().Split(' ');

            // 送信処理の数に従って
            switch (datas.Length-1) {
                case 5: // 5バイト受信
                    return byte2string(datas, 1, 4);
                case 6: // 6バイト受信
                    return byte2string(datas, 2, 4);
                case 7: // 7バイト受信
                    return byte2string(datas, 3, 4);
                case 8: // 8バイト受信
                    return byte2string(datas, 4, 4);
                }
            return "";
        } }

        // Excel出力用タブ区切り文字列

        public string ToXlsString() {
            // Fields appear in table order with the header bytes in decimal, unlike the hex Text
            // properties, followed by the four decoded values; every field, the last included,
            // ends with a tab.
            string msg = "";

            msg += this.No.ToString() + "\t";
            msg += this.DateTime + "\t";
                        
            msg += string.Format("{0}\t", this.SndPaketLength);
            msg += string.Format("{0}\t", this.SndAddress);

            msg += string.Format("{0}\t", this.SndCommand);
            msg += this.SndData + "\t";

            msg += string.Format("{0}\t", this.RcvPaketLength);
            msg += string.Format("{0}\t", this.RcvAddress);

            msg += string.Format("{0}\t", this.RcvStatus);
            msg += this.RcvData + "\t";

            msg += this.SlaveSendData1 + "\t";
            msg += this.SlaveSendData2 + "\t";
            msg += this.SlaveRcevData1 + "\t";
            msg += this.SlaveRcevData2 + "\t";

            return msg;
        }

        // ASell用文字列(ElmoさんとかEpos用)
        
        public string ToTelviToString() {
            string msg = "";
            
            // 送信処理
            
            msg = "send ";
            msg = msg + "&h" + this.SndAddressText;
            msg = msg + ",&h" + this.SndCommandText;

            // Here the data is not trimmed and the raw token count is used. Seven tokens become b4
            // and b2 values only when the command's high nibble is 1, otherwise nothing is
            // appended; five or three tokens give one b4 or b2 value; any other count lists each
            // token but the last as &h hex.
            string [] datas = this.SndData.Split(' ');
            switch(datas.Length) {
                case 7: // 6バイトデータ送信
                    if((this.SndCommand & 0xF0) == 0x10) {
                        msg = msg + ",b4(" + byte2string(datas, 0, 4) + ")";
                        msg = msg + ",b2(" + byte2string(datas, 4, 2) + ")";
                    }
                    break;
                case 5: // 4バイト送信
                    msg = msg + ",b4(" + byte2string(datas, 0, 4) + ")";
                    break;
                case 3: // 2バイト送信
                    msg = msg + ",b2(" + byte2string(datas, 0, 2) + ")";
                    break;
                default:// その他もろもろ
                    for(int ii = 0; ii < datas.Length-1; ii++) {
                        msg = msg + ",&h" + datas[ii];
                    }
                    break;
            }

            return msg;
        }

		// C言語用文字列

        public string ToCLanguage() {
            string msg = "";

            // 送信処理

            msg = msg + "0x" + this.SndAddressText;
            msg = msg + ",0x" + this.SndCommandText;

            string[] datas = this.SndData.Split(' ');
            // Counts 5, 3 and 2 give SendVal with the decoded value and its byte count, and 1
            // gives value 0 and length 0, as in "SendVal(0x01,0x10,0,0);". Other counts give
            // SendAry with each token but the last as a \x escape, then that count.
            switch (datas.Length) {
                case 5: // 4バイトデータ送信
                    msg = "SendVal(" + msg + "," + byte2string(datas, 0, 4) + ",4);";
                    break;
                case 3: // 2バイト送信
                    msg = "SendVal(" + msg + "," + byte2string(datas, 0, 2) + ",2);";
                    break;
                case 2: // 1バイト送信
                    msg = "SendVal(" + msg + "," + byte2string(datas, 0, 1) + ",1);";
                    break;
                case 1: // 0バイト送信
                    msg = "SendVal(" + msg + ",0,0);";
                    break;
                default:// その他もろもろ
                        // 送信文字列
                    msg = "SendAry(" + msg + ",\"";
                    for (int ii = 0; ii < datas.Length - 1; ii++) {
                        msg = msg + "\\x" + datas[ii];
                    }
                    int cnt = datas.Length - 1;
                    msg = msg + "\"," + cnt + ");";
                    break;
            }

            return msg;
        }
    }
}
