using aelink.Connection;
using System;
using System.Linq;

namespace aelink
{
    public class SimpleCom
    {
        public event Action<PacketAttributes> Sended;

        /// <summary>
        /// Forwards send events unless LogOff is set, so callers can mute logging without
        /// unsubscribing.
        /// </summary>
        private void Comm_Sended(PacketAttributes obj)
        {
            if (LogOff)
            {
                return;
            }
            
            Sended?.Invoke(obj);
        }

        /// <summary>
        /// Simple Command
        /// </summary>
        /// <param name="adr">A-Type : AnPort_No(0x01 to 0x32). B-Type : Device Address(0x01 to 0xFF). C-Type : Device Address(0x80 to 0x9F). C-IO : Device Address(0xE0 to 0xEF) Please set the switch on the AB-01CT to 0x90, 0xA0, 0xB0, and 0xC0 and use the mode to output the LCD.</param>
        /// <param name="cmd">Command code</param>
        /// <param name="keta">send argument count</param>
        /// <param name="val">send argument data</param>
        /// <returns></returns>
        public int SendValue(byte adr,byte cmd, int keta = 0, int val = 0) {
            var sd = new byte[2 + keta];
            byte[] rv = null;
            sd[0] = adr;
            sd[1] = cmd;
            for (int i = 0; i < keta; i++)
            {
                // Argument bytes go out least significant first: keta 2 and val 0x1234 give 0x34,
                // 0x12.
                sd[2 + i] = (byte)((val >> (8 * i)) & 0xFF);
            }

            Comm.Send(sd, ref rv, new PacketAttributes(""));

            uint ret = 0;
            // rv[0] is the packet length; subtracting length, cmd, status and sum bytes leaves the
            // data bytes, capped at four for an int. A length of 9 reads 4 bytes, and a length of
            // 4 or less reads none.
            for (int i = 0; i < Math.Min(4, rv[0] - 4); i++)
            {
                int shift = 8 * i;
                ret |= ((uint)rv[3 + i]<<shift) & (0xFFu << shift);
            }

            return (int)ret;
        }

        /// <summary>
        /// Polls command 2 until bit 0 of the reply clears; Sleep(0) only yields, so the loop spins
        /// without any timeout.
        /// </summary>
        public void MoveWait(byte target)
        {
            int st ;
            do
            {
                st = SendValue(target, 2);
                System.Threading.Thread.Sleep(0);
            } while ((st & 0x01) != 0);

        }

        public bool LogOff { get; set; }

        public SimpleCom(CommunicationManager com)
        {
            Comm = com;
            Comm.Sended += Comm_Sended;
        }

        public CommunicationManager Comm { get; private set; }
    }
}
