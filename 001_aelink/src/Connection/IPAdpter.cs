/*
 * Exchanges Aelink packets with a device over UDP. The name supplies the address and port, and
 * Open creates the socket. DBSend wraps each packet in a 16-byte header with a marker and sequence
 * number, waits for one reply datagram, checks its status word, length and packet checksum, and
 * returns the embedded packet. An AutoResetEvent serialises Open, Close and DBSend, so only one of
 * them uses the socket at a time.
 */
using System;
using System.Net;
using aelink.Properties;
using System.Net.Sockets;
using System.Threading;

namespace aelink.Connection
{
    class IPAdpter : CommAdpter
    {
        private UdpClient Udp { get; set; }
        IPAddress address;
        ushort port;
        private IPEndPoint m_ipEndPoint;
        AutoResetEvent lockEvent;
        const int ethTimeout = 5000;

        public IPAdpter(string nm)
        {
            // Expects a name of the form IP:address:port; the parts at index 1 and 2 are parsed,
            // so a missing part makes the constructor throw.
            var str = nm.Split(':');
            address = IPAddress.Parse(str[1]);
            port = System.Convert.ToUInt16(str[2]);

            // Created signalled, so the first WaitOne passes; each WaitOne then holds the event
            // closed until the matching Set.
            lockEvent = new AutoResetEvent(true);
        }

        public override bool IsOpen
        {
            get
            {
                return Udp != null;
            }
        }

        public override string SettingMessage
        {
            get
            {
                return String.Format("{0}:{1}", address.ToString(), port);
            }
        }

        public override void Close()
        {
            lockEvent.WaitOne();
            if (Udp != null)
            {
                Udp.Close();
                Udp = null;
            }
            lockEvent.Set();
        }


        ushort send_id = 0;
        /// <summary>
        /// 16 header bytes plus room for a 256-byte packet. The whole buffer is sent each time, and
        /// a longer packet makes BlockCopy throw.
        /// </summary>
        byte[] send_data = new byte[16 + 256];

        public override void DBSend(byte[] send, ref byte[] recv, PacketAttributes att)
        {
            lockEvent.WaitOne();

            recv = null;
            if (!IsOpen)
            {
                lockEvent.Set();
                throw new System.Exception(Resource.ExceptionMsg0);
            }

            // The lock is held through the whole exchange, so two senders or a Close cannot
            // share the send buffer, the sequence number or the socket.
            try
            {
                byte[] rbuf;
                ushort rsts;

                // force recv clear
                Udp.Client.ReceiveTimeout = 1;
                // With the 1 ms timeout set just above, this loop drains stale datagrams from
                // earlier exchanges so that the next Receive reads the reply to this request. The
                // 5 s timeout is restored before sending.
                while (Udp.Available != 0)
                {
                    IPEndPoint tmpp = null;

                    try
                    {
                        Udp.Receive(ref tmpp);
                    }
                    catch
                    {
                        break;
                    }

                }
                Udp.Client.ReceiveTimeout = ethTimeout;

                send_data[0] = (byte)'E';           // ether mark
                send_data[1] = (byte)'2';           // ether mark
                send_data[2] = (byte)'A';           // Aelink code
                send_data[3] = (byte)'C';

                // The sequence number is little-endian in bytes 14 and 15 and wraps from 65535 to
                // 0.
                send_data[14] = (byte)(send_id >> 0);
                send_data[15] = (byte)(send_id >> 8);
                send_id++;

                // data copy aelinkpacket
                Buffer.BlockCopy(send, 0, send_data, 16, send.Length);

                try
                {
                    Udp.Send(send_data, send_data.Length, m_ipEndPoint);
                    IPEndPoint remote = null;
                    rbuf = Udp.Receive(ref remote);
                }
                catch (Exception er)
                {
                    throw new System.Exception(Resource.ExceptionMsgEth, er);
                }
                if (rbuf == null || rbuf.Length < 17)
                {
                    throw new System.Exception(Resource.ExceptionMsgRecv);
                }

                // Result size
                rsts = rbuf[9];
                // The status word is little-endian in reply bytes 8 and 9. Bit 0 set marks
                // failure, which is reported with the word as four hex digits, for example
                // [0x0001].
                rsts <<= 8;
                rsts |= rbuf[8];

                if ((0x1 & rsts) != 0)
                {
                    // not success
                    throw new System.Exception(Resource.ExceptionMsg2 + "[0x" + String.Format("{0:X4}", rsts) + "]");
                }

                // fetch 
                if (rbuf[16] < 2 || 16 + rbuf[16] > rbuf.Length)
                {
                    throw new System.Exception(Resource.ExceptionMsgRecv);
                }
                // Byte 16 is the embedded packet's own length byte and was checked to be at least
                // 2 and to fit. With a 20-byte reply and rbuf[16] = 4, recv gets reply bytes 16 to
                // 19.
                recv = new byte[rbuf[16]];
                Buffer.BlockCopy(rbuf, 16, recv, 0, recv.Length);

                // check aelink packet
                if (!ChkPacket(send, recv))
                {
                    throw new System.Exception(Resource.ExceptionMsg3 + " [" + System.Convert.ToString(MakeSum(recv), 16) + "] [" + System.Convert.ToString(recv[recv.Length - 1], 16) + "]");
                }
            }
            finally
            {
                lockEvent.Set();
            }
        }

        public override void Open()
        {
            lockEvent.WaitOne();

            // 通信Opne
            try
            {
                // Only builds the endpoint and an unconnected UdpClient, with no data exchanged,
                // so IsOpen turns true even if the device cannot be reached.
                m_ipEndPoint = new IPEndPoint(address, port);
                Udp = new UdpClient();
                Udp.Client.ReceiveTimeout = ethTimeout;
                return;
            }
            catch (Exception er)
            {
                throw er;
            }
            finally
            {
                lockEvent.Set();
            }
        }
    }
}
