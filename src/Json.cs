/*
 * Converts objects to and from JSON with one shared JavaScriptSerializer. Decode passes the text
 * through UTF-8 first, which replaces unpaired surrogates with U+FFFD.
 */
using System;
using System.Text;
using System.Web.Script.Serialization;

namespace ZalvoTo.Libreria
{
    [System.CLSCompliant(true)]
    public static class Json
    {
        private static JavaScriptSerializer _serializer = new JavaScriptSerializer();
        public static string Encode(object obj)
        {
            return _serializer.Serialize(obj);
        }
        public static T Decode<T>(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            string value2 = Encoding.UTF8.GetString(bytes);

            return _serializer.Deserialize<T>(value2);
        }
    }
}
