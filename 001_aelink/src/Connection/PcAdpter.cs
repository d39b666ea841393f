/*
 * Serial-port adapter that exchanges length-prefixed binary packets. Setup, which must run while
 * the port is closed, reads space-separated options; Open and Close wrap the port; DBSend clears
 * the buffers, writes one packet, optionally reads back its own echo, then reads and checks the
 * reply. Every port operation runs under lockEvent, and each way out of a locked method releases
 * it. The device class GUID is looked up once, at construction, through WMI.
 */
using System;
using aelink.Properties;

namespace aelink.Connection
{
    class PcAdpter : CommAdpter
    {
        /// <summary>
        /// Created signaled, this event is the lock: WaitOne takes it and Set frees it. It has no
        /// owner and is not reentrant, so a locked method must not call another, and a missing Set
        /// leaves every later call waiting.
        /// </summary>
        System.Threading.AutoResetEvent lockEvent;
        public System.IO.Ports.SerialPort Port { get; private set; }
        public bool Loopback { get; private set; }

        /// <summary>
        /// シリアルポートの初期化を行う
        /// </summary>
        /// <param name="nm">ポート名</param>
        public PcAdpter(string nm)
        {
            Port = new System.IO.Ports.SerialPort(nm);
            ComGuid = GetComGuid(Port.PortName);
            lockEvent = new System.Threading.AutoResetEvent(true);
        }

        /// <summary>
        /// 設定を行う
        /// </summary>
        /// <param name="setting">設定内容</param>
        public override void Setup(string setting)
        {
            lockEvent.WaitOne();
            if (Port.IsOpen)
            {
                lockEvent.Set();
                throw new Exception(Resource.ExceptionMsg0);
            }

            // Tokens match exactly and in order, so later ones win and unknown ones are ignored.
            // Parity returns to even and loopback to off on each call, but the CE protocol, once
            // chosen, is not reset here. For "19200 odd loopback" the port runs at 19200 baud, odd
            // parity, with loopback.
            var ary = setting.Split(' ');
            Loopback = false;
            Port.Parity = System.IO.Ports.Parity.Even;
            foreach (string s in ary)
            {
                if (s == "loopback")
                    Loopback = true;
                if (s == "even")
                    Port.Parity = System.IO.Ports.Parity.Even;
                if (s == "odd")
                    Port.Parity = System.IO.Ports.Parity.Odd;
                if (s == "non")
                    Port.Parity = System.IO.Ports.Parity.None;
                if (s == "ce")
                    Protcol = TermProtcol.Ce;
                int t;
                // Any integer token is taken as the baud rate.
                if (Int32.TryParse(s, out t))
                    Port.BaudRate = t;
            }
            // This 700 ms is the default read timeout that DBSend saves and restores around
            // per-packet overrides.
            Port.ReadTimeout = 700;

            lockEvent.Set();
        }

        /// <summary>
        /// ポートをオープンする
        /// </summary>
        public override void Open()
        {
            lockEvent.WaitOne();
            try
            {
                Port.Open();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                lockEvent.Set();
            }
        }

        /// <summary>
        /// ポートをクローズする
        /// </summary>
        public override void Close()
        {
            lockEvent.WaitOne();
            try
            {
                Port.Close();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                lockEvent.Set();
            }
        }

        /// <summary>
        /// ポートのオープン状態を返す
        /// </summary>
        public override bool IsOpen { get { return Port.IsOpen; } }

        /// <summary>
        /// 受信データの受信
        /// </summary>
        /// <param name="send">送信データ</param>
        /// <param name="recv">受信データ</param>
        /// <param name="att">パケットの分析データ</param>
        public override void DBSend(byte[] send, ref byte[] recv, PacketAttributes att)
        {
            lockEvent.WaitOne();
            // The timeout is saved once the lock is held, so it is the default and not another
            // packet's override, and it is restored on every way out below.
            var ttw = Port.ReadTimeout;
            // recv is cleared first so a caller that catches an exception sees null rather than a
            // stale reply.
            recv = null;
            if (!Port.IsOpen)
            {
                lockEvent.Set();
                throw new Exception(Resource.ExceptionMsg0);
            }
            // A zero Recvtimeout keeps the default timeout.
            if (att.Recvtimeout != 0)
                Port.ReadTimeout = att.Recvtimeout;
            try
            {
                // Stale bytes are dropped so the next read starts at this packet's reply.
                Port.DiscardInBuffer();
                Port.DiscardOutBuffer();
                Port.Write(send, 0, send.Length);
            }
            catch (Exception e)
            {
                Port.ReadTimeout = ttw;
                lockEvent.Set();
                throw e;
            }
            // With loopback the line returns the sent bytes first; this read consumes that echo,
            // and its result is replaced by the real reply read below.
            if (Loopback)
            {
                try
                {
                    recv = ReadData();
                }
                catch (Exception e)
                {
                    Port.ReadTimeout = ttw;
                    lockEvent.Set();
                    throw new Exception(string.Format(Resource.ExceptionMsgLoopBack, e.Message), e);
                }
                if (recv == null)
                {
                    Port.ReadTimeout = ttw;
                    lockEvent.Set();
                    throw new Exception(Resource.ExceptionMsg1);
                }
            }

            try
            {
                recv = ReadData();
            }
            catch (Exception e)
            {
                Port.ReadTimeout = ttw;
                lockEvent.Set();
                throw new Exception(string.Format(Resource.ExceptionMsgRecv, e.Message), e);
            }
            // The lock is released before the reply is checked, so the two checks below throw
            // without holding it.
            Port.ReadTimeout = ttw;
            lockEvent.Set();
            if (recv == null)
                throw new Exception(Resource.ExceptionMsg2);
            // The error text shows MakeSum of the reply and the reply's last byte, both in hex.
            if (!ChkPacket(send, recv))
                throw new Exception(Resource.ExceptionMsg3 + " [" + Convert.ToString(MakeSum(recv, 0), 16) + "] [" + Convert.ToString(recv[recv.Length - 1], 16) + "]");
        }

