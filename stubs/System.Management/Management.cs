// WMI stand-in: Mono's System.Management throws NotImplementedException, so this assembly gives
// the members aelink calls, answered from this machine. The Win32_PnPEntity instances are the
// COMn links in the working folder that lead to a terminal (named "... (COMn)", in the Ports
// class) and the PCI devices under /sys/bus/pci/devices (with their PCI\VEN_...&DEV_... ids).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        readonly string path;
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        internal ManagementObject(string deviceId, string name, string classGuid)
        {
            path = string.Format("\\\\{0}\\root\\cimv2:Win32_PnPEntity.DeviceID=\"{1}\"",
                Environment.MachineName, deviceId.Replace("\\", "\\\\"));
            properties["Name"] = name;
            properties["ClassGuid"] = classGuid;
        }

        /// <summary>
        /// An unknown property name throws KeyNotFoundException in this stub, where
        /// System.Management's GetPropertyValue throws ManagementException.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            return properties[propertyName];
        }

        /// <summary>
        /// The object's WMI path, its device id quoted with backslashes doubled.
        /// </summary>
        public override string ToString()
        {
            return path;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(string className)
        {
            // Any class other than Win32_PnPEntity gives an empty collection in this stub, while
            // WMI lists that class's instances.
            objects = className.Equals("Win32_PnPEntity", StringComparison.OrdinalIgnoreCase)
                ? PnPEntities() : new List<ManagementObject>();
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        const string PortsClassGuid = "{4d36e978-e325-11ce-bfc1-08002be10318}";
        const string PciDevices = "/sys/bus/pci/devices";

        [DllImport("libc", SetLastError = true)]
        static extern int readlink(string path, byte[] buf, IntPtr size);

        static List<ManagementObject> PnPEntities()
        {
            var list = new List<ManagementObject>();
            foreach (var link in Directory.GetFiles(Directory.GetCurrentDirectory(), "COM*"))
            {
                var port = Path.GetFileName(link);
                var buf = new byte[4096];
                int n = readlink(link, buf, (IntPtr)buf.Length);
                if (!Regex.IsMatch(port, "^COM[0-9]+$") || n <= 0)
                    continue;
                var target = Encoding.UTF8.GetString(buf, 0, n);
                if ((target.StartsWith("/dev/pts/") || target.StartsWith("/dev/tty")) && File.Exists(target))
                    list.Add(new ManagementObject(target, string.Format("Serial port {0} ({1})", target, port), PortsClassGuid));
            }
            if (Directory.Exists(PciDevices))
            {
                foreach (var dev in Directory.GetDirectories(PciDevices))
                {
                    var id = string.Format("PCI\\VEN_{0:X4}&DEV_{1:X4}&SUBSYS_{2:X4}{3:X4}&REV_{4:X2}\\{5}",
                        PciValue(dev, "vendor"), PciValue(dev, "device"), PciValue(dev, "subsystem_device"),
                        PciValue(dev, "subsystem_vendor"), PciValue(dev, "revision"), Path.GetFileName(dev));
                    list.Add(new ManagementObject(id, "PCI device " + Path.GetFileName(dev), null));
                }
            }
            return list;
        }

        static int PciValue(string dev, string file)
        {
            return Convert.ToInt32(File.ReadAllText(Path.Combine(dev, file)).Trim(), 16);
        }
    }

    public class ManagementClass
    {
        readonly string className;

        public ManagementClass(string path)
        {
            // The whole path is taken as the class name, so a namespace-qualified path such as
            // root\cimv2:Win32_PnPEntity gives no instances here, unlike WMI, which resolves it.
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(className);
        }
    }

    /// <summary>
    /// Takes queries of the form "SELECT * FROM class".
    /// </summary>
    public class ManagementObjectSearcher
    {
        readonly string className;

        public ManagementObjectSearcher(string queryString)
        {
            // Only the class after FROM is kept, so a WHERE clause is ignored and every instance
            // comes back, unlike WMI, which filters by it.
            className = Regex.Match(queryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(className);
        }
    }
}
