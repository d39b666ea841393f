using System.IO;

namespace telvito
{
    public class LoadXamlFile
    {
        public LoadXamlFile(string path)
        {
            XamlPath = path;
        }

        public string Name
        {
            get
            {
                return Path.GetFileNameWithoutExtension(XamlPath);
            }
        }

        public string XamlPath { get; private set; }

        /// <summary>
        /// Lists show the bare file name, e.g. "Main" for a path ending in "Main.xaml".
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
