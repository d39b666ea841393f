/*
 * Loads and saves script text through the Windows file dialogs, and guesses the encoding of opened
 * files from their bytes. Open reads the chosen file into a byte array, passes it to GetCode, and
 * decodes it with the result or with the system default code page when GetCode returns null. Save
 * writes the given text to a file picked in a save dialog. Errors in either path are shown in a
 * message box and are not thrown. GetCode tests the data in order: control bytes, pure 7-bit text,
 * JIS escape sequences, and last, counts of Shift_JIS, EUC-JP and UTF-8 byte sequences.
 */
using Microsoft.Win32;
using System.IO;
using System.Text;

namespace telvito
{
    public class ScriptFile
    {
        public string Path { get; private set; }

        public void Save(string p)
        {
            // The dialog is shown only while Path is null, empty or whitespace.
            if (string.IsNullOrWhiteSpace(Path))
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "text file|*.txt|すべてのファイル|*.*";
                sfd.FilterIndex = 0;
                // ShowDialog returns a nullable bool, so cancel and a null result both skip the
                // write.
                if (sfd.ShowDialog() == true)
                {
                    try
                    {
                        File.WriteAllText(sfd.FileName, p);
                    }
                    catch (System.Exception e)
                    {
                        System.Windows.MessageBox.Show(e.Message);
                    }
                }
            }
        }

