/*
 * Hosts a WPF window that shows one trace file. On load it builds a MyDb from DBPath and hands
 * that same instance to the aeLinkTraceView control. Its routed-command handlers open further
 * trace windows, save the database, or forward clipboard-copy and send/receive exchange requests
 * to the control. DBPath must be set before the window loads, and DB stays null until Loaded has
 * run, so the save handlers depend on that order.
 */
using System;

using System.Windows.Threading;
using System.Windows;

namespace aetrace
{
    /// <summary>
    /// TraceView.xaml の相互作用ロジック
    /// </summary>
    public partial class TraceView : Window
    {
        protected DispatcherTimer timer;
        /// <summary>
        /// Created in TraceView_Loaded and also assigned to aeLinkTraceView.DB, so the window's
        /// save commands and the control work on the same database object.
        /// </summary>
        protected MyDb DB;

        #region クラス内静的メンバ

        /// <summary>
        /// RoutedCommand carries no behaviour of its own; each static field is only an identity,
        /// and what it does depends on the Executed handler it is bound to.
        /// </summary>
        public static readonly System.Windows.Input.ICommand FileOpenCommand = new System.Windows.Input.RoutedCommand();
        public static readonly System.Windows.Input.ICommand FileSaveCommand = new System.Windows.Input.RoutedCommand();
        public static readonly System.Windows.Input.ICommand FileSaveAsCommand = new System.Windows.Input.RoutedCommand();
        public static readonly System.Windows.Input.ICommand FileExportCommand = new System.Windows.Input.RoutedCommand();
        public static readonly System.Windows.Input.ICommand ExitCommand = new System.Windows.Input.RoutedCommand();

        public static readonly System.Windows.Input.ICommand CopyToXlsxCommand = new System.Windows.Input.RoutedCommand();
        public static readonly System.Windows.Input.ICommand CopyToAetarmCommand = new System.Windows.Input.RoutedCommand();
        public static readonly System.Windows.Input.ICommand CopyToCLanguageCommand = new System.Windows.Input.RoutedCommand();
        public static readonly System.Windows.Input.ICommand SendReceiveExchangeCommand = new System.Windows.Input.RoutedCommand();

        public static readonly System.Windows.Input.ICommand AbortCommand = new System.Windows.Input.RoutedCommand();
        #endregion

        public TraceView()
        {
            InitializeComponent();

            // Setup waits for Loaded instead of running here because callers assign DBPath after
            // construction, as ExecutedFileOpenCommand does, so it would still be null in the
            // constructor.
            Loaded += TraceView_Loaded;
        }

        private void TraceView_Loaded(object sender, RoutedEventArgs e)
        {
            // Points bindings at the window itself, so its own properties such as DBPath can be
            // bound.
            DataContext = this;
            DB = new MyDb(DBPath);
            aeLinkTraceView.DB = DB;
        }

        public String DBPath { get; set; }

        // トレースファイルオープン
        private void ExecutedFileOpenCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.DefaultExt = "*.aetrs"; // Required file extension 
            // Opening accepts both .aetrs and .aetrs2, while Save As below offers only .aetrs.
            dlg.Filter = "AE-LINKトレースファイル|*.aetrs;*.aetrs2"; // Optional file extensions

            // Show open file dialog box
            if (dlg.ShowDialog() == true)
            {
                // Each chosen file opens in a new window instead of replacing this one's data;
                // DBPath is set before Show because showing the window raises Loaded, which reads
                // it.
                TraceView traceView = new TraceView();
                traceView.DBPath = dlg.FileName;
                traceView.Show();
            }
        }

        // トレースファイル上書き保存
        private void ExecutedFileSaveCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Writes back to the path this window was opened with; Save As does not update DBPath,
            // so a later Save still targets the original file.
            DB.Save(DBPath);
        }

        // トレースファイル新規保存
        private void ExecutedFileSaveAsCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.DefaultExt = "*.aetrs"; // Required file extension 
            dlg.Filter = "AE-LINKトレースファイル|*.aetrs"; // Optional file extensions
            // Appends the default extension when the user types a name without one.
            dlg.AddExtension = true;
            if (dlg.ShowDialog() == true)
            {
                // 保存
                DB.Save(dlg.FileName);
            }
        }

        // トレースファイルexport
        private void ExecutedFileExportCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {

        }

        // アプリケーション終了
        private void ExecutedExitCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void ExecutedCopyToXlsxCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            aeLinkTraceView.ClipboardCopy(AeLinkTraceView.ClipboardCopyType.xlsx);
        }

        private void ExecutedCopyToAetarmCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            aeLinkTraceView.ClipboardCopy(AeLinkTraceView.ClipboardCopyType.telvito);
        }

        private void ExecutedCopyToCLanguageCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            aeLinkTraceView.ClipboardCopy(AeLinkTraceView.ClipboardCopyType.c_language);
        }

        private void ExecutedAbortCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {

        }

        private void CanExecuteTrue(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Shared CanExecute handler: every command it is attached to stays enabled at all
            // times.
            e.CanExecute = true;
        }

        private void ExecutedSendReceiveExchangeCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            aeLinkTraceView.SendReceiveExchange();
        }
    }
}
