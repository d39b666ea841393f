/*
 * Subclasses put their work in ReadProc; Start gives it a background thread, which does not keep
 * the process alive, and Exit aborts it. Index and OperationSize change silently, and a caller
 * raises their change notices by calling UIUpdate.
 */
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace aetrace
{
	// GetterとScanningの基底: ReadProcを裏スレッドで動かす
	public abstract class Operation : INotifyPropertyChanged
	{
		protected const int READ_BUFFER = 4096;

		private Thread thread;

		// 処理中のスタックファイル番号
		public int Index { get; protected set; }
		public long OperationSize { get; protected set; }
		public string DumpFolder { get; set; }

		protected abstract void ReadProc();

		public void Start()
		{
			thread = new Thread(ReadProc);
			thread.IsBackground = true;
			thread.Start();
		}

		// ReadProcは終わらないループなので、スレッドごと止める
		public virtual void Exit()
		{
			if (null != thread)
			{
				thread.Abort();
			}
		}

		// スタックファイルのパス(GetterとScanningで共通)
		public string GetTempFilePath(int index)
		{
			// Index 12 gives 00000012.stack; with DumpFolder null the global temp path is used.
			return Path.Combine(DumpFolder ?? Global.TempPath, string.Format("{0:D8}.stack", index));
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnNotifyPropertyChanged(string mes)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(mes));
			}
		}

		public virtual void UIUpdate()
		{
			OnNotifyPropertyChanged("Index");
			OnNotifyPropertyChanged("OperationSize");
		}
	}
}
