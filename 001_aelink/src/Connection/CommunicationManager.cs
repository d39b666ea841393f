/*
 * Manages the active communication adapter and routes every packet exchange through it. GetPorts
 * lists selectable serial ports and PCI board channels through WMI. Setup picks an adapter from
 * the chosen name and setting, and Open and Close drive it and raise OpenAndClose. Send frames a
 * payload for the adapter's protocol and hands it to DbSend, which raises Sending, performs the
 * exchange, logs it, fills in the PacketAttributes, raises Sended and rethrows any failure. A
 * two-second timer closes an adapter that was opened but no longer reports open, and Lock and
 * UnLock let one thread hold off Send calls from all other threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Management;
using System.Windows.Threading;

namespace aelink.Connection
{
    public class AdpterHelper
    {
        /// <summary>
        /// Private constructor, so the class is used only through its static member.
        /// </summary>
        private AdpterHelper() { }

        // バイナリを文字列にする
        public static string ChgBin2String(byte[] bin)
        {
            string val;
            string ret = "";

            // error check
            if (bin == null)
            {
                return ret;
            }

            // change
            foreach (byte b in bin)
            {
                // Each byte becomes two uppercase hex digits and a space, so {0x0A, 0xFF} gives
                // "0A FF "; null gives "".
                val = Convert.ToString(b, 16);
                val = val.ToUpper();
                if (val.Length == 1)
                {
                    val = "0" + val;
                }

                ret = ret + val + " ";
            }

            // ret
            return ret;
        }

    }

    /// <summary>
    /// Receives the outcome of each exchange: DbSend passes the sent bytes, the reply (null on
    /// failure) and the exception, if any.
    /// </summary>
    public abstract class AdpterLog
    {
        public abstract void ExitPacket(byte[] snd, byte[] rcv, Exception error ,PacketAttributes att);
    }

    /// <summary>
    /// Discards every record.
    /// </summary>
    public class NullAdpterLog : AdpterLog
    {
        public override void ExitPacket(byte[] snd, byte[] rcv, Exception error, PacketAttributes att)
        {
        }
    }



    public class CommunicationManager
    {
        #region setup controll
        DispatcherTimer  timer;
        bool openCtrl;

        /// <summary>
        /// Runs on the dispatcher thread every two seconds. openCtrl is true only after an Open
        /// that left the adapter open, so an adapter that later leaves the open state by itself
        /// gets Close called, which also raises OpenAndClose.
        /// </summary>
        void timer_Tick(object sender
            , EventArgs e)
        {
            if (activeAdpter == null)
            {
                return;
            }
            if (openCtrl && !activeAdpter.IsOpen)
            {
                Close();
            }
        }

        public event Action OpenAndClose;

        #endregion setup controll

        public AdpterLog Log { get; private set; }
        /// <summary>
        /// Starts as a NullAdpter, so members used before Setup see a closed adapter rather than
        /// null.
        /// </summary>
        private CommAdpter activeAdpter = new NullAdpter();
        public CommAdpter Adpter { get { return activeAdpter; } }
        public string AdpterName { get; private set; }
        public string AdpterSetting { get; private set; }
        public Guid AdpterGuid { get { return activeAdpter.Guid; }  }
        public string AdpterSettingMessage
        {
            get
            {
                if(activeAdpter == null)
                {
                    return "";
                }
                return activeAdpter.SettingMessage;
            }
        }

        public CommunicationManager(AdpterLog l)
        {
            Properties.Resource.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            Log = l;

            // A DispatcherTimer ticks on the dispatcher of the thread that creates it, so
            // timer_Tick runs on that thread.
            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0,0,2);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();

        }

        // ポートの取得
        public static List<PortSelectItem> GetPorts()
        {
            List<PortSelectItem> lst = new List<PortSelectItem>();
            GetPortsAddPort(lst);
            GetPortsAddPCI(lst);
            return lst;
        }

        static void GetPortsAddPort(List<PortSelectItem> lst)
        {
            // Matches COM followed by one to three digits, the first not 0. In a device name such
            // as "USB Serial Port (COM12)" it yields "COM12". Every matching device gets the same
            // setting list, which includes "PI", and Setup maps that setting to PiAdpter.
            Regex r = new Regex("(COM[1-9][0-9]?[0-9]?)");
            ManagementClass mcPnPEntity = new ManagementClass("Win32_PnPEntity");
            foreach (ManagementObject mo in mcPnPEntity.GetInstances())
            {
                object o = mo.GetPropertyValue("Name");
                if (o != null)
                {
                    string text = o.ToString();

                    if (r.IsMatch(text))
                    {
                        string[] strPara =
                        { "38400", "115200", "153600", "307200","614400",
                          "38400 loopback", "115200 loopback", "307200 loopback",
                        "PI","etc"};
                        lst.Add(new PortSelectItem(r.Match(text).Value, strPara , text));
                    }
                }
            }
        }

        static void GetPortsAddPCI(List<PortSelectItem> lst)
        {
            // Any WMI failure ends the scan quietly and keeps the entries already added.
            try
            {
                ManagementObjectSearcher searcher
                    = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity");

                // Board numbers start at 1 and count only matching devices.
                int scnt = 1;

                // get board IO BASE Port
                foreach (ManagementObject service in searcher.Get())
                {
                    var str = service.ToString();
                    var mp = str.IndexOf('"');
                    // The text after the first double quote of each object's string form must
                    // begin with this PCI id, and the pattern holds two literal backslashes. Each
                    // match adds Ch1 and Ch2 entries for one board.
                    if (str.Substring(mp + 1).IndexOf("PCI\\\\VEN_1AB2&DEV_0001&SUBSYS_00011AB2&") == 0)
                    {
                        // ok
                        lst.Add(new PortSelectItem(String.Format("PCI Ch1 Board{0}", scnt)));
                        lst.Add(new PortSelectItem(String.Format("PCI Ch2 Board{0}", scnt)));
                        scnt++;
                    }
                }
            }
            catch { }
        }



        public void Setup(string nm, string rt)
        {
            // The setting "PI" selects PiAdpter whatever the name; any other setting picks the
            // adapter from the name prefix. Because the adapter's Setup runs first, a throw there
            // leaves AdpterName and AdpterSetting unchanged.
            if (rt == "PI")
            {
                activeAdpter = new PiAdpter(nm);
            }
            else
            {
                activeAdpter = MakeAdpter(nm);
            }

            if(activeAdpter == null)
            {
                throw new Exception();
            }

            activeAdpter.Setup(rt);

            AdpterName = nm;
            AdpterSetting = rt;
        }


        CommAdpter MakeAdpter(string nm)
        {
            // Prefixes are checked in the order IP, COM, PCI. An unknown prefix returns null,
            // which Setup turns into an exception, and a name shorter than the prefix being
            // compared makes Substring throw.
            if(nm.Substring(0,2) == "IP")
            {
                return new IPAdpter(nm);
            }
            else if(nm.Substring(0,3) == "COM")
            {
                return new PcAdpter(nm);
            }
            else if(nm.Substring(0,3) == "PCI")
            {
                return new PciAelinkAdpter(nm);
            }

            return null;
        }


        public void Open()
        {
            if(activeAdpter == null)
            {
                throw new Exception();
            }
            activeAdpter.Open();
            // openCtrl is read after Open, so the timer acts only if the adapter actually opened.
            OpenAndClose?.Invoke();
            openCtrl = activeAdpter.IsOpen;
        }

        public bool IsOpen
        {
            get
            {
                if (activeAdpter == null)
                {
                    return false;
                }
                else
                {
                    return activeAdpter.IsOpen;
                }
            }
        }

        public void Close()
        {
            if (activeAdpter == null)
            {
                return;
            }
            activeAdpter.Close();
            OpenAndClose?.Invoke();
            openCtrl = activeAdpter.IsOpen;
        }

        public event Action<PacketAttributes> Sending;
        public event Action<PacketAttributes> Sended;

        #region Send
        public void Send(byte[] send, ref byte[] recv, PacketAttributes att)
        {
            var thisThread = System.Threading.Thread.CurrentThread;
            // The thread that called Lock passes straight through, and any other thread blocks
            // until UnLock sets the event. With no lock held the event is set and WaitOne returns
            // at once.
            if(lockThread != thisThread)
            {
                lockEvent.WaitOne();
            }

            var sb = MakePacket(send);
            recv = DbSend(sb, ref recv, att);
        }

        public byte[] DbSend(byte[] cmd, ref byte[] recv, PacketAttributes att)
        {
            // The steps run in a fixed order: record the framed bytes, raise Sending, exchange,
            // log, record the reply or the error text, raise Sended, then rethrow. Sended fires
            // even on failure, with the exception message in RecvByteCodeString.
            if (att != null)
            {
                att.SendByteCode = cmd;
            }
            Sending?.Invoke(att);


            // send
            Exception exc = null;
            try
            {
                activeAdpter.DBSend(cmd, ref recv, att);
            }
            catch (Exception er)
            {
                exc = er;
                // A failed exchange reports a null reply to the log and to the attributes.
                recv = null;
            }

            // 送信データの表示
            if (Log != null)
            {
                Log.ExitPacket(cmd, recv, exc, att);
            }
            if (att != null)
            {
                att.RecvByteCode = recv;
                if (exc == null)
                {
                    att.RecvByteCodeString = Global.ChgBin2String(recv);
                }
                else
                {
                    att.RecvByteCodeString = exc.Message;
                }
            }


            Sended?.Invoke(att);

            if (exc != null)
            {
                // Sendはリスローする。上位にまかせ、ステータスバー更新も禁止する
                throw new Exception(exc.Message, exc);
            }

            return recv;
        }

        public byte[] MakePacketAelink(byte[] bs)
        {
            // Aelink frame: a length byte that counts the whole frame, then the payload, then the
            // sum of all preceding bytes modulo 256. The payload {0x01, 0x02} gives {0x04, 0x01,
            // 0x02, 0x07}.
            var sb = new byte[bs.Length + 2];
            byte sum = (byte)sb.Length;
            sb[0] = (byte)sb.Length;
            for (int i = 1; i < sb.Length - 1; i++)
            {
                sb[i] = bs[i - 1];
                sum += bs[i - 1];
            }
            sb[sb.Length - 1] = sum;

            return sb;
        }

        public byte[] MakePacketCE(byte[] bs)
        {
            // CE frame: a leading 2, a length byte that counts everything after the leading byte,
            // the payload, and a sum that starts from the length byte. The payload {0x01, 0x02}
            // gives {0x02, 0x04, 0x01, 0x02, 0x07}, which the offset-1 sum in ChkPacketCE accepts.
            var sb = new byte[bs.Length + 3];
            byte sum = (byte)(sb.Length - 1);
            sb[0] = 2;
            sb[1] = (byte)(sb.Length - 1);
            for (int i = 2; i < sb.Length - 1; i++)
            {
                sb[i] = bs[i - 2];
                sum += bs[i - 2];
            }
            sb[sb.Length - 1] = sum;

            return sb;
        }

        // パケットの作成
        public byte[] MakePacket(byte[] bs)
        {
            // A protocol other than these two yields null.
            switch (activeAdpter.Protcol)
            {
                case TermProtcol.Aelink:
                    return MakePacketAelink(bs);
                case TermProtcol.Ce:
                    return MakePacketCE(bs);
                default:
                    return null;

            }
        }
        #endregion Send

        #region lock control
        /// <summary>
        /// Starts signalled, so Send does not block until Lock is called.
        /// </summary>
        ManualResetEvent lockEvent = new ManualResetEvent(true);
        Thread lockThread;
        internal void Lock(Thread th)
        {
            lockThread = th;
            lockEvent.Reset();
        }
        internal void UnLock()
        {
            lockThread = null;
            lockEvent.Set();
        }
        #endregion
    }
}