        /// <summary>
        /// CE frames start with the byte 2 followed by a count s; the buffer holds s+1 bytes, so
        /// for s = 5 it keeps 2, 5 and four more bytes. Any other first byte or a count of 0 gives
        /// null.
        /// </summary>
        private byte[] ReadData_CE()
        {
            int s;
            byte[] b;
            try
            {
                // ReadByte blocks for up to ReadTimeout; any exception there is wrapped in
                // ExceptionMsg5.
                if (Port.ReadByte() != 2)
                    return null;
                s = Port.ReadByte();
                if (s == 0)
                    return null;
            }
            catch (Exception e)
            {
                throw new Exception(Resource.ExceptionMsg5, e);
            }
            b = new byte[s + 1];
            b[0] = 2;
            b[1] = (byte)s;
            DateTime et = DateTime.Now;
            et = et.AddMilliseconds(700);
            // The rest of the frame must arrive within 700 ms, and Sleep(0) only yields between
            // checks. On timeout the bytes that did arrive, after a leading 2, go into the error
            // text.
            while (Port.BytesToRead < s - 1)
            {
                if (et < DateTime.Now)
                {
                    int v = Port.BytesToRead; byte[] r = new byte[v + 1];
                    r[0] = b[0];
                    Port.Read(r, 1, v);
                    throw new Exception(string.Format(Resource.ExceptionMsg4, AdpterHelper.ChgBin2String(r)));
                }
                System.Threading.Thread.Sleep(0);
            }
            Port.Read(b, 2, s - 1);
            return b;
        }

        /// <summary>
        /// 受信を行う
        /// </summary>
        /// <returns>受信データ</returns>
        private byte[] ReadData()
        {
            // In the default protocol the first byte is the total length including itself: 6 means
            // five more bytes follow, and 0 gives null.
            if (Protcol == TermProtcol.Ce)
                return ReadData_CE();

            int size;
            byte[] ret;
            try
            {
                size = Port.ReadByte();
                if (size == 0)
                    return null;
            }
            catch (Exception e)
            {
                throw new Exception(Resource.ExceptionMsg5, e);
            }
            ret = new byte[size];
            ret[0] = (byte)size;
            DateTime et = DateTime.Now;
            et = et.AddMilliseconds(700);
            while (Port.BytesToRead < size - 1)
            {
                if (et < DateTime.Now)
                {
                    int v = Port.BytesToRead;
                    byte[] r = new byte[v + 1];
                    r[0] = ret[0];
                    Port.Read(r, 1, v);
                    throw new Exception(string.Format(Resource.ExceptionMsg4, AdpterHelper.ChgBin2String(r)));
                }
                System.Threading.Thread.Sleep(0);
            }
            Port.Read(ret, 1, size - 1);
            return ret;
        }

        /// <summary>
        /// For port COM1 after Setup("9600 odd") this reads COM1 9600bps parity=odd.
        /// </summary>
        public override string SettingMessage
        {
            get
            {
                string s = "";

                switch (Port.Parity)
                {
                    case System.IO.Ports.Parity.Even:
                        s += "parity=even";
                        break;
                    case System.IO.Ports.Parity.Odd:
                        s += "parity=odd";
                        break;
                    case System.IO.Ports.Parity.None:
                        s += "parity=none";
                        break;
                }

                s += this.Protcol == TermProtcol.Ce ? " CE" : "";
                s += this.Loopback ? "Loopback" : "";
                return string.Format("{0} {1}bps {2}", Port.PortName, Port.BaudRate, s);
            }
        }

        private Guid ComGuid { get; set; }

        public override Guid Guid
        {
            get
            {
                return ComGuid;
            }
        }

        /// <summary>
        /// The port name is used as a regular expression against the Name of each Plug and Play
        /// entity; the first match with a parsable ClassGuid wins, otherwise Guid.Empty.
        /// </summary>
        private Guid GetComGuid(string port)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(port);
            System.Management.ManagementClass cls = new System.Management.ManagementClass("Win32_PnPEntity");

            foreach (System.Management.ManagementObject entity in cls.GetInstances())
            {
                object o = entity.GetPropertyValue("Name");
                if (o != null)
                {
                    if (reg.IsMatch(o.ToString()))
                    {
                        try
                        {
                            return new Guid(entity.GetPropertyValue("ClassGuid").ToString());
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }

            return Guid.Empty;
        }
    }
}
