// Stand-in for the maker's XML settings class (AppLibrary.XmlConfig), which no registry serves.
// Written from its caller, ManagerCenter.Common (Config.cfg): Instance(path), Read(section, key) gives
// null when missing, Write(section, key, value) saves at once, Dispose.
using System;
using System.IO;
using System.Xml.Linq;

namespace AppLibrary
{
    public class XmlConfig : IDisposable
    {
        private readonly string path;
        private readonly XDocument doc;

        private XmlConfig(string path)
        {
            this.path = path;
            doc = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("config"));
        }

        public static XmlConfig Instance(string path)
        {
            return new XmlConfig(path);
        }

        public object Read(string section, string key)
        {
            XElement item = doc.Root.Element(section)?.Element(key);
            return item?.Value;
        }

        public void Write(string section, string key, object value)
        {
            XElement sec = doc.Root.Element(section);
            if (sec == null)
                doc.Root.Add(sec = new XElement(section));
            sec.SetElementValue(key, value == null ? "" : value.ToString());
            doc.Save(path);
        }

        public void Dispose()
        {
        }
    }
}
