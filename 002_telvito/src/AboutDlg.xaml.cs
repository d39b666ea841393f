/*
 * Shows an about window that binds to itself and exposes the running executable's file version
 * information; the OK button handler closes it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace telvito
{
    /// <summary>
    /// AboutDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutDlg : Window
    {
		public AboutDlg ()
		{
			InitializeComponent ();

			DataContext = this;

			// Element zero of the command-line arguments holds the program path, so the bound
			// version data describes the running executable.
			FileVersionInfo = FileVersionInfo.GetVersionInfo (Environment.GetCommandLineArgs () [0]);
		}

		public static readonly DependencyProperty FileVersionInfoProperty
			= DependencyProperty.Register ("FileVersionInfo", typeof (FileVersionInfo), typeof (AboutDlg), new UIPropertyMetadata (null));

		public FileVersionInfo FileVersionInfo {
			get { return (FileVersionInfo)GetValue(FileVersionInfoProperty); }
			set { SetValue(FileVersionInfoProperty, value); }
		}

		private void Button_OK (object sender, RoutedEventArgs e)
		{
			Close ();
		}
    }
}
