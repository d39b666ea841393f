/*
 * Script command "send": the constructor turns the comma-separated blocks after the keyword into
 * ByteStreem once, at parse time. A block starting with b gives a value with an explicit byte
 * count, one starting with & gives hex digits, and any other is a decimal integer sized
 * automatically; values are stored low byte first. ExecCommand checks that the manager exists and
 * is open, and Comm logs the MakePacket form as [S], sends ByteStreem with a PacketAttributes
 * naming this command and logs the reply as [R].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aelink.Connection;

namespace aelink.AEScript
{
    public class CommandSend : CommandElement
    {
        public Byte[] ByteStreem { get; protected set; }

        public CommandSend(ExecStream es, string cmd)
            : base(es, cmd)
        {
            // A line without a space, such as send alone, is rejected.
            int i = cmd.IndexOf(' ');
            if (i < 0)
                throw new Exception(Properties.Resource.ParserError3);

            string[] blks = cmd.Substring(i).Trim().Split(',');
            List<byte> blist = new List<byte>();
            foreach (string z in blks)
            {
                string blk = z.Trim().ToLower();
                // Empty blocks, as from a trailing comma, are skipped.
                if (blk.Length == 0)
                    continue;
                // A one-character block cannot carry a prefix and goes straight to the decimal
                // parser.
                if (blk.Length <= 1)
                {
                    ChgDec(blk, blist, Int32.MaxValue);
                    continue;
                }
                switch (blk.Substring(0, 1))
                {
                    case "b":
                        ChgDec(blk, blist);
                        break;
                    case "&":
                        ChgHex(blk, blist);
                        break;
                    default:
                        ChgDec(blk, blist, Int32.MaxValue);
                        break;
                        
                }

            }
            ByteStreem = blist.ToArray();
        }

        /// <summary>
        /// Parses b&lt;count&gt;(&lt;value&gt;): the count is the single digit after b and the
        /// value a 64-bit integer. For b2(300) it adds 0x2C then 0x01, and a count of 0 adds
        /// nothing.
        /// </summary>
        private void ChgDec(string blk, List<byte> list)
        {
            blk = blk.Trim();
            uint size;
            Int64 val;
            string ss;
            try
            {
                int open = blk.IndexOf('(');
                int close = blk.IndexOf(')');
                ss = blk.Substring(open + 1, close - open - 1);
                ss = ss.Trim();
            }
            catch
            {
                throw new Exception("Syntax error b$$(@@) $$ =1-8 @@ =64bit value size");
            }

            try
            {
                size = Convert.ToUInt32(blk.Substring(1, 1));
            }
            catch
            {
                throw new Exception("Syntax error b$$(@@) $$ =1-8 @@ =64bit value size");
            }

            try
            {
                val = Convert.ToInt64(ss);
            }
            catch
            {
                throw new Exception("Syntax error b$$(@@) $$ =1-8 @@ =64bit value size");
            }

            for (int n = 0; n < size; n++)
            {
                list.Add((byte)(val & 0xff));
                val >>= 8;
            }
        }

        private void ChgHex(string blk, List<byte> list)
        {
            if (blk[0] != '&')
            {
                throw new Exception(string.Format("Syntax error invalid character detect [{0}]", blk[0]));
            }
            if ((blk[1] != 'h') && (blk[1] != 'H'))
            {
                throw new Exception(string.Format("Syntax error invalid character detect [{0}]", blk[1]));
            }
            byte[] dat = StringToHex(blk.Substring(2));
            list.AddRange(dat);
        }

        /// <summary>
        /// Odd-length input gets a leading zero, so 1ff becomes 01 ff. Empty input, more than 255
        /// bytes or any non-hex pair throws.
        /// </summary>
        public static byte[] StringToHex(string src)
        {
            if ((src.Length % 2) == 1) // 偶数にする
                src = "0" + src;
            int SrcLen = src.Length / 2;
            if (SrcLen == 0)
                throw new Exception("[ &h" + src + " ] This is no data");
            byte[] dst = new byte[SrcLen];
            if (SrcLen > 255)
                throw new Exception("[ &h" + src + " ] This is big data");
            try
            {
                for (int i = 0; i < SrcLen; i++)
                    dst[i] = Convert.ToByte(src.Substring(i * 2, 2), 16);
            }
            catch
            {
                throw new Exception("[ &h" + src + " ] Illegal character encountered");
            }
            return dst;
        }

        /// <summary>
        /// A size of Int32.MaxValue means pick the width from the magnitude: under 127 one byte,
        /// under 32767 two, under 8388607 three, otherwise four. So -5 gives 0xFB, 127 gives 0x7F
        /// 0x00 and 200 gives 0xC8 0x00.
        /// </summary>
        private void ChgDec(string blk, List<byte> list, int size)
        {
            Int32 d;
            if (!Int32.TryParse(blk, out d))
                throw new Exception(string.Format("Syntax error {0}", blk));
            if (size == Int32.MaxValue)
            {
                long a = Math.Abs((long)d);
                int s = 0;
                if (a <= (long)Int32.MaxValue + 1)
                    s = 4;
                if (a < 8388607)
                    s = 3;
                if (a < 32767)
                    s = 2;
                if (a < 127)
                    s = 1;
                size = s;
            }
            if (size > 4)
                throw new Exception("Size error The block should not exceed 4 bytes");
            if (size == 0)
                throw new Exception("Size error The block can not be 0 bytes");
            for (int n = 0; n < size; n++)
            {
                list.Add((byte)(d & 0xff));
                // The arithmetic shift keeps the sign, so negative values fill higher bytes with
                // 0xFF.
                d >>= 8;
            }
        }
        public override string Command { get { return "send"; } }

        /// <summary>
        /// Each failure is written to the stream as a ComError0 message and returns false; the
        /// reply text from Comm is not used here.
        /// </summary>
        public override bool ExecCommand(CommunicationManager cm, ExecStream es)
        {
            if (cm == null)
            {
                es.ErrorWriteLine(string.Format(Properties.Resource.ComError0, Properties.Resource.ComError1));
                return false;
            }
            if (!cm.IsOpen)
            {
                es.ErrorWriteLine(string.Format(Properties.Resource.ComError0, Properties.Resource.ComError2));
                return false;
            }
            try
            {
                Comm(cm, es);
            }
            catch (Exception e)
            {
                es.ErrorWriteLine(string.Format(Properties.Resource.ComError0, e.Message));
                return false;
            }

            return true;
        }

        protected virtual string Comm(CommunicationManager cm, ExecStream es)
        {
            string st;
            byte[] recv = new byte[255];
            st = Global.ChgBin2String(cm.MakePacket(this.ByteStreem));
            PacketAttributes att = null;

            if (es != null)
            {
                es.WriteLine(string.Format("[S]:{0}", st));
                es.Flash();
                // Without a stream the packet attributes get an empty source.
                att = new PacketAttributes(es.From, 0);
            }
            else
                att = new PacketAttributes("", 0);
            att.SendCommand = CommandText;
            att.CommandElement = this;

            cm.Send(this.ByteStreem, ref recv, att);

            st = Global.ChgBin2String(recv);
            // The attributes object passed to Send gets the reply text only after the call
            // returns.
            att.RecvByteCodeString = st;
            if (es != null)
            {
                es.WriteLine(string.Format("[R]:{0}", st));
                es.Flash();
            }
            return st;
        }
    }
}
