using System;
using System.IO;
using aelink.AEScript;
using aelink.Connection;

namespace example
{
    /// <summary>
    /// Writes a script's output to the console and its errors to stderr.
    /// </summary>
    class ConsoleExecStream : ExecStream
    {
        public ConsoleExecStream() : base("example") { }

        protected override void Writed() { Console.Write(GetStdoutString()); }
        protected override void ErrorWrited() { Console.Error.Write(GetErrorString()); }
    }

    /// <summary>
    /// example ADAPTER SETTING SCRIPT: lists the ports, sets up the adapter, opens it, runs the script
    /// file and closes.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: example.exe ADAPTER SETTING SCRIPT");
                return 2;
            }

            foreach (var port in CommunicationManager.GetPorts())
            {
                Console.WriteLine("{0}  {1}  {2}", port.Name, port.Message,
                    port.SettingList == null ? "" : string.Join(" | ", port.SettingList));
            }

            var cm = new CommunicationManager(new NullAdpterLog());
            cm.Setup(args[0], args[1]);
            cm.Open();
            CommandParser.ExecCommands(cm, new ConsoleExecStream(), File.ReadAllText(args[2]));
            cm.Close();
            return 0;
        }
    }
}
