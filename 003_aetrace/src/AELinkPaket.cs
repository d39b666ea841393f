using System;

namespace aetrace
{
	public class AELinkPaket
	{
		public byte[] Data { get; private set; }
		public int Size { get { return Data[0]; } }
		public int Address { get { return Data[1]; } }
		public byte Sum { get { return Data[Data[0] - 1]; } }
		public int Command { get { return Data[2]; } }
		public int Status { get { return Data[2]; } }
		public string Content { get { return Global.ChgBin2String(Data, 3, Data.Length - 3); } }

		public AELinkPaket(byte[] data, int idx)
		{
			// The byte at idx is the packet length, counting the length byte itself.
			Data = new byte[data[idx]];
			Array.Copy(data, idx, Data, 0, data[idx]);
		}

		public static AELinkPaket Convert(byte[] data, int idx)
		{
			// Returns null when the length byte is zero or claims more bytes than data holds after idx.
			if (data[idx] == 0 || data.Length < (data[idx] + idx))
			{
				return null;
			}

			AELinkPaket paket = new AELinkPaket(data, idx);
			byte sum = 0;
			// The checksum is the byte sum of every byte before the last one, wrapping modulo 256.
			// For example, 04 01 02 must end with 07.
			for (int i = 0; i < paket.Data[0] - 1; i++)
			{
				sum += paket.Data[i];
			}

			if (paket.Sum == sum)
			{
				return paket;
			}
			return null;
		}

		public override String ToString()
		{
			return Global.ChgBin2String(Data, 0);
		}

		public string SqlText
		{
			get
			{
				// Trimmed as the library's trace log writes it, which TracePaket's exports count on.
				return $"{Data[0]},{Data[1]},{Data[2]},'{Global.ChgBin2String(Data, 3).Trim()}'";
			}
		}
	}

	public class AELinkPaketSettion
	{
		public AELinkPaketSettion(AELinkPaket pk1, AELinkPaket pk2) { Command = pk1; Response = pk2; }
		public int ID { get; set; }
		public DateTime DateTime { get; set; }
		public AELinkPaket Command { get; set; }
		public AELinkPaket Response { get; set; }
		public int Note { get; set; }

		public string SqlText
		{
			get
			{
				// A missing packet is written as the library's trace log writes one: 0,0,0,''.
				return $"'{DateTime.ToString("yyyy-MM-dd HH:mm:ss.ffff")}',{Command?.SqlText ?? "0,0,0,''"},{Response?.SqlText ?? "0,0,0,''"},0";
			}
		}

		public override string ToString()
		{
			return $"{DateTime.ToString("yyyy-MM-dd HH:mm:ss.ffff")}, [S] {Global.ChgBin2String(Command?.Data)} , [R] {Global.ChgBin2String(Response?.Data)}";
		}
	}
}
