/*
 * One entry in the port list: a Name, shown through ToString, an optional description, and the
 * setting strings offered for it. PCI entries use the one-argument constructor and so have no
 * setting list.
 */
using System.IO.Ports;

namespace aelink.Connection
{
    public class PortSelectItem
    {
        public PortSelectItem() { }

        public PortSelectItem(string n, string[] sl
            , string message = "")
        {
            Name = n;
            SettingList = sl;
            Message = message;
        }

        public PortSelectItem(string n)
        {
            Name = n;
            SettingList = null;
            Message = "";
        }

        public string Name { get; set; }

        public string Message { get; set; }
        // 設定文字列
        public string[] SettingList { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