        public bool Open(out string txt)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "text file|*.txt|すべてのファイル|*.*";
            ofd.FilterIndex = 0;
            // Set before the dialog so the out parameter has a value when the user cancels.
            txt = "";
            if (ofd.ShowDialog() == true)
            {
                try{
                    using (FileStream fs = new FileStream(ofd.FileName, FileMode.Open, FileAccess.Read))
                   {
                        byte[] bytes = new byte[fs.Length];
                        fs.Read(bytes, 0, bytes.Length);
                        fs.Close();
                        // Text whose encoding is not told by its bytes is read in the system's code page.
                        Encoding encode = GetCode(bytes) ?? Encoding.Default; //エンコード取得
                        txt = encode.GetString(bytes);

                    }
                }catch(System.Exception e){
                    // The error is shown and false returned, so the script in the editor stays.
                    System.Windows.MessageBox.Show(e.Message);
                    return false;
                }
                return true;
            }
            // Reached when the dialog is cancelled.
            return false;
        }

        internal void SaveAs(string p)
        {
        }

        /// <summary>
        /// Returns null when no rule decides. Callers must supply their own fallback.
        /// </summary>
        public static Encoding GetCode(byte[] bytes) {
            const byte Esc = 0x1B;    // ESC
            const byte At = 0x40;     // single 0x40 == "@"
            const byte Dollar = 0x24; // single 0x24 == "$"
            const byte B = 0x42;
            const byte J = 0x4A;

            int bytesLength = bytes.Length;
            byte b1, b2, b3, b4;

            bool err = false;
            // Any byte from 0x00 to 0x06, or 0x7F or 0xFF, marks the data as not text in the byte
            // encodings tested below.
            for (int i = 0; i < bytesLength; i++)
            {//制御コードは不正なコード。
                byte s1 = bytes[i];
                if (s1 <= 0x06 || s1 == 0x7F || s1 == 0xFF)
                {
                    err = true;
                    // A zero byte followed by a byte no higher than 0x7F is taken as UTF-16. For
                    // example, in 41 00 42 00 the 00 at index 1 is followed by 0x42, so the method
                    // returns Unicode.
                    if (s1 == 0x00 && i < bytesLength - 1 && bytes[i + 1] <= 0x7F)
                    {//if used NULL....
                        return Encoding.Unicode;
                    }
                }
            }
            if (err) return null;
            bool bB = true;    // for BINARY-JIS
            // Empty input also ends here as ASCII, because no byte clears bB.
            for (int i = 0; i < bytesLength; i++) {
                b1 = bytes[i];
                if (b1 == Esc || 0x80 <= b1)
                    bB = false;
            }
            if (bB) return Encoding.ASCII;
            // The loop stops two bytes before the end so that i+2 stays in range. Every escape
            // sequence matched here returns code page 50220.
            for (int i = 0; i < bytesLength - 2; i++) {
                b1 = bytes[i];
                b2 = bytes[i + 1];
                b3 = bytes[i + 2];

                if (b1 == Esc) {  // ESC
                    if (b2 == Dollar && b3 == At)  // 'ESC $ @'
                        return Encoding.GetEncoding(50220);//ISO-2022-JP'JIS,50220,50221,50222
                    else if (b2 == Dollar && b3 == B)  // 'ESC $ B'
                        return Encoding.GetEncoding(50220);
                    else if (b2 == 0x28) { // '('
                        if (b3 == B || b3 == J)  // 'ESC ( B' or 'ESC ( J'
                            return Encoding.GetEncoding(50220);
                    }
                    if (b2 == 0x28 && b3 == 0x49) { // 'ESC ( I'
                        return Encoding.GetEncoding(50220);
                    }
                    else if (i < bytesLength - 3) {
                        b4 = bytes[i + 3];
                        if (b2 == Dollar && b3 == 0x28 && b4 == 0x44) //'ESC $ ( D'
                            return Encoding.GetEncoding(50220);
                        else if (i < bytesLength - 5 &&
                                b2 == 0x26 && b3 == At && b4 == Esc &&
                                bytes[i + 4] == Dollar && bytes[i + 5] == B) //'ESC & @ ESC $ B'
                            return Encoding.GetEncoding(50220);
                    }
                }
            }
            // Each counter adds the length of every sequence it matches and skips past it, so that
            // no byte is counted twice. For example, 82 A0 counts 2 for Shift_JIS only, because
            // EUC-JP needs both bytes at 0xA1 or above, and UTF-8 needs a lead byte from 0xC0.
            int cntSJis = 0;
            int cntEucJp = 0;
            int cntUtf8 = 0;
            for (int i = 0; i < bytesLength - 1; i++) {
                b1 = bytes[i];
                b2 = bytes[i + 1];
                if (((0x81 <= b1 && b1 <= 0x9F) || (0xE0 <= b1 && b1 <= 0xFC)) &&
                    ((0x40 <= b2 && b2 <= 0x7E) || (0x80 <= b2 && b2 <= 0xFC))) {
                    // SJIS_C
                    cntSJis += 2;
                    i++;
                }
            }
            for (int i = 0; i < bytesLength - 1; i++) {
                b1 = bytes[i];
                b2 = bytes[i + 1];
                if (((0xA1 <= b1 && b1 <= 0xFE) && (0xA1 <= b2 && b2 <= 0xFE)) ||
                    (b1 == 0x8E && (0xA1 <= b2 && b2 <= 0xDF))) {
                    // EUC_C
                    // EUC_KANA
                    cntEucJp += 2;
                    i++;
                } else if (i < bytesLength - 2) {
                    b3 = bytes[i + 2];
                    if (b1 == 0x8F && (0xA1 <= b2 && b2 <= 0xFE) &&
                            (0xA1 <= b3 && b3 <= 0xFE)) {
                        // EUC_C
                        cntEucJp += 3;
                        i += 2;
                    }
                }
            }
            // For E3 81 82, the Shift_JIS pass counts 2 (the pair E3 81), EUC-JP counts 0, and
            // this pass counts 3, so UTF-8 is returned.
            for (int i = 0; i < bytesLength - 1; i++) {
                b1 = bytes[i];
                b2 = bytes[i + 1];
                if ((0xC0 <= b1 && b1 <= 0xDF) && (0x80 <= b2 && b2 <= 0xBF)) {
                    // UTF8
                    cntUtf8 += 2;
                    i++;
                } else if (i < bytesLength - 2) {
                    b3 = bytes[i + 2];
                    if ((0xE0 <= b1 && b1 <= 0xEF) && (0x80 <= b2 && b2 <= 0xBF) &&
                            (0x80 <= b3 && b3 <= 0xBF)) {
                        // UTF8
                        cntUtf8 += 3;
                        i += 2;
                    }
                }
            }
            // 最も多い文字数で決定
            if (cntEucJp > cntSJis && cntEucJp > cntUtf8) {
                return Encoding.GetEncoding(51932);
            } else if (cntSJis > cntEucJp && cntSJis > cntUtf8) {
                return Encoding.GetEncoding(932);
            } else if (cntUtf8 > cntEucJp && cntUtf8 > cntSJis) {
                return Encoding.UTF8;
            }
            // A tie for the highest count, including all counts being zero, gives null.
            return null;
        }
    }

}
