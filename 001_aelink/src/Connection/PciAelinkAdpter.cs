/*
 * Adapter for a PCI board reached through native calls in a driver DLL. The constructor reads the
 * channel and board from the setting text; a named system mutex serializes the driver across
 * threads and processes, and taking it also selects this adapter's board once open. Open starts
 * the driver and rewrites three words in board memory, DBSend hands one packet to AelSend and
 * copies back the reply, and the static get and set helpers access board memory one byte per
 * address.
 */
using System;
using aelink.Properties;

namespace aelink.Connection
{
    /// <summary>
    /// PCIオプションのドライバ
    /// </summary>
    class PciAelinkAdpter : CommAdpter
    {
        /// <summary>
        /// Set only by Open and Close; IsOpen reports it and Lock uses it to decide whether to
        /// select the board.
        /// </summary>
        bool isopen;
        string setting;
        int ch;
        int board;
        const string mutex_id = "telvito_pci";

        //同じ番号の名称付きミューテックスを使うプロセス間で、排他処理できる
        System.Threading.Mutex sendMutex;

        [System.Runtime.InteropServices.DllImport("HLSCPCI.dll", EntryPoint = "HlsOpen", SetLastError = true)]
        static extern bool HlsOpen(UInt16 mode);

        [System.Runtime.InteropServices.DllImport("HLSCPCI.dll", EntryPoint = "HlsClose", SetLastError = true)]
        static extern bool HlsClose();

        [System.Runtime.InteropServices.DllImport("HLSCPCI.dll", EntryPoint = "HlsAddBoard")]
        static extern bool HlsAddBoard(int b);

        [System.Runtime.InteropServices.DllImport("HLSCPCI.dll", EntryPoint = "HlsSetCurrentBoard")]
        static extern bool HlsSetCurrentBoard(int b);

        [System.Runtime.InteropServices.DllImport("HLSCPCI.dll", EntryPoint = "AelSend")]
        unsafe static extern int AelSend(byte ch, void* cmd, byte cmd_size, void* recv, byte recv_size);

        [System.Runtime.InteropServices.DllImport("HLSCPCI.dll", EntryPoint = "Sh2GetByteData")]
        public static extern byte Sh2GetByteData(uint adr);

        [System.Runtime.InteropServices.DllImport("HLSCPCI.dll", EntryPoint = "Sh2SetByteData")]
        public static extern bool Sh2SetByteData(uint adr, byte dat);

        public PciAelinkAdpter(string nm)
        {
            setting = nm;
            string[] set = nm.Split(' ');
            try
            {
                foreach (string a in set)
                {
                    // Tokens match exactly. Ch1 and Ch2 map to channels 0 and 1, while Board1 to
                    // Board4 keep their numbers; without such tokens both stay 0.
                    if (a == "Ch1")
                        ch = 0;
                    if (a == "Ch2")
                        ch = 1;
                    if (a == "Board1")
                        board = 1;
                    if (a == "Board2")
                        board = 2;
                    if (a == "Board3")
                        board = 3;
                    if (a == "Board4")
                        board = 4;
                }
            }
            catch
            {
            }

            // Created without ownership under a fixed name, so every adapter in every process of
            // the session that uses the name waits on the same mutex.
            sendMutex = new System.Threading.Mutex(false, mutex_id);
        }

        /// <summary>
        /// A Mutex belongs to the thread that takes it, so UnLock must run on the thread that
        /// called Lock. Selecting the board here lets adapters for different boards share the
        /// driver.
        /// </summary>
        private void Lock()
        {
            sendMutex.WaitOne();
            if (isopen)
            {
                HlsSetCurrentBoard(board);
            }
        }

        private void UnLock()
        {
            sendMutex.ReleaseMutex();
        }

        /// <summary>
        /// ポートをオープンする
        /// </summary>
        public override void Open()
        {
            Lock();
            // The mutex is released even when a native call throws, so other users of the
            // driver do not hang.
            try
            {
                HlsOpen(0); HlsAddBoard(0);
                isopen = true;
                // Addresses are logical indexes for get4 and set4: 0x3DC + 0x400 is index 0x7DC.
                // The word there is set to 500 and the next two words are written back with the
                // values just read.
                uint BaseAdr = 0x400;
                get4(0x3DC + BaseAdr);
                uint modekey_sec = get4(0x3DE + BaseAdr);
                uint macro_sec = get4(0x3E0 + BaseAdr);
                set4(0x3DC + BaseAdr, 500);
                set4(0x3DE + BaseAdr, modekey_sec);
                set4(0x3E0 + BaseAdr, macro_sec);
            }
            finally
            {
                UnLock();
            }
        }

