/*
 * Accumulates timestamped byte chunks and splits them into packets, where each packet's first byte
 * gives its total length. Each Commit appends data after bytes carried from the previous call and
 * walks the buffer. Adjacent packets with the same Address are reported as one AELinkPaketSettion
 * pair; otherwise a packet is reported alone. Bytes that cannot be judged yet are moved to the
 * buffer front by Copy2Next for the next Commit.
 */
using System;

namespace aetrace
{
    /// <summary>
    /// あるデータがAETに属するか判定する。
    /// </summary>
    public class ScanningAgent
    {
        /// <summary>
        /// The first ExtraSize bytes are carried over from the previous Commit; new data is
        /// appended after them.
        /// </summary>
        private byte[] ExtraData;
        private int ExtraSize;
        /// <summary>
        /// Timestamp of the Commit whose data the carried bytes start in; sessions ending inside
        /// carried bytes get this time.
        /// </summary>
        private DateTime ExtraTime;
        public Action<AELinkPaket> OnMakePaket;

        /// <summary>
        /// While false, the next Commit first searches for a packet start; Init clears it.
        /// </summary>
        public bool ScanningLock { get; set; }

        public ScanningAgent()
        {
            this.Init();
        }

        public void Init()
        {
            this.ExtraData = new byte[0x8000];
            this.ExtraSize = 0;
            this.ScanningLock = false;
        }

        /// <summary>
        /// 起点となるデータ数列から、コマンドのバイト列をAETLinkPaket形式に変換する。
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        private AELinkPaket GetPaket(int idx)
        {
            // Lengths of 3 or less are rejected because such a packet has no room for content past
            // its length byte.
            if (idx < 0 || idx >= ExtraData.Length) { return null; }
            byte length = ExtraData[idx];
            if (length <= 3) { return null; }
            if (idx + length > ExtraData.Length) { return null; }
            AELinkPaket packet = AELinkPaket.Convert(ExtraData, idx);
            if (packet == null) { return null; }
            if (OnMakePaket != null) { this.OnMakePaket.Invoke(packet); }
            return packet;
        }

        /// <summary>
        /// Returns the index just past the packet whose length byte is at idx + offset.
        /// </summary>
        private int getTargetPaketEnd(int idx, int offset)
        {
            int next = idx + offset;
            return next + ExtraData[next];
        }

        public void Commit(string time, byte[] data)
        {
            // DateTime.Parse throws on null or unparseable text before any bytes are buffered.
            DateTime now = DateTime.Parse(time);
            // データを蓄積させます
            if (ExtraSize + data.Length > ExtraData.Length)
            {
                // The buffer only grows, keeping its size for later calls.
                Array.Resize(ref ExtraData, ExtraSize + data.Length);
            }
            Array.Copy(data, 0, ExtraData, ExtraSize, data.Length);
            int size = data.Length + ExtraSize;
            int idx = 0;
            // 初回のみパケットの開始位置を探す
            if (!ScanningLock)
            {
                // If no offset parses, scanning starts at 0.
                idx = this.ScanningPaketStart();
                ScanningLock = true;
            }
            // ここからスキャニング
            while (true)
            {
                if (idx >= size)
                {
                    // Everything was consumed, so ExtraSize becomes 0.
                    Copy2Next(size, size, now);
                    return;
                }
                // 次のデータの位置を求める。
                int next = this.getTargetPaketEnd(idx, 0);
                // 4=3+1
                if (next - idx < 4) { ++idx; continue; }
                if (next - idx > 64) { ++idx; continue; }
                // A packet is held back until the next length byte is present, e.g. length 6 at
                // idx 10 with size 16 gives next 16, so bytes 10..15 are carried.
                if (next >= size)
                {
                    Copy2Next(size, idx, now);
                    return;
                }

                AELinkPaket p1;
                if ((p1 = this.GetPaket(idx)) == null) { ++idx; continue; }

                if (idx + p1.Size >= size)
                {
                    Copy2Next(size, idx, now);
                    return;
                }
                next = this.getTargetPaketEnd(idx, p1.Size);
                if (next - idx - p1.Size < 4) { ++idx; continue; }
                if (next - idx - p1.Size > 64) { ++idx; continue; }
                // A reply that ends exactly at the buffered bytes is complete.
                if (next > size)
                {
                    Copy2Next(size, idx, now);
                    return;
                }

                AELinkPaket p2;
                if ((p2 = this.GetPaket(idx + p1.Size)) == null) { ++idx; continue; }

                AELinkPaketSettion settion;
                // A differing address means p1 has no partner; p2 is then rescanned as the next
                // p1.
                if (p1.Address == p2.Address)
                {
                    settion = new AELinkPaketSettion(p1, p2);
                    idx += p1.Size + p2.Size;
                }
                else
                {
                    settion = new AELinkPaketSettion(null, p1);
                    idx += p1.Size;
                }

                // 切り捨てられた最終値はタイムスタンプをごまかす
                if ( idx < ExtraSize ) {
                    settion.DateTime = ExtraTime;
                }else
                {
                    settion.DateTime = now;
                }
                if (this.PaketDiscoverying != null) { this.PaketDiscoverying.Invoke(settion); }
            }
        }

        private void Copy2Next(int size, int idx, DateTime time)
        {
            // Carried bytes that start in this call's data came from this call's record.
            if (idx >= ExtraSize) { ExtraTime = time; }
            // The copy moves bytes forward into lower indexes, so overlapping source and target do
            // not corrupt each other.
            int loop = 0;
            for (int i = idx; i < size; i++)
            {
                ExtraData[loop] = ExtraData[i];
                loop++;
            }
            ExtraSize = size - idx;
        }

        private int ScanningPaketStart()
        {
            for (int target = 0; target < ExtraData.Length; ++target)
            {
                AELinkPaket p1 = GetPaket(target);
                if (p1 != null) { return target; }
            }
            return 0;
        }

        public event Action<AELinkPaketSettion> PaketDiscoverying;
    }
}
