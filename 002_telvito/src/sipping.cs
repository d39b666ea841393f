using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace telvito
{
    /// <summary>
    /// The shipping-test slots as kept in the sipping XML file: one session per key "0" to "9".
    /// </summary>
    [XmlRoot("sipping")]
    public class sipping
    {
        static readonly XmlSerializer serializer = new XmlSerializer(typeof(sipping));

        public sippingSessions sessions { get; set; } = new sippingSessions();

        /// <summary>
        /// A missing file gives an empty set of sessions.
        /// </summary>
        public static sipping Load(string path)
        {
            if (!File.Exists(path))
                return new sipping();
            using (var fs = File.OpenRead(path))
                return (sipping)serializer.Deserialize(fs);
        }

        public void Save(string path)
        {
            using (var fs = File.Create(path))
                serializer.Serialize(fs, this);
        }
    }

    public class sippingSessions
    {
        [XmlElement("session")]
        public List<sippingSessionsSession> session { get; set; } = new List<sippingSessionsSession>();

        /// <summary>
        /// The first session with the key, or null.
        /// </summary>
        public sippingSessionsSession GetSession(string key)
        {
            return session.Find(s => s.key == key);
        }

        public void Add(sippingSessionsSession s)
        {
            session.Add(s);
        }

        public bool IsKeyEnable(string key)
        {
            var s = GetSession(key);
            return s != null && s.enable;
        }

        /// <summary>
        /// The slot caption: the key, followed by the session's name when it has one, e.g. "3:Motor".
        /// </summary>
        public string GetTitle(string key)
        {
            var s = GetSession(key);
            if (s == null || string.IsNullOrEmpty(s.name))
                return key;
            return key + ":" + s.name;
        }
    }

    public class sippingSessionsSession
    {
        [XmlAttribute]
        public string key { get; set; }

        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public bool enable { get; set; }

        /// <summary>
        /// The slot's script.
        /// </summary>
        public string value { get; set; }
    }
}
