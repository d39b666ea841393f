/*
 * A settings window whose bindings read Properties.Settings.Default once the window has loaded.
 * One button saves the settings and closes the window. The other closes it without calling Save.
 */
using System.Windows;
using System.Windows.Controls;

namespace telvito
{
    /// <summary>
    /// SettingDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingDlg : Window
    {
        public SettingDlg()
        {
            InitializeComponent();
            this.Loaded += SettingDlg_Loaded;
        }

        private void SettingDlg_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = Properties.Settings.Default;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            telvito.Properties.Settings.Default.Save();
            // Closing is shared with the close handler so that both buttons end the dialog the
            // same way.
            Button_Click_1(null, new RoutedEventArgs());
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
