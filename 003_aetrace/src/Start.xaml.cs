/*
 * Each button gathers what its path needs through dialogs, hands it to a new MainWindow or
 * TraceView, shows that window and closes this one. A missing selection or a cancelled dialog
 * leaves the start window open, and both the capture and scan paths ask for the trace file to
 * write through SelectSaveFile.
 */
using System.IO.Ports;
using System.Windows;

namespace aetrace
{
    /// <summary>
    /// 開始ウインドウ: シリアルポートから取り込むか、ダンプフォルダをスキャンするか、トレースファイルを開く
    /// </summary>
    public partial class Start : Window
    {
        public Start()
        {
            InitializeComponent();

            ddlCommPort.ItemsSource = SerialPort.GetPortNames();
            // Baud rates are offered as strings, and the chosen string goes unchanged into
            // Getter.PortSetting.
            ddlCommSetting.ItemsSource = new string[] { "38400", "115200", "153600", "307200", "614400" };
        }

        // トレース開始
        private void ButtonStartTrace_Click(object sender, RoutedEventArgs e)
        {
            if (null == ddlCommPort.SelectedItem)
            {
                MessageBox.Show(Properties.Resources.SelectCommPort, Properties.Resources.Error);
                return;
            }
            if (null == ddlCommSetting.SelectedItem)
            {
                MessageBox.Show(Properties.Resources.SelectRateSetting, Properties.Resources.Error);
                return;
            }
            string path = SelectSaveFile();
            if (null == path)
            {
                return;
            }

            MainWindow mw = new MainWindow()
            {
                SaveFilePath = path,
            };
            mw.Getter.PortName = (string)ddlCommPort.SelectedItem;
            mw.Getter.PortSetting = (string)ddlCommSetting.SelectedItem;
            mw.Show();
            // Showing the new window before closing this one keeps a window open, which matters
            // under WPF's default OnLastWindowClose shutdown mode.
            Close();
        }

        // ダンプフォルダのスタックファイルをスキャン(フォルダは中のファイルを1つ選んで決める)
        private void ButtonReader_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "stack|*.stack";
            if (dlg.ShowDialog() != true)
            {
                return;
            }
            string path = SelectSaveFile();
            if (null == path)
            {
                return;
            }

            MainWindow mw = new MainWindow()
            {
                IsUserDumpFolder = true,
                UserDumpFolder = dlg.FileName,
                SaveFilePath = path,
            };
            mw.Show();
            Close();
        }

        // トレースファイルを開く
        private void ButtonOpenTrace_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // Both extensions are listed so the .aetrs2 files telvito writes open as well as this
            // tool's .aetrs files.
            dlg.Filter = "AE-LINKトレースファイル|*.aetrs;*.aetrs2";
            if (dlg.ShowDialog() == true)
            {
                TraceView tv = new TraceView()
                {
                    DBPath = dlg.FileName,
                };
                tv.Show();
                Close();
            }
        }

        // 書き込むトレースファイル
        private string SelectSaveFile()
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = "*.aetrs";
            dlg.Filter = "AE-LINKトレースファイル|*.aetrs";
            dlg.AddExtension = true;
            // Null means the user cancelled, and each caller then stops without opening a window.
            return (dlg.ShowDialog() == true) ? dlg.FileName : null;
        }
    }
}
