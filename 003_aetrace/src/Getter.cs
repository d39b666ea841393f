/*
 * Reads a serial port into a numbered series of temp files on the Operation's read thread.
 * ReadProc opens the port and then loops without end. Each file stores records made of a timestamp
 * string, a byte count and the raw bytes. It starts a new file and increments Index when the
 * current file reaches StackFileSize or after ForcedScan is called. Exit stops the base operation
 * before closing the port.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace aetrace
{
	public class Getter : Operation
	{
		private SerialPort mCommPort;

		public string PortName { get; set; }
		public string PortSetting { get; set; }
		public int ReadAveSize { get; private set; }
		public int CommError { get; private set; }

		private bool forcedScan { get; set; }

		public void ForcedScan()
		{
			forcedScan = true;
		}

		public Getter() { }

		protected override void ReadProc()
		{
			byte[] buffer = new byte[READ_BUFFER];
			if (!CommOpen())
			{
				return;
			}

			while (true)
			{
				// ファイルオープン
				FileStream fs = new FileStream(GetTempFilePath(Index), FileMode.CreateNew);
				BinaryWriter sw = new BinaryWriter(fs);

				// The file is closed however the loop ends, a read error or Exit's abort included.
				try
				{
					// 容量内で、シリアルからデータ取得
					while (fs.Position < Properties.Settings.Default.StackFileSize)
					{
						// Reads what BytesToRead reports; a result of 0 writes no record.
						int r = mCommPort.Read(buffer, 0, mCommPort.BytesToRead);
						if (0 < r)
						{
							// BinaryWriter writes the string with a length prefix, then the count
							// as a 4-byte int, then the bytes.
							sw.Write(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ffff"));
							sw.Write(r);
							sw.Write(buffer, 0, r);
							sw.Flush();
						}

						// Holds the size of the latest read, 0 included.
						ReadAveSize = r;
						OperationSize = fs.Position;

						Thread.Sleep(10);

						// Checked once per pass; it closes the current file early so the next
						// Index starts.
						if(forcedScan)
						{
							forcedScan = false;
							break;
						}
					}
				}
				finally
				{
					// ファイルクローズ
					sw.Close();
					fs.Close();
				}

				Index++;
			}
		}

		private bool CommOpen()
		{
			mCommPort = new SerialPort();

			mCommPort.PortName = this.PortName;
			// Convert.ToInt32 throws on a non-numeric setting; this happens before the try.
			mCommPort.BaudRate = Convert.ToInt32(this.PortSetting);
			mCommPort.Parity = System.IO.Ports.Parity.Even;
			mCommPort.ReadTimeout = 10; // ミリ秒
			mCommPort.ReadBufferSize = READ_BUFFER;

			// エラー発生時のイベントハンドラを追加
			mCommPort.ErrorReceived += mCommPort_ErrorReceived;

			// COMポート設定
			try
			{
				mCommPort.Open();
			}
			catch
			{
				// An open failure makes ReadProc return without creating any file.
				return false;
			}

			return true;
		}

		// エラーが発生した場合に変更されるイベントハンドラ
		private void mCommPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
		{
			// Counts the error and drops the input that is buffered.
			CommError += 1;
			mCommPort.DiscardInBuffer();
		}

		private void CommClose()
		{
			mCommPort.Close();
		}

		override public void Exit()
		{
			base.Exit();

			if (null != mCommPort)
			{
				CommClose();
			}
		}

		// メインウインドウ更新
		override public void UIUpdate()
		{
			OnNotifyPropertyChanged("ReadAveSize");
			OnNotifyPropertyChanged("CommError");
			base.UIUpdate();
		}
	}
}
