using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace ZalvoTo.Libreria
{
    /// <summary>
	/// Create a New INI file to store or load data.
	/// A whole collection able to manage values of the file quickly in an object.
	/// </summary> 
    [CLSCompliant(true)]
    public class Ini
	{
        /// <summary>
        /// Nom de la section par défaut.
        /// </summary>
        public const string DEFAULTSECTION = "CONFIG";

        /// <summary>
        /// Nom par défaut du fichier ini.
        /// </summary>
        public static string File = Application.FileNameWithoutExtension + ".ini"; 
		
        /// <summary>
        /// Dossier par défaut du fichier ini.
        /// </summary>
        public static string Folder = Application.DataFolder;


        // Classe de gestion de valeur.
        public class KeyValue
        {
            private string _key;
            private object _value;

            /// <summary>
            /// Retourne la clé.
            /// </summary>
            public string Key
            {
                get { return _key; }
            }

            /// <summary>
            /// Retourne la valeur.
            /// </summary>
            public string Value
            {
                get { return Convert.ToString(_value); }
            }

            /// <summary>
            /// Retourne la valeur sous forme d'entier.
            /// </summary>
            public int ValueAsInt
            {
                get { return Convert.ToInt(_value); }
            }

            /// <summary>
            /// Retourne la valeur sous forme de décimal.
            /// </summary>
            public decimal ValueAsDecimal
            {
                get { return Convert.ToDecimal(_value); }
            }

            /// <summary>
            /// Créé un objet.
            /// </summary>
            public KeyValue(string key, object value)
            {
                _key = key;
                _value = value;
            }

            public KeyValue(string line)
            {
                // The line is split at the first "=". The key is trimmed but the value is kept as
                // is, so "a = b=c" gives key "a" and value " b=c". A line without "=" becomes a
                // key with an empty value.
                int pos = line.IndexOf('=');

                if (pos >= 0)
                {
                    _key = line.Substring(0, pos).Trim();
                    _value = line.Substring(pos + 1);
                }
                else
                {
                    _key = line.Trim();
                    _value = "";
                }
            }
        }

        // Fonctions importées pour écrire et lire un fichier ini.
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Récupère une valeur dans un fichier ini.
        /// </summary>
        public static string Get(string key, string defaultValue, string section, string filepath)
        {
            // An empty path means the default file, Folder + IO.SEPARATOR + File. Both static fields are
            // set once, when the type is first used, and can be reassigned later.
            if (filepath == "")
            {
                filepath = Folder + IO.SEPARATOR + File;
            }

            // Values longer than the buffer allows are cut off by GetPrivateProfileString. The
            // buffer holds 255 characters including the terminator.
            StringBuilder sb = new StringBuilder(255);
            GetPrivateProfileString(section, key, defaultValue, sb, 255, filepath);
            return sb.ToString();
        }

        /// <summary>
        /// Récupère une valeur dans un fichier ini.
        /// </summary>
        public static string Get(string key, string defaultValue = "", string section = DEFAULTSECTION)
        {
            return Get(key, defaultValue, section, "");
        }

        /// <summary>
        /// Récupère une valeur dans un fichier ini.
        /// </summary>
        public static bool Get(string key, bool defaultValue, string section = DEFAULTSECTION)
        {
            // Booleans are stored as "1" and "0".
            string value = defaultValue ? "1" : "0";
            return Convert.ToBool(Get(key, value, section, ""));
        }

        /// <summary>
        /// Récupère une valeur dans un fichier ini.
        /// </summary>
        public static int Get(string key, int defaultValue, string section = DEFAULTSECTION)
        {
            return Convert.ToInt(Get(key, defaultValue.ToString(), section));
        }

        /// <summary>
        /// Récupère une valeur dans un fichier ini.
        /// </summary>
        public static System.DateTime Get(string key, System.DateTime defaultValue, string section = DEFAULTSECTION)
        {
            string value = DateTime.ToStdDatetimeString(defaultValue, true);
            string val = Get(key, value, section);
            return DateTime.FromStdString(val, false);
        }

        /// <summary>
        /// Récupère une valeur dans un fichier ini.
        /// </summary>
        public static T Get<T>(string key, T defaultValue, string section = DEFAULTSECTION)
        {
            T value = default(T);

            if (defaultValue.GetType().IsEnum)
            {
                int val = Get(key, Convert.ToInt(defaultValue), section);
                // Enums are stored as their integer value. Enum.Parse accepts a numeric string
                // even when no member is defined for that number.
                value = (T)Enum.Parse(typeof(T), val.ToString("D"));
            }

            return value;
        }

        /// <summary>
        /// Sauvegarde une valeur dans un fichier ini.
        /// </summary>
        public static bool Set(string key, string value, string section, string filepath)
        {
            bool b = false;

            if (filepath == "")
            {
                filepath = Folder + IO.SEPARATOR + File;
            }

            string folder = IO.GetFolder(filepath);

            if (!IO.FolderExists(folder))
            {
                IO.CreateFolder(folder);
            }

            if (!IO.FileExists(filepath))
            {
                // The file is seeded with a Unicode comment line before the first write. The
                // profile API keeps writing UTF-16 to a file that is already Unicode, so non-ASCII
                // values survive.
                IO.ToFile(";{IniFile(Unicode)}", filepath, Encoding.Unicode);
            }

            long result = WritePrivateProfileString(section, key, value, filepath);
            if (result != 0)
            {
                // The write is checked by reading the value back. It reports false when the stored
                // text differs from what was read, for example a value cut off by the
                // 255-character buffer.
                b = (value == Get(key, null, section, filepath));
            }

            return b;
        }

        /// <summary>
        /// Sauvegarde une valeur dans un fichier ini.
        /// </summary>
        public static bool Set(string key, string value, string section = DEFAULTSECTION)
        {
            return Set(key, value, section, "");
        }

        /// <summary>
        /// Sauvegarde une valeur dans un fichier ini.
        /// </summary>
        public static bool Set(string key, bool value, string section = DEFAULTSECTION)
        {
            string val = value ? "1" : "0";
            return Set(key, val, section, "");
        }

        /// <summary>
        /// Sauvegarde une valeur dans un fichier ini.
        /// </summary>
        public static bool Set(string key, int value, string section = DEFAULTSECTION)
        {
            return Set(key, System.Convert.ToString(value), section, "");
        }

        /// <summary>
        /// Sauvegarde une valeur dans un fichier ini.
        /// </summary>
        public static bool Set(string key, System.DateTime value, string section = DEFAULTSECTION)
        {
            string val = DateTime.ToStdDatetimeString(value, true);
            return Set(key, val, section, "");
        }

        /// <summary>
        /// Sauvegarde une valeur dans un fichier ini.
        /// </summary>
        public static bool Set<T>(string key, T value, string section = DEFAULTSECTION)
        {
            bool b = false;

            if (value.GetType().IsEnum)
            {
                // Enums are written as integers, matching what the generic Get parses back.
                b = Set(key, Convert.ToInt(value).ToString("D"), section);
            }

            return b;
        }

            
        /********************************************************/

        /// <summary>
        /// Chemin du fichier.
        /// </summary>
        public string Filepath;

        /// <summary>
        /// Créé un objet.
        /// </summary>
        public Ini(string filepath)
        {
            // An empty Filepath makes Read and Write fall back to the default file used by the
            // static methods.
            Filepath = filepath;
        }
        
        /// <summary>
        /// Lit une valeur de section de la base de données.
        /// </summary>
        public string Read(string key, string defaultValue, string section = DEFAULTSECTION)
        {
            return Get(key, defaultValue, section, Filepath);
        }

        /// <summary>
        /// Lit une valeur de section de la base de données.
        /// </summary>
        public bool Read(string key, bool defaultValue, string section = DEFAULTSECTION)
        {
            string dv = defaultValue ? "1" : "0";
            return Convert.ToBool(Read(key, dv, section));
        }

        /// <summary>
        /// Lit une valeur de section de la base de données.
        /// </summary>
        public int Read(string key, int defaultValue, string section = DEFAULTSECTION)
        {
            return Convert.ToInt(Read(key, defaultValue.ToString(), section));
        }

        /// <summary>
        /// Lit une valeur de section de la base de données.
        /// </summary>
        public System.DateTime Read(string key, System.DateTime defaultValue, string section = DEFAULTSECTION)
        {
            string dv = DateTime.ToStdDatetimeString(defaultValue, true);
            string value = Read(key, dv, section);
            return DateTime.FromStdString(value, false);
        }

        /// <summary>
        /// Lit une valeur de section de la base de données.
        /// </summary>
        public T Read<T>(string key, T defaultValue, string section = DEFAULTSECTION)
        {
            T value = default(T);

            if (defaultValue.GetType().IsEnum)
            {
                // The enum is read through the int overload, so the integer form written by
                // Write<T> round-trips.
                int i = Read(key, Convert.ToInt(defaultValue), section);
                value = (T)Enum.Parse(typeof(T), i.ToString("D"));
            }

            return value;
        }


        /// <summary>
        /// Ecrit une et sauvegarde une valeur dans *une* section de la base de données.
        /// </summary>
        public bool Write(string key, string value, string section = DEFAULTSECTION)
        {
            return Set(key, value, section, Filepath);
        }

        /// <summary>
        /// Ecrit une et sauvegarde une valeur dans *une* section de la base de données.
        /// </summary>
        public bool Write(string key, bool value, string section = DEFAULTSECTION)
        {
            string v = value ? "1" : "0";
            return Write(key, v, section);
        }

        /// <summary>
        /// Ecrit une et sauvegarde une valeur dans *une* section de la base de données.
        /// </summary>
        public bool Write(string key, int value, string section = DEFAULTSECTION)
        {
            return Write(key, value.ToString(), section);
        }

        /// <summary>
        /// Ecrit une et sauvegarde une valeur dans *une* section de la base de données.
        /// </summary>
        public bool Write(string key, System.DateTime value, string section = DEFAULTSECTION)
        {
            string v = DateTime.ToStdDatetimeString(value, true);
            return Write(key, v, section);
        }

        /// <summary>
        /// Ecrit une et sauvegarde une valeur dans *une* section de la base de données.
        /// </summary>
        public bool Write<T>(string key, T value, string section = DEFAULTSECTION)
        {
            bool b = false;

            if (value.GetType().IsEnum)
            {
                b = Write(key, Convert.ToInt(value).ToString("D"), section);
            }

            return b;
        }

    }
}
