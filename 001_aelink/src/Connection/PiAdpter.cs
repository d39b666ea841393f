/*
 * Serial adapter for a board driven by comma-separated text commands, one per CR-terminated line,
 * each answered by one reply line. Setup fixes the port parameters while the port is closed, and
 * Open resets the board right after opening. DBSend moves a binary packet through the board's
 * registers: each payload byte is written with a WR command, SEND_B starts the transfer, and the
 * reply is read back one value at a time with RD. An AutoResetEvent used as a lock guards Setup,
 * Open, Close and DBSend; GetIn, GetEncoder and GetPosition send single queries.
 */
using System;
using aelink.Properties;

namespace aelink.Connection
{
    /// <summary>
    /// PIタイプ用ドライバ
    /// </summary>
    public class PiAdpter : CommAdpter
    {
        /// <summary>
        /// Created signaled; WaitOne takes it and Set frees it, so each locked method must Set on
        /// every way out.
        /// </summary>
        System.Threading.AutoResetEvent lockEvent;
        public System.IO.Ports.SerialPort Port { get; private set; }

        /// <summary>
        /// シリアルポートの初期化を行う
        /// </summary>
        /// <param name="nm">ポート名</param>
        public PiAdpter(string nm)
        {
            Port = new System.IO.Ports.SerialPort(nm);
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
            Port.Parity = System.IO.Ports.Parity.Even;
            Port.StopBits = System.IO.Ports.StopBits.One;
            // With 500 ms timeouts, a board that does not answer makes ReadLine throw
            // TimeoutException after that long.
            Port.WriteTimeout = 500;
            Port.ReadTimeout = 500;
            Port.BaudRate = 38400;
            // WriteLine and ReadLine in PISend use CR as the line end.
            Port.NewLine = "\r";

            lockEvent.Set();
        }

        /// <summary>
        /// PISend takes no lock itself. The reply is split on commas, and a second field of ERR
        /// throws with the whole reply as message; a reply without a comma throws
        /// IndexOutOfRangeException.
        /// </summary>
        public string PISend(string cmd)
        {
            Port.WriteLine(cmd);
            string s = Port.ReadLine();
            if (s.Split(',')[1] == "ERR")
                throw new Exception(s);
            return s;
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
                // The board is reset right after opening, inside the lock. If the reset fails,
                // the port is closed again and Open throws.
                PISend("00,RESET");
            }
            catch (Exception e)
            {
                Port.Close();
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
        /// Sends 00,RD,&lt;register&gt; and expects ANS in the second field; for a reply split as
        /// x,ANS,12 it returns 12, and any other answer throws an Exception with no message.
        /// </summary>
        public int PIRead(string cmd)
        {

            string[] ps = PISend(String.Format("00,RD,{0}",cmd)).Split(',');
            if (ps[1] != "ANS")
                throw new Exception();
            return Convert.ToInt32(ps[2]);

        }

        /// <summary>
        /// 受信データの受信
        /// </summary>
        /// <param name="send">送信データ</param>
        /// <param name="recv">受信データ</param>
        /// <param name="att">パケットの分析データ</param>
        public override void DBSend(byte[] send, ref byte[] recv, PacketAttributes att)
        {
            lockEvent.WaitOne();
            // recv is cleared first so a caller that catches an exception gets null.
            recv = null;
            if (!Port.IsOpen)
            {
                lockEvent.Set();
                throw new Exception(Resource.ExceptionMsg0);
            }
            try
            {
                // A device that has gone makes the discards throw; the catch below frees the lock.
                Port.DiscardInBuffer();
                Port.DiscardOutBuffer();
                // send[0] is the length and send[0] - 2 bytes from send[1] are the payload: for
                // send[0] = 5, send[1] to send[3] go to X(0) to X(2), then SEND_B is told 3 bytes.
                for (int n = 0; n < send[0] - 2; n++)
                {
                    PISend(string.Format("00,WR,X({0}),{1}", n, send[n + 1]));
                }
                PISend(string.Format("00,SEND_B,0,0,{0},1,0", send[0] - 2));


            }
            catch (Exception e)
            {
                lockEvent.Set();
                throw e;
            }

            try
            {
                // Y(0) gives the reply length, which also becomes recv[0]; Y(1) onward fill the
                // rest, so a length of 4 reads Y(1) to Y(3). A length of 0 fails on recv[0] and is
                // reported as a receive error.
                recv = new byte[PIRead("Y(0)")];
                recv[0] = (byte)recv.Length;
                for (int n = 1; n < recv[0]; n++)
                {
                    recv[n] = (byte)PIRead(string.Format("Y({0})", n));
                }
            }
            catch (Exception e)
            {
                lockEvent.Set();
                throw new Exception(string.Format(Resource.ExceptionMsgRecv, e.Message), e);
            }
            lockEvent.Set();
            if (recv == null)
                throw new Exception(Resource.ExceptionMsg2);
            // The error text shows MakeSum of the reply and its last byte, both in hex.
            if (!ChkPacket(send, recv))
                throw new Exception(Resource.ExceptionMsg3 + " [" + Convert.ToString(MakeSum(recv, 0), 16) + "] [" + Convert.ToString(recv[recv.Length - 1], 16) + "]");
        }

        /// <summary>
        /// 受信を行う
        /// </summary>
        /// <returns>受信データ</returns>
        private byte[] ReadData()
        {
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

        public override string SettingMessage
        {
            get
            {
                // After Setup this reads like COM1 38400bps.
                return string.Format("{0} {1}bps", Port.PortName, Port.BaudRate);
            }
        }

        /// <summary>
        /// The WMI lookup runs on every read of Guid; the port name is matched as a regular
        /// expression against each Plug and Play entity's Name, and the first match with a parsable
        /// ClassGuid wins, else Guid.Empty.
        /// </summary>
        public override Guid Guid
        {
            get
            {
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(Port.PortName);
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

        /// <summary>
        /// 接点入力読み取り
        /// </summary>
        /// <param name="port">0x00～0x0f列</param>
        /// <returns>1010 ・・・ など。右から順にポートの値が返る</returns>
        public int GetIn(int port)
        {
            // Same reply rule as PIRead: the third field of an ANS answer is returned and anything
            // else throws. The port number is sent in decimal.
            string[] ps = PISend(String.Format("00,IN,{0}", port)).Split(',');
            if (ps[1] != "ANS")
                throw new Exception();
            return Convert.ToInt32(ps[2]);
        }

        /// <summary>
        /// エンコーダの値を読む
        /// </summary>
        /// <returns>エンコーダの物理値</returns>
        public int GetEncoder(int port)
        {

            string[] ps = PISend(String.Format("00,EPOS,{0}", port)).Split(',');
            if (ps[1] != "ANS")
                throw new Exception();
            return Convert.ToInt32(ps[2]);
        }

        /// <summary>
        /// 指令位置を返す
        /// </summary>
        /// <returns>ステップモータの指令位置値</returns>
        public int GetPosition(int port)
        {
            string[] ps = PISend(String.Format("00,POS,{0}", port)).Split(',');
            if (ps[1] != "ANS")
                throw new Exception();
            return Convert.ToInt32(ps[2]);
        }

    }
}
