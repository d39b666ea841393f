/*
 * Receives each finished packet exchange from the aelink connection and turns the sent and
 * received bytes into spaced hex text. For a successful reply it adds the names of the status bits
 * set in the third received byte. It raises InsPacket with this text, then stores the raw bytes
 * and any error message in a trace database, log.aetrs2, in the parameter folder. RecStart and
 * RecEnd only toggle the flag read through IsRec.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace telvito
{
    /// <summary>
    /// One logged packet: the sent bytes, the received bytes (or the error) and the status bits
    /// named, as hex text.
    /// </summary>
    public delegate void InsPacketEvent(string snd, string rcv, aelink.Connection.PacketAttributes att);

    public class MyAdpterLog : aelink.Connection.AdpterLog
    {
        /// <summary>
        /// Each read creates the parameter folder if it is missing.
        /// </summary>
        public static string LogSaveFilePath
        {
            get {
                string path;
                path = Global.AppParameterPath;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                path += @"\log.aetrs2";
                return path; }
        }
        aelink.AETrace.AETraceDB db;
        public MyAdpterLog()
        {
            db = new aelink.AETrace.AETraceDB(LogSaveFilePath);
        }
        /// <summary>
        /// The database is optimised when this logger is finalized.
        /// </summary>
        ~MyAdpterLog()
        {
            db.DBOptimisation();
        }
        public event InsPacketEvent InsPacket;
        bool recCommand;
        public override void ExitPacket(byte[] snd, byte[] rcv, Exception error, aelink.Connection.PacketAttributes att)
        {
            string sendText = ChgBin2String(snd);
            string recvText;
            if (error != null)
            {
                // On failure the text is the error message followed by the received bytes in
                // brackets.
                recvText = error.Message;
                if (recvText != null)
                {
                    recvText += "[" + ChgBin2String(rcv) + "]";
                }
            }
            else
            {
                recvText = ChgBin2String(rcv);
                //引数１バイト目
                if (rcv[2] != 0x00)
                {
                    recvText += ":";
                    //Bit0
                    if ((rcv[2] & 0x01) == 0x01)
                    {
                        recvText += " [Running]";
                    }
                    //Bit1
                    if ((rcv[2] & 0x02) == 0x02)
                    {
                        recvText += " [No command execution(AE only)]";
                    }
                    //Bit2
                    if ((rcv[2] & 0x04) == 0x04)
                    {
                        recvText += " [In alarm]";
                    }
                    //Bit3
                    if ((rcv[2] & 0x08) == 0x08)
                    {
                        recvText += " [Data read request]";
                    }
                    //Bit4
                    if ((rcv[2] & 0x10) == 0x10)
                    {
                        recvText += " [Reclaim command]";
                    }
                    //Bit5
                    if ((rcv[2] & 0x20) == 0x20)
                    {
                        recvText += " [Command error]";
                    }
                    //Bit6
                    if ((rcv[2] & 0x40) == 0x40)
                    {
                        recvText += " [Abnormal]";
                    }
                    //Bit7
                    if ((rcv[2] & 0x80) == 0x80)
                    {
                        recvText += " [Communication error]";
                    }
                }
            }
            if (InsPacket != null)
            {
                InsPacket(sendText, recvText,att);
            }
            // When there is no error, the database gets an empty message.
            db.InsPacket(snd, rcv, error != null ? error.Message : "");
        }
        /// <summary>
        /// Example: {0x0A, 0xFF} gives "0A FF ", with a trailing space; null gives "".
        /// </summary>
        protected string ChgBin2String(byte[] bin)
        {
            string ret = "";
            if (bin == null)
            {
                return ret;
            }
            foreach (byte b in bin)
            {
                string t;
                t = Convert.ToString(b, 16);
                t = t.ToUpper();
                if (t.Length == 1)
                {
                    t = "0" + t;
                }
                ret += t + " ";
            }
            return ret;
        }

        public void RecStart() { recCommand = true; }
        public void RecEnd() { recCommand = false; }

        public bool IsRec { get { return recCommand; } }
    }
}
