/*
 * Lets the user pick a target address from 0 to 254 and keeps the five most recent picks in
 * application settings as a history. It can also scan every address through the main window's
 * communication manager to fill in each node's name and connection state. Picks from the combo box
 * or from a history button go through RoolHysAddre, which rewrites the settings and calls
 * UpdateHysAddre. That call refreshes the history labels, the combo selection and the command
 * framework's target address. The scan runs on a pool thread and posts progress back through the
 * captured UI scheduler.
 */
namespace telvito
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    public partial class SelectionTargetAddress : UserControl, INotifyPropertyChanged
    {
        private Task searchSlave = null;

        /// <summary>
        /// Also serves as the scan-running flag: null means idle, so a click starts a scan, and
        /// non-null means a click cancels it. SlaveSearch sets it back to null when it finishes.
        /// </summary>
        private CancellationTokenSource tokenSearchSlave = null;

        /// <summary>
        /// Captured during construction on the UI thread, so the background scan can post progress
        /// updates to controls that only the UI thread may touch.
        /// </summary>
        private readonly TaskScheduler uiSyncContext = TaskScheduler.FromCurrentSynchronizationContext();

        public SelectionTargetAddress()
        {
            this.InitializeComponent();

            this.Address = new ObservableCollection<SelectionTargetAddressNode>();
            // Builds 255 nodes with addresses 0 to 254, so each node's list index equals its
            // address; combAddress_SelectionChanged depends on this.
            for (var cnt = 0; cnt < 255; cnt++)
            {
                this.Address.Add(new SelectionTargetAddressNode((byte)cnt));
            }

            this.Loaded += this.SelectionTargetAddress_Loaded;
        }

        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void SelectionTargetAddress_Loaded(object sender, RoutedEventArgs e)
        {
            // Binds the XAML to this control, so Address and the HysAddre properties resolve.
            this.DataContext = this;

            this.UpdateHysAddre();

            Global.ForcedGC();
        }

        private CommandButtonFramework GetCommandButtonFramework()
        {
            // Returns null when the main window is not a MainWindow, and UpdateHysAddre then skips
            // the target update.
            if (!(System.Windows.Application.Current.MainWindow is MainWindow mainWindow))
            {
                return null;
            }

            return mainWindow.CommandButtonFramework;
        }

        /// <summary>
        /// アドレスリスト
        /// </summary>
        public ObservableCollection<SelectionTargetAddressNode> Address
        {
            get; private set;
        }

        private void UpdateHysAddre()
        {
            // Slot 0 holds the latest pick. Setting the index may raise
            // combAddress_SelectionChanged, which rolls the history again with that same address.
            this.combAddress.SelectedIndex = Properties.Settings.Default.ButtonHysAddre0;

            // Each label shows the decimal value, then two-digit hex, e.g. 26 gives "26[1A]".
            // HysAddreButton_Click parses the decimal part back.
            this.HysAddre0 = string.Format("{0}[{0:X2}]", Properties.Settings.Default.ButtonHysAddre0);
            this.HysAddre1 = string.Format("{0}[{0:X2}]", Properties.Settings.Default.ButtonHysAddre1);
            this.HysAddre2 = string.Format("{0}[{0:X2}]", Properties.Settings.Default.ButtonHysAddre2);
            this.HysAddre3 = string.Format("{0}[{0:X2}]", Properties.Settings.Default.ButtonHysAddre3);
            this.HysAddre4 = string.Format("{0}[{0:X2}]", Properties.Settings.Default.ButtonHysAddre4);

            // The properties have plain setters, so bindings refresh only through these explicit
            // notifications.
            this.NotifyPropertyChanged("HysAddre0");
            this.NotifyPropertyChanged("HysAddre1");
            this.NotifyPropertyChanged("HysAddre2");
            this.NotifyPropertyChanged("HysAddre3");
            this.NotifyPropertyChanged("HysAddre4");

            var cbfw = this.GetCommandButtonFramework();
            if (cbfw == null)
            {
                return;
            }

            // Commands go to the most recent pick.
            cbfw.TargetAddress = Properties.Settings.Default.ButtonHysAddre0;
        }

        /// <summary>
        /// アドレスのローリング処理
        /// </summary>
        private void RoolHysAddre(byte address)
        {
            // Orders the history oldest first: slot 4 first, slot 0 last.
            var adrlst = new List<byte>();

            adrlst.Add(Properties.Settings.Default.ButtonHysAddre4);
            adrlst.Add(Properties.Settings.Default.ButtonHysAddre3);
            adrlst.Add(Properties.Settings.Default.ButtonHysAddre2);
            adrlst.Add(Properties.Settings.Default.ButtonHysAddre1);
            adrlst.Add(Properties.Settings.Default.ButtonHysAddre0);

            // Remove drops only the first match, then the address is appended as the newest entry.
            // Example with slots 0..4 = 10,20,30,40,50: the list is [50,40,30,20,10], and picking
            // 30 gives [50,40,20,10,30], so slot 0=30, 1=10, 2=20, 3=40, 4=50.
            adrlst.Remove(address);
            adrlst.Add(address);

            // An address not already in the history makes six entries, and dropping index 0
            // discards the oldest. Picking 7 in the example above gives [50,40,30,20,10,7], then
            // slots 0..4 = 7,10,20,30,40.
            if (adrlst.Count > 5)
            {
                adrlst.RemoveAt(0);
            }

            Properties.Settings.Default.ButtonHysAddre4 = adrlst[0];
            Properties.Settings.Default.ButtonHysAddre3 = adrlst[1];
            Properties.Settings.Default.ButtonHysAddre2 = adrlst[2];
            Properties.Settings.Default.ButtonHysAddre1 = adrlst[3];
            Properties.Settings.Default.ButtonHysAddre0 = adrlst[4];

            this.UpdateHysAddre();
        }

        public string HysAddre0 { get; private set; }

        public string HysAddre1 { get; private set; }

        public string HysAddre2 { get; private set; }

        public string HysAddre3 { get; private set; }

        public string HysAddre4 { get; private set; }

        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void HysAddreButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
            {
                return;
            }

            var target = button.Content as string;

            // Relies on the button showing a HysAddre label and takes the decimal text before '[';
            // "26[1A]" yields 26.
            this.RoolHysAddre(Convert.ToByte(target.Split('[')[0].Trim()));
        }

        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void combAddress_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.combAddress.SelectedIndex == -1)
            {
                return;
            }

            // The index is used as the address, matching the node order built in the constructor.
            this.RoolHysAddre((byte)this.combAddress.SelectedIndex);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="info">名称</param>
        private void NotifyPropertyChanged(string info)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// スレーブ側のサーチ実行
        /// </summary>
        private async void SlaveSearch(aelink.Connection.CommunicationManager cm)
        {
            foreach (var node in this.Address)
            {
                // Checked once per address, so a cancel takes effect before the next send, not
                // during one.
                if (this.tokenSearchSlave.IsCancellationRequested)
                {
                    break;
                }

                // Progress controls are updated through the UI scheduler because this loop runs on
                // a pool thread.
                new Task(() =>
                {
                    this.slaveSearchProgress.Value = node.Address;
                    this.labelProgressText.Text = string.Format("{0} / 255", node.Address);
                }).Start(this.uiSyncContext);

                var recv = new byte[255];

                try
                {
                    // Sends a two-byte packet, the node address followed by 0x04, and reads the
                    // reply into recv.
                    cm.Send(new byte[] { node.Address, 0x04 }, ref recv, new aelink.Connection.PacketAttributes(string.Empty, 0));

                    // The name is read from recv[3] onward with length recv[0] minus 4, e.g.
                    // recv[0]=10 reads six bytes starting at index 3. Carriage returns become
                    // spaces.
                    var name = Encoding.ASCII.GetString(recv, 3, recv[0] - 4)
                        .Replace('\r', ' ');

                    node.Connection = true;
                    node.Name = name;
                }
                catch
                {
                    // Any exception, whether from the send or from a length that does not fit the
                    // buffer, marks the node as not connected and clears its name.
                    node.Connection = false;
                    node.Name = string.Empty;
                }

                await Task.Delay(0);
            }

            // Sets the bar to full even when the scan was cancelled early.
            new Task(() =>
            {
                this.slaveSearchProgress.Value = 255;
                this.labelProgressText.Text = "255 / 255";
            }).Start(this.uiSyncContext);

            // Clears the flag so the next button click starts a new scan.
            this.tokenSearchSlave = null;
        }

        /// <summary>
        /// スレーブサーチボタン
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private async void SlaveSearchButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.tokenSearchSlave == null)
            {
                this.tokenSearchSlave = new CancellationTokenSource();

                var mw = Application.Current.MainWindow as MainWindow;

                // The scan runs on a pool thread so the UI stays responsive.
                await Task.Run(() => this.SlaveSearch(mw.CommunicationManager));
            }
            else
            {
                this.tokenSearchSlave?.Cancel();
            }
        }
    }
}
