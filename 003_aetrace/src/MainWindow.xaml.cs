/*
 * Runs a Getter and a Scanning worker against one MyDb, opened from SaveFilePath when the window
 * loads. With a user dump folder only Scanning runs, over that path's directory; otherwise the
 * temp folder is prepared, Getter is started and handed to Scanning, and Scanning starts last. A
 * 100 ms dispatcher timer raises change notifications for the three file indexes and asks both
 * workers to refresh their UI state, so bindings on this window, which is its own DataContext, see
 * values set elsewhere. The finalizer tells both workers to exit.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Data;
using aetrace.Properties;
using System.ComponentModel;

namespace aetrace
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        public MainWindow()
        {
            InitializeComponent();

            // Exec and registered indexes start at -1 and the stack index at 0; the real setup
            // waits for Loaded so properties set after construction, such as SaveFilePath, are in
            // place.
            this.IsUserDumpFolder = false;
            this.UserDumpFolder = "";
            this.ExecFileIndex = -1;
            this.StackFileIndex = 0;
            this.RegisteredFileIndex = -1;
            Loaded += MainWindow_Loaded;
        }
        ~MainWindow()
        {
            mGetter.Exit();
            mScanning.Exit();
        }

        public int StackFileIndex { get; set; }
        public int ExecFileIndex { get; set; }
        public int RegisteredFileIndex { get; set; }
        public Boolean IsUserDumpFolder { get; set; }
        public string UserDumpFolder { get; set; }
        public string SaveFilePath { get; set; }
        public string TempPath { get; private set; }

        protected Getter mGetter = new Getter();
        public Getter Getter { get { return mGetter; } private set { mGetter = value; } }
        protected Scanning mScanning = new Scanning();
        public Scanning Scanning { get { return mScanning; } private set { mScanning = value; } }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = this;

            // One database instance is shared by Scanning and the link trace view.
            DB = new MyDb(SaveFilePath);

            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Tick += timer_Tick;
            timer.Interval = new TimeSpan(0, 0, 0, 0, 100); // 100ミリ秒
            timer.Start();

            mScanning.DB = DB;
            aeLinkTraceView.DB = DB;

            if (IsUserDumpFolder)
            {
                // Only the directory part is kept, so "C:\dumps\a.dmp" scans "C:\dumps"; no Getter
                // is attached in this mode.
                mScanning.DumpFolder = Path.GetDirectoryName(UserDumpFolder);
                mScanning.Start();
            }
            else
            {
                if (Directory.Exists(Global.TempPath))
                {
                    string[] file_names = Directory.GetFiles(Global.TempPath);
                    if (0<file_names.Length)
                    {
                        MessageBoxResult result = MessageBox.Show("消します。", "", MessageBoxButton.YesNo);
                        // Any answer but No deletes every file in the temp folder before Getter
                        // starts; No keeps them and scans them without ever starting Getter.
                        if(result != MessageBoxResult.No)
                        {
                            foreach (string file_name in file_names)
                            {
                                File.Delete(file_name);
                            }
                        }
                        else
                        {
                            mScanning.Start();
                            return;
                        }
                    }
                }
                else
                {
                    Directory.CreateDirectory(Global.TempPath);
                }
                // Getter is started before it is handed to Scanning, and Scanning starts only
                // after it has its Getter.
                mGetter.Start();
                mScanning.Getter = mGetter;
                mScanning.Start();
            }
        }

        // 読込中のスタックファイルを閉じて、すぐにスキャンさせる
        private void ButtonForcedScan_Click(object sender, RoutedEventArgs e)
        {
            Getter.ForcedScan();
        }

        private void UpdateUIElement(FrameworkElement fe, DependencyProperty dp)
        {
            // A property with no binding returns null and is left unchanged.
            BindingExpression e = fe.GetBindingExpression(dp);
            if (e != null)
            {
                e.UpdateTarget();
            }
        }
        protected System.Windows.Threading.DispatcherTimer timer;
        protected MyDb DB;
        private void timer_Tick(object sender, EventArgs e)
        {
            // The index properties are plain auto-properties that raise nothing when set, so this
            // poll is how their bindings pick up new values.
            OnNotifyPropertyChanged("StackFileIndex");
            OnNotifyPropertyChanged("ExecFileIndex");
            OnNotifyPropertyChanged("RegisteredFileIndex");

            Getter.UIUpdate();
            Scanning.UIUpdate();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnNotifyPropertyChanged(string mes)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(mes));
            }
        }
    }
}
