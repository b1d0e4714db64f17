using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace ZalvoTo.Libreria
{
    /// <summary>
    /// Classe di utilità per la gestione dei FONT.
    /// </summary>
    [CLSCompliant(true)]
    public static class Font
    {
        [DllImport("gdi32.dll")]
        private static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv, [In] ref uint pcFonts);

        /// <summary>
        /// Carica un FONT da una sorgente (es. file XML, resource) e infine restituisce un oggetto Font.
        /// </summary>
        /// <param name="key">La chiave univoca per la precedente aggiunta del FONT (se non trovata, il font verrà aggiunto). (Settate a zero le chiavi dei FONT da aggiungere per ogni applicazione!)</param>
        /// <param name="source">La sorgente del FONT in formato binario.</param>
        /// <param name="size">La grandezza del FONT (0=usa il System.Drawing.SystemFonts.DefaultFont.Size).</param>
        /// <param name="style">Lo stile del FONT.</param>
        /// <param name="unit">L'unità di misura del FONT.</param>
        /// <returns>System.Drawing.Font</returns>
        public static System.Drawing.Font LoadFromResource(string key, byte[] source, float size = 0, System.Drawing.FontStyle style = FontStyle.Regular, System.Drawing.GraphicsUnit unit = System.Drawing.GraphicsUnit.Pixel)
        {
            try
            {
                // Looks up the family stored for this key. null means the key has not been loaded
                // yet.
                string family = null;
                foreach (KeyValuePair<string, string> item in Font.Keys)
                    if (item.Key == key)
                    {
                        family = item.Value;
                        break;
                    }
                if (family == null)
                {
                    // Only reached for a new key, so the bytes are copied into unmanaged memory
                    // once per key.
                    IntPtr pt = Marshal.AllocCoTaskMem(source.Length);
                    Marshal.Copy(source, 0, pt, source.Length);
                    uint cnt = 0;
                    // Registers the same bytes with GDI as well as with the GDI+ collection on the
                    // next line. cnt receives the number of fonts added.
                    AddFontMemResourceEx(pt, (uint)source.Length, IntPtr.Zero, ref cnt);
                    Font.Pfc.AddMemoryFont(pt, source.Length);
                    // Families is not in the order of addition, so the family of these bytes is
                    // read from a collection of their own.
                    using (PrivateFontCollection one = new PrivateFontCollection())
                    {
                        one.AddMemoryFont(pt, source.Length);
                        family = one.Families[0].Name;
                    }
                    // The memory is not freed: the collection keeps drawing the font from it.
                    Keys.Add(key, family);
                }
                // Size 0 takes the default font's size number as is and applies it in the
                // requested unit, which is Pixel unless given.
                if (size == 0) size = SystemFonts.DefaultFont.Size;
                return new System.Drawing.Font(new FontFamily(family, Font.Pfc), size, style, unit);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes no bytes, so it relies on the key having been loaded earlier by the overload that
        /// takes source.
        /// </summary>
        public static System.Drawing.Font LoadFromResource(string key, float size, System.Drawing.FontStyle style = FontStyle.Regular, System.Drawing.GraphicsUnit unit = System.Drawing.GraphicsUnit.Pixel)
        {
            byte[] source = null;
            return Font.LoadFromResource(key, source, size, style, unit);
        }

        public static System.Drawing.Font LoadFromFile(string filepath, float size, System.Drawing.FontStyle style = FontStyle.Regular, System.Drawing.GraphicsUnit unit = System.Drawing.GraphicsUnit.Pixel)
        {
            // Uses only the first family in the file and leaves the shared Pfc and Keys untouched.
            // The collection is kept in Files, since the font draws from it.
            PrivateFontCollection pfc = new PrivateFontCollection();
            // Carica il FONT
            pfc.AddFontFile(filepath);
            Files.Add(pfc);
            // Ritorna il FONT
            return new System.Drawing.Font(pfc.Families[0], size, style, unit);
        }

        // Create a new PrivateFontCollection object
        private static PrivateFontCollection Pfc = new PrivateFontCollection();
        // Coppia: chiave del FONT, famiglia nella PFC
        private static Dictionary<string, string> Keys = new Dictionary<string, string>();
        // Le collezioni dei FONT caricati da file
        private static List<PrivateFontCollection> Files = new List<PrivateFontCollection>();
    }
}
