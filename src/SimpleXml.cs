using System;
using System.Xml;

namespace ZalvoTo.Libreria
{
    /// <summary>
    /// Lettura di impostazioni da un semplice file XML: ogni valore sta in un elemento che porta il nome della chiave.
    /// </summary>
    [CLSCompliant(true)]
    public static class SimpleXml
    {
        public class Reader
        {
            private XmlDocument _doc;

            public Reader(string filepath)
            {
                _doc = new XmlDocument();
                _doc.Load(filepath);
            }

            /// <summary>
            /// Ritorna il testo del primo elemento di nome key, o defaultValue se non esiste.
            /// </summary>
            public string Get(string key, string defaultValue)
            {
                XmlNodeList nodes = _doc.GetElementsByTagName(key);
                return (nodes.Count > 0) ? nodes[0].InnerText : defaultValue;
            }

            /// <summary>
            /// Booleans are stored as "1" and "0", as in Ini.
            /// </summary>
            public bool Get(string key, bool defaultValue)
            {
                return Convert.ToBool(Get(key, defaultValue ? "1" : "0"));
            }
        }
    }
}
