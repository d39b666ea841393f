/*
 * Replays captured temp files in Index order through a ScanningAgent, writing each found packet
 * session into the trace database and each made packet as text to a dump file. When a Getter is
 * set, ReadProc waits until its Index differs from this one before opening a file. It stops,
 * closing the dump, at the first Index whose file does not exist. Each file is read inside one
 * transaction as repeated records of a time string, a length and that many body bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;


namespace aetrace
{
	public class Scanning : Operation
	{
		public string DestinationPath { get; set; }
		public string ActiveText { get; private set; }

		public int Id { get; private set; }
		public MyDb DB { get; set; }

		public StreamWriter streamWriter { get; private set; }

		public Scanning()
		{
			this.Getter = null;
			Id = 1;
		}
		protected override void ReadProc()
		{
			ScanningAgent agent = new ScanningAgent();
			agent.PaketDiscoverying += new Action<AELinkPaketSettion>(agent_PaketDiscoverying);
			agent.OnMakePaket += new Action<AELinkPaket>(agent_OnMakePaket);

			string dumpfilename;
			if(DumpFolder!=null)
			{
				 dumpfilename = DumpFolder + @"\dump.txt";
			}
			else
			{
				dumpfilename=  Global.TempPath + @"dump.txt";
			}
			// The dump is opened once and closed only when the loop ends on a missing file.
			streamWriter = new StreamWriter(dumpfilename);

			while (true)
			{
				Wait();

				// 読み込みを行うファイルが存在しない場合,終了する
				string fn = GetTempFilePath(Index);
				if (!File.Exists(fn))
				{
					streamWriter.Flush();
					streamWriter.Close();
					return;
				}

				// ファイルを開く
				FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.Read);
				BinaryReader reader = new BinaryReader(fs);

				using (var tran = DB.Connection.BeginTransaction())
				{
					while (true)
					{
						try
						{
							string time = reader.ReadString();
							int length = reader.ReadInt32();
							byte[] rbody = reader.ReadBytes(length);
							agent.Commit(time, rbody);

						}
						catch (Exception)
						{
							// Any read error, end of file included, ends this file's records; what
							// was read is still committed.
							break;
						}
					}
					tran.Commit();
				}

				reader.Close();
				fs.Close();
				// ガベージコレクション
				Global.GCCollect();

				Index++;
			}
		}

		private void agent_OnMakePaket(AELinkPaket pk)
		{
			streamWriter.WriteLine(pk.ToString());
		}

		private void InsRecode(int id, string txt)
		{
			try
			{
				// txt must hold the ten values after id, comma separated; a failed insert is
				// ignored.
				DB.OneCommand(string.Format("INSERT INTO trace(id, add_deta ,send_pkat,send_axis ,send_cmd ,send_data ,recv_pkat,recv_axis ,recv_sts ,recv_data,err_id)  VALUES({0},{1})",id, txt));
			}
			catch (Exception)
			{
			}
		}

		private void Wait()
		{
			if (Getter != null)
			{
				while (Getter.Index == this.Index)
				{
					Thread.Sleep(100);
				}
			}
		}


		private void agent_PaketDiscoverying(AELinkPaketSettion sct)
		{
			// The id is the current maximum plus one, read again for each session.
			InsRecode(DB.GetLastID() + 1, sct.SqlText);
			ActiveText = sct.ToString();
		}

		public Getter Getter { get; set; }

		public override void UIUpdate()
		{
			OnNotifyPropertyChanged("ActiveText");
			OnNotifyPropertyChanged("ID");
			base.UIUpdate();
		}
	}
}
