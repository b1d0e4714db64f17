using System;
using Microsoft.Win32;

namespace ZalvoTo.Libreria
{
    /// <summary>
    /// Lettura e scrittura di valori stringa nel registro di sistema.
    /// </summary>
    [CLSCompliant(true)]
    public static class Registry
    {
        /// <summary>
        /// Rami radice del registro.
        /// </summary>
        public enum HKey
        {
            HKEY_CURRENT_USER = RegistryHive.CurrentUser
        }

        private static RegistryKey Root(HKey hkey)
        {
            return RegistryKey.OpenBaseKey((RegistryHive)hkey, RegistryView.Default);
        }

        /// <summary>
        /// Ritorna il valore di item nella chiave key, o defaultValue se la chiave o il valore non esistono.
        /// </summary>
        public static string Get(HKey hkey, string key, string item, string defaultValue)
        {
            using (RegistryKey rk = Root(hkey).OpenSubKey(key))
            {
                if (rk == null) return defaultValue;
                return Convert.ToString(rk.GetValue(item, defaultValue));
            }
        }

        /// <summary>
        /// Scrive il valore di item nella chiave key, creando la chiave se manca.
        /// </summary>
        public static void Set(HKey hkey, string key, string item, string value)
        {
            using (RegistryKey rk = Root(hkey).CreateSubKey(key))
            {
                rk.SetValue(item, value);
            }
        }

        /// <summary>
        /// Cancella il valore item dalla chiave key; nulla accade se non esiste.
        /// </summary>
        public static void Delete(HKey hkey, string key, string item)
        {
            using (RegistryKey rk = Root(hkey).OpenSubKey(key, true))
            {
                if (rk != null) rk.DeleteValue(item, false);
            }
        }
    }
}
