/*
 * Static helpers: the temp folder path, a forced garbage collection, and a hex dump of byte
 * arrays.
 */
using System;
using System.IO;

namespace aetrace
{
	public class Global
	{
		public static string TempPath { get { return Path.GetTempPath() + "aetrace\\"; } }

		// 強制的にGCを動作させる
		public static void ForcedGC()
		{
			// The second collection reclaims objects whose finalizers ran during the wait.
			GCCollect();
			GC.WaitForPendingFinalizers();
			GCCollect();
		}

		// 強制GC
		public static void GCCollect()
		{
			GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
		}

		public static string ChgBin2String(byte[] bin, int idx = 0, int size = -1)
		{
			// バイト配列を可視化文字列に変換する
			string s = "";
			if( null == bin)
			{
				return s;
			}

			string s2;
			int max = bin.Length;
			// A size below 1 means "to the end". Example: {0x0A, 0xFF, 0x03} with idx 1 gives "FF
			// 03 ", with a trailing space.
			if(1 <= size)
			{
				max = Math.Min(bin.Length, idx + size);
			}

			for (int i = idx; i < max; i++)
			{
				s2 = Convert.ToString(bin[i], 16);
				s2 = s2.ToUpper();
				if (s2.Length == 1)
				{
					s2 = "0" + s2;
				}

				s += s2 + " ";
			}
			return s;
		}
	}
}
