using System;
using System.Diagnostics;
using System.IO;

namespace tests
{
    /// <summary>
    /// Runs stubs/aelink_device.py for a test class and stops it afterwards; Ready is the line it
    /// prints once it serves (its UDP port or its COMn link in the working folder).
    /// </summary>
    public class Device : IDisposable
    {
        readonly Process process;
        public readonly string Ready;

        public static string Stubs
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                    dir = dir.Parent;
                return Path.Combine(dir.FullName, "stubs");
            }
        }

        public Device(string args)
        {
            var psi = new ProcessStartInfo("python3", Path.Combine(Stubs, "aelink_device.py") + " " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            process = Process.Start(psi);
            var line = process.StandardOutput.ReadLineAsync();
            if (!line.Wait(5000) || line.Result == null)
                throw new Exception("the device stand-in did not start: " + args);
            Ready = line.Result.Trim();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit(5000);
            process.Dispose();
            // killed, the stand-in leaves its COMn link behind
            if (Ready.StartsWith("COM"))
                File.Delete(Ready);
        }
    }

    /// <summary>
    /// The device over UDP on a free port, serving address 1.
    /// </summary>
    public class IpDevice : Device
    {
        public IpDevice() : base("udp 0 1") { }
    }
}
