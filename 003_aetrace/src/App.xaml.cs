/*
 * Chooses the first window at startup: one command-line argument naming an existing file opens a
 * TraceView with that file as its database, and anything else opens Start.
 */
using System.IO;
using System.Windows;

namespace aetrace
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length == 1 && File.Exists(e.Args[0]))
            {
                TraceView tv = new TraceView()
                {
                    DBPath = e.Args[0],
                };
                tv.Show();
            }
            else
            {
                Start st = new Start();
                st.Show();
            }
        }
    }
}
