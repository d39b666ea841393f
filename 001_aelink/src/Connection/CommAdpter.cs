/*
 * Defines the base communication adapter and the record that follows each exchange through it.
 * CommAdpter's virtual members default to a closed adapter whose DBSend does nothing. Concrete
 * adapters override these members and use ChkPacket to check a reply against the sent packet,
 * using the layout and checksum of the protocol. PacketAttributes holds where a request came from,
 * its timeout, and the sent and received bytes and display text.
 */
using System;
using System.Net.Sockets;

namespace aelink.Connection
{
    public class PacketAttributes
    {
        public PacketAttributes(string f = "", int recvtimeout = 0)
        {
            From = f;
            Recvtimeout = recvtimeout;
            IsStetusBarOutoput = true;
        }

        public string From { get; private set; }
        public int Recvtimeout { get; private set; }
        public bool IsStetusBarOutoput { get; set; }
        
        public string SendCommand { get; set; }
        public byte[] SendByteCode { get; set; }
        public byte[] RecvByteCode { get;  set; }

        public string SendByteCodeString { get { return Global.ChgBin2String(SendByteCode); } }
        public string RecvByteCodeString { get; set; }

        public AEScript.CommandSend CommandElement { get; set; }
        public override string ToString()
        {
            return String.Format("{0}:[S]{1} / [R]{2}", From, SendByteCodeString, RecvByteCodeString);
        }

        
    }


    public class NullAdpter : CommAdpter
    {
        public override string SettingMessage
        {
            get
            {
                return String.Format("NullAdpter");
            }
        }
    }

    public class CommAdpter
    {
        public virtual void Setup(string setting) { }

        public virtual void Open() { }

        public virtual void Close() { }

        public virtual bool IsOpen { get { return false; } }

        public virtual void DBSend(byte[] send, ref byte[] recv, PacketAttributes att) { }

        public virtual string SettingMessage
        {
            get
            {
                return "nothing adpter";
            }
        }

        public virtual Guid Guid { get { return Guid.Empty; } }

        public TermProtcol Protcol { get; protected set; }

        /// <summary>
        /// Adds every byte from offset up to but not including the last and keeps the low 8 bits.
        /// For {0x04, 0x10, 0x20, 0x34}, 0x04+0x10+0x20 = 0x34, which matches the final byte.
        /// </summary>
        protected byte MakeSum(byte[] recv, int offset = 0)
        {
            uint sum = 0;

            // sum point 
            for (int i = offset; i < recv.Length - 1; i++)
            {
                sum += recv[i];
            }

            // check sum
            return (byte)(sum & 0xFF);

        }

        /// <summary>
        /// Aelink reply: byte 1 must echo the command byte that was sent, and the last byte must
        /// equal the sum of all bytes before it.
        /// </summary>
        protected bool ChkPacketAelink(byte[] cmd, byte[] recv)
        {
            // check  return cmd
            if (cmd[1] != recv[1])
            {
                return false;
            }

            // check  return sum
            if (MakeSum(recv) != recv[recv.Length - 1])
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// CE reply: the command is at index 2, and the sum starts at index 1, skipping the leading
        /// byte that MakePacketCE sets to 2.
        /// </summary>
        protected bool ChkPacketCE(byte[] cmd, byte[] recv)
        {
            // check  return cmd
            if (cmd[2] != recv[2])
            {
                return false;
            }

            // check  return sum
            if (MakeSum(recv, 1) != recv[recv.Length - 1])
            {
                return false;
            }

            return true;
        }

        protected bool ChkPacket(byte[] cmd, byte[] recv)
        {
            // Any protocol other than the two handled here rejects every reply.
            switch (Protcol)
            {
                case TermProtcol.Aelink:
                    return ChkPacketAelink(cmd, recv);
                case TermProtcol.Ce:
                    return ChkPacketCE(cmd, recv);
                default:
                    return false;
            }
        }
    }
}
