/*
 * Hosts one adapter connection and everything that drives it. The CommunicationManager made in the
 * constructor is shared by the terminal, the script thread and the Application properties, and its
 * packet log and send events reach the window through the dispatcher. Routed commands connect and
 * disconnect the port, start, pause and stop the script text on a ScriptExecThread, open and save
 * the script, and show dialogs, while the terminal runs one typed line per Enter through
 * CommandParser. The shipping-test sessions are read from the sipping XML file at start and
 * written back with the user settings on close.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using aelink.AEScript;
using aelink.Connection;

namespace telvito
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A RoutedCommand does nothing by itself and runs only where a CommandBinding maps it to a
        /// handler; being static, markup can reach these with x:Static.
        /// </summary>
        public static readonly RoutedCommand ConnectCommand = new RoutedCommand();
        public static readonly RoutedCommand DisconnectCommand = new RoutedCommand();
        public static readonly RoutedCommand RunCommand = new RoutedCommand();
        public static readonly RoutedCommand PauseCommand = new RoutedCommand();
        public static readonly RoutedCommand StopCommand = new RoutedCommand();
        public static readonly RoutedCommand OpenCommand = new RoutedCommand();
        public static readonly RoutedCommand SaveCommand = new RoutedCommand();
        public static readonly RoutedCommand SettingCommand = new RoutedCommand();
        public static readonly RoutedCommand AboutCommand = new RoutedCommand();

        /// <summary>
        /// Set once in the constructor; the same instance sits in Application.Current.Properties
        /// and is handed to the script thread, so closing or reconfiguring it affects all of them.
        /// </summary>
        public CommunicationManager CommunicationManager { get; private set; }
        public CommandButtonFramework CommandButtonFramework { get; private set; }

        MyAdpterLog adpterLog = new MyAdpterLog();
        CommandHistory history = new CommandHistory();
        ScriptFile scriptFile = new ScriptFile();
        MyExecStream terminalStream;
        ScriptExecThread scriptThread;

        static string SippingFilePath { get { return Global.AppParameterPath + @"\sipping.xml"; } }

        public MainWindow()
        {
            // Made and published before InitializeComponent, so it already exists while the
            // markup's elements are being created.
            CommunicationManager = new CommunicationManager(adpterLog);
            Application.Current.Properties["CommunicationManager"] = CommunicationManager;
            CommandButtonFramework = new CommandButtonFramework();
            InitializeComponent();

            // Packets are logged from whichever thread sends them, so the window is updated
            // through its dispatcher.
            adpterLog.InsPacket += (snd, rcv, att) => Dispatcher.BeginInvoke(new Action(() => packetLog.Items.Add("[S]" + snd + " [R]" + rcv)));
            CommunicationManager.Sended += att =>
            {
                // Only attributes that ask for the status bar reach it, a null attribute is
                // ignored, and the text is set through the dispatcher like the packet log.
                if (att != null && att.IsStetusBarOutoput)
                    Dispatcher.BeginInvoke(new Action(() => statusText.Text = att.ToString()));
            };

            comboPort.ItemsSource = CommunicationManager.GetPorts();
            comboLanguage.ItemsSource = CultureResources.Cultures;
            // One choice per .xaml file in the Panels folder beside the executable;
            // Directory.GetFiles throws DirectoryNotFoundException when that folder is absent,
            // which stops the window from being built.
            comboPanel.ItemsSource = Directory.GetFiles(Path.Combine(Global.AppExecPath, "Panels"), "*.xaml").Select(f => new LoadXamlFile(f)).ToList();

            terminalStream = new MyExecStream(terminal.EditBox, "terminal");
            terminal.EditBox.PreviewKeyDown += terminal_PreviewKeyDown;

            var scriptStream = new ScriptExecStream(output.EditBox, "script");
            scriptThread = new ScriptExecThread(scriptStream);
            scriptThread.CommunicationManager = CommunicationManager;
            // The exit handler is queued on the UI thread, so the output box is touched only
            // there.
            scriptThread.ScriptExit += e => Dispatcher.BeginInvoke(new Action(scriptStream.ExitSetion));

            shippingTest.Sipping = sipping.Load(SippingFilePath);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            shippingTest.Sipping.Save(SippingFilePath);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The notice closes itself 4 seconds after its opening animation (300 ms) has ended.
        /// </summary>
        private void ShowError(string title, string message)
        {
            notification.ShowMessage(message, title, null, null, null, MessageBoxImage.Error);
            // Waiting 500 ms lets the 300 ms opening animation end before SetupClose starts the
            // close; the continuation runs on the UI synchronization context because the
            // notification is a UI element.
            Task.Delay(500).ContinueWith(t => notification.SetupClose(), TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Enter runs the last line as a command; Up and Down put a line from the history there.
        /// </summary>
        private void terminal_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Other keys return before the caret move and Handled, so ordinary typing reaches the
            // box unchanged.
            switch (e.Key)
            {
                case Key.Enter:
                    var line = terminal.GetCurrentLineText();
                    // The line is stored in history before it runs, and the newline is written
                    // first so the command's output starts below the typed line.
                    history.Add(line);
                    terminalStream.WriteText(Environment.NewLine);
                    CommandParser.ExecCommand(CommunicationManager, terminalStream, line);
                    terminalStream.ExitSetion();
                    break;
                case Key.Up:
                    terminal.ChangeLastLine(history.GetHistoryUp());
                    break;
                case Key.Down:
                    terminal.ChangeLastLine(history.GetHistoryDown());
                    break;
                default:
                    return;
            }
            // Moving the caret to the end and marking the key handled stops the box from also
            // inserting a newline or moving the caret through the text.
            terminal.CaretPosition = terminal.Document.ContentEnd;
            e.Handled = true;
        }

        private void ExecutedConnectCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Closing first lets a second Connect switch to the newly chosen port and setting
                // on the same manager; a failure in any of the three steps only shows the error
                // notice.
                CommunicationManager.Close();
                CommunicationManager.Setup(comboPort.Text, comboSetting.Text);
                CommunicationManager.Open();
            }
            catch (Exception ex)
            {
                ShowError(Properties.Resources.ConnectError, ex.Message);
            }
        }

        private void ExecutedDisconnectCommand(object sender, ExecutedRoutedEventArgs e)
        {
            CommunicationManager.Close();
        }

        private void ExecutedRunCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Run during a running script restarts it with the current text rather than
                // starting another thread.
                if (scriptThread.IsExec)
                    scriptThread.Restart(script.Text);
                else
                    scriptThread.Start(script.Text);
            }
            catch (Exception ex)
            {
                scriptThread.Stream.Flash();
                ShowError(Properties.Resources.ScriptError, ex.Message);
            }
        }

        private void ExecutedPauseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            scriptThread.Pause();
        }

        private void ExecutedStopCommand(object sender, ExecutedRoutedEventArgs e)
        {
            scriptThread.Exit();
        }

        private void ExecutedOpenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            string txt;
            if (scriptFile.Open(out txt))
                script.Text = txt;
        }

        private void ExecutedSaveCommand(object sender, ExecutedRoutedEventArgs e)
        {
            scriptFile.Save(script.Text);
        }

        private void ExecutedSettingCommand(object sender, ExecutedRoutedEventArgs e)
        {
            new SettingDlg { Owner = this }.ShowDialog();
        }

        private void ExecutedAboutCommand(object sender, ExecutedRoutedEventArgs e)
        {
            new AboutDlg { Owner = this }.ShowDialog();
        }

        private void comboLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CultureResources.ChangeCulture((CultureInfo)comboLanguage.SelectedItem);
        }

        /// <summary>
        /// The chosen panel file is loaded and becomes the control that command buttons look their
        /// fields up in.
        /// </summary>
        private void comboPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (LoadXamlFile)comboPanel.SelectedItem;
            try
            {
                using (var fs = File.OpenRead(item.XamlPath))
                {
                    // A file whose root is not a Control throws InvalidCastException here; like a
                    // parse or file error it is caught below and the shown panel stays.
                    var panel = (Control)XamlReader.Load(fs);
                    panelHost.Content = panel;
                    CommandButtonFramework.ActiveControl = panel;
                }
            }
            catch (Exception ex)
            {
                ShowError(Properties.Resources.PanelError, ex.Message);
            }
        }
    }
}