        /// <summary>
        /// ポートをクローズする
        /// </summary>
        public override void Close()
        {
            Lock();
            try
            {
                HlsClose();
                isopen = false;
            }
            finally
            {
                UnLock();
            }
        }

        /// <summary>
        /// ポートのオープン状態を返す
        /// </summary>
        public override bool IsOpen
        {
            get { return isopen; }
        }

        /// <summary>
        /// 受信データの受信
        /// </summary>
        /// <param name="send">送信データ</param>
        /// <param name="recv">受信データ</param>
        /// <param name="att">パケットの分析データ</param>
        public override void DBSend(byte[] send, ref byte[] recv, PacketAttributes att)
        {
            int rn;
            byte[] recv_buffer = new byte[255];
            Lock();
            try
            {
                unsafe
                {
                    // send[0] is the packet length; the native call gets send[0] - 2 bytes
                    // starting at send[1], so for send = {5, a, b, c, d} it sends a, b, c.
                    fixed (byte* sendAddr = &send[1])
                    fixed (byte* recvAddr = recv_buffer)
                        rn = AelSend((byte)ch, sendAddr, (byte)(send[0] - 2), recvAddr, (byte)recv_buffer.Length);
                }
            }
            finally
            {
                UnLock();
            }
            // A count of 0 means no reply; otherwise the first rn bytes are copied out.
            if (rn == 0)
            {
                recv = null;
                throw new Exception(Resource.ExceptionMsg2);
            }

            recv = new byte[rn];
            for (int n = 0; n < rn; n++)
            {
                recv[n] = recv_buffer[n];
            }
        }

        /// <summary>
        /// MEMORY書き換え
        /// </summary>
        /// <param name="address">4gアドレス</param>
        /// <param name="data">データ</param>
        public static void set(uint address, byte data)
        {
            // Each logical address maps to byte 0x2000 + address * 4, so index 0x10 is byte
            // 0x2040. These helpers take no lock; Open calls them while it holds the mutex.
            Sh2SetByteData(0x2000 + address * 4, data);
        }

        /// <summary>
        /// MEMORY読み込み
        /// </summary>
        /// <param name="address">4gアドレス</param>
        public static byte get(uint address)
        {
            byte dat = Sh2GetByteData(0x2000 + address * 4);
            return dat;
        }

        /// <summary>
        /// MEMORY読み込み
        /// </summary>
        /// <param name="address">4gアドレス</param>
        /// <returns>4Bytes</returns>
        public static UInt32 get4(uint address)
        {
            // Low byte first: get4(a) combines addresses a to a+3, with the byte at a as the least
            // significant.
            return (UInt32)(get(address) | get(address + 1) << 8 | get(address + 2) << 16 | get(address + 3) << 24);
        }

        /// <summary>
        /// MEMORY読み込み
        /// </summary>
        /// <param name="address">4gアドレス</param>
        /// <returns>2Bytes</returns>
        public static UInt16 get2(uint address)
        {
            return (UInt16)(get(address) | get(address + 1) << 8);
        }

        /// <summary>
        /// MEMORY読み込み
        /// </summary>
        /// <param name="address">4gアドレス</param>
        /// <returns>1Bytes</returns>
        public static byte get1(uint address)
        {
            return get(address);
        }

        /// <summary>
        /// MEMORY書き換え
        /// </summary>
        /// <param name="address">4gアドレス</param>
        /// <param name="data">4Bytes dataを書き込み</param>
        public static void set4(uint address, uint data)
        {
            set(address, (byte)(data & 0xFF));
            set(address + 1, (byte)((data >> 8) & 0xFF));
            set(address + 2, (byte)((data >> 16) & 0xFF));
            set(address + 3, (byte)((data >> 24) & 0xFF));
        }

        /// <summary>
        /// MEMORY書き換え
        /// </summary>
        /// <param name="address">4gアドレス</param>
        /// <param name="data">1Bytes dataを書き込み</param>
        public static void set1(uint address, byte data)
        {
            set(address, data);
        }
        /// <summary>
        /// ポート設定メッセージ
        /// </summary>
        public override string SettingMessage
        {
            get
            {
                // Returns the constructor's setting text unchanged.
                return this.setting;
            }
        }
    }
}
