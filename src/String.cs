using System.Text.RegularExpressions;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO.Compression;
using System;
using System.IO;
using System.Linq;
using System.Web;

namespace ZalvoTo.Libreria
{


    /// <summary>
    /// Contiene tutti metodi più importanti per manipolare le stringhe
    /// </summary>
    [CLSCompliant(true)]
    public static class String
    {
        /// <summary>
        /// Define il carattere "A Capo"
        /// </summary>
        public static string LF = System.Convert.ToString('\n');
        /// <summary>
        /// Define il carettere ritorno alla prima colonna
        /// </summary>
        public static string CR = System.Convert.ToString('\r');
        /// <summary>
        /// Definisce la sequenza "A Capo" e "Torna alla prima colonna" utilizzata dai file txt di dos/win32
        /// </summary>
        public static string CRLF = Environment.NewLine;

        #region Split


        /// <summary>
        /// Effettua lo split di una stringa. Restituisceun array di stringhe
        /// </summary>
        /// <param name="value">Stringa da splittare</param>
        /// <param name="separator">Stringa di separazione</param>
        /// <returns>Ritorna un array di stringhe che contiene il risultato dello split</returns>
        public static string[] Split(string value, string separator)
        {
            // StringSplitOptions.None keeps empty entries, so "a,,b" split on "," gives three
            // items and an empty input gives one empty item.
            string[] strings = { separator };
            return value.Split(strings, StringSplitOptions.None);
        }
        /// <summary>
        /// Effettua lo split di una stringa. Restituisceun array di stringhe
        /// </summary>
        /// <param name="value">Stringa da splittare</param>
        /// <param name="separator">Caratteredi separazione</param>
        /// <returns>Ritorna un array di stringhe che contiene il risultato dello split</returns>
        public static string[] Split(string value, char separator)
        {
            char[] chars = { separator };
            return value.Split(chars, StringSplitOptions.None);
        }

        /// <summary>
        /// Effettua lo split di una stringa se contenete interi separati da una stringa. Restituisceun array di interi
        /// </summary>
        /// <param name="value">Stringa da splittare</param>
        /// <param name="separator">Stringa di separazione</param>
        /// <returns>Ritorna un array di interi result dello split</returns>
        public static int[] SplitAsInt(string value, string separator)
        {
            // The same conversion loop as the char overload; "1;2;3" split on ";" gives {1, 2, 3}.
            var splitted = Split(value, separator);
            var ret = new int[splitted.Length];

            for (int i = 0; i < splitted.Length; i++)
            {
                // Every piece must convert, including the empty ones kept by Split; what
                // Convert.ToInt does with "" or non-numeric text decides the result here.
                ret[i] = Convert.ToInt(splitted[i]);
            }
            return ret;
        }
        /// <summary>
        /// Effettua lo split di una stringa se contenete interi separati da un carattere. Restituisceun array di interi
        /// </summary>
        /// <param name="value">Stringa da splittare</param>
        /// <param name="separator">Caratteredi separazione</param>
        /// <returns>Ritorna un array di interi result dello split</returns>
        public static int[] SplitAsInt(string value, char separator)
        {
            var splitted = Split(value, separator);
            var ret = new int[splitted.Length];

            for (int i = 0; i < splitted.Length; i++)
            {
                ret[i] = Convert.ToInt(splitted[i]);
            }
            return ret;
        }
        #endregion

        #region Trim
        /// <summary>
        /// Esegue la funzione trim su una stringa
        /// </summary>
        /// <param name="value">stringa da trimmare</param>
        /// <param name="c">carattere da rimuovere</param>
        /// <returns></returns>
        public static string Trim(string value, char c)
        {
            return value.Trim(c);
        }

        /// <summary>
        /// Esegue la funzione trim su una stringa
        /// </summary>
        /// <param name="value">stringa da trimmare</param>
        /// <param name="s">stringa da rimuovere</param>
        /// <returns></returns>
        public static string Trim(string value, string s)
        {
            // Each character of s is trimmed on its own, not the whole sequence: trimming "abxba"
            // with "ab" gives "x".
            return value.Trim(s.ToCharArray());
        }

        /// <summary>
        /// Esegue la funzione trim di windows su una stringa
        /// </summary>
        /// <param name="value">stringa da trimmare</param>
        /// <returns></returns>
        public static string Trim(string value)
        {
            return value.Trim();
        }

        #endregion

        #region Remove


        /// <summary>
        /// Rimuove una lista di stringhe da un'altra
        /// </summary>
        /// <param name="value">Una stringa di cui verranno rimosse le occorrenze di s, ss[n]</param>
        /// <param name="s">il primo valore da rimuovere OBBLIGATORIO</param>
        /// <param name="ss">una lista opzionale di altri valori da rimuovere</param>
        /// <returns></returns>
        public static string Remove(string value, string s, params string[] ss)
        {
            // Replacements run in order, so removing one value can join text that forms a later
            // value; removing "b" then "ac" from "abc" leaves "".
            string ret = value.Replace(s, "");
            for (int i = 0; i < ss.Length; i++)
            {
                ret = ret.Replace(ss[i], "");
            }
            return ret;
        }
        #endregion


        /// <summary>
        /// Ripete una stringa N volte
        /// </summary>
        /// <param name="input">stringa da moltiplicare</param>
        /// <param name="times">quante volte si deve moltiplicare la stringa</param>
        /// <returns>la stringa moltiplicata N volte</returns>
        public static string Repeat(string input, int times)
        {
            // A negative times makes Enumerable.Repeat throw; zero gives "".
            return string.Join("", Enumerable.Repeat(input, times));
        }
        /// <summary>
        /// Restituisce la stringa value depurata da tutti i caratteri che non sono numeri
        /// </summary>
        /// <param name="value">Stringa da analizzare</param>
        /// <returns>Restituisce la stringa contenente solo i numeri</returns>
        public static string GetDigits(string value)
        {
            var ret = "";
            for (int i = 0; i < value.Length; i++)
            {
                // char.IsDigit accepts any Unicode decimal digit, not only 0-9.
                if (char.IsDigit(value[i])) ret += value[i];
            }
            return ret;
        }

        /// <summary>
        /// Restituisce la stringa value depurata da tutti i caratteri che non sono numeri o segni + o -
        /// </summary>
        /// <param name="value">Stringa da analizzare</param>
        /// <returns>Restituisce la stringa contenente solo i numeri o segni + o -</returns>
        public static string GetTelephone(string value)
        {
            var ret = "";
            for (int i = 0; i < value.Length; i++)
            {
                // A '+' is kept only while nothing has been collected yet, so "+39 (02) 1234"
                // gives "+39021234" and a later '+' or any '-' is dropped.
                if (char.IsDigit(value[i])) ret += value[i];
                else if ((ret == "") && (value[i]=='+')) ret += value[i];
            }
            return ret;
        }
        /// <summary>
        /// Converte una stringa in un array di bytes
        /// </summary>
        /// <param name="value">Stringa da convertire</param>
        /// <returns></returns>
        public static byte[] ToBytes(string value)
        {
            // Two bytes per char, copied raw from UTF-16 in machine byte order; this is not
            // Encoding.Unicode.GetBytes but gives the same bytes on little-endian hardware.
            var buff = new byte[value.Length * sizeof(char)];
            System.Buffer.BlockCopy(value.ToCharArray(), 0, buff, 0, buff.Length);
            return buff;
        }
        /// <summary>
        /// Accetta una stringa e restituisce una stringa dove ogni cartattere con valore superiore a 127 (quindi tutto il mondo fuori dall'ASCII minore di 128)) viene sostituito con il valore unicode con "\u" prefisso.
        /// </summary>
        /// <param name="value">Stringa di partenza; può contenere qualsiasi carattere unicode</param>
        /// <returns>Stringa con i caratteri non ascii sostituiti con il loro valore come stringa rappresentante il valore esadecimale preceduto da "\u"</returns>
        public static string EncodeNotAsciiChars(string value)
        {
            var sb = new StringBuilder();

            foreach (char ch in value)
            {

                if (ch > 127)
                {
                    sb.Append("\\u" + ((int)ch).ToString("x4"));
                }
                else
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }


        /// <summary>
        /// Comprime o decomprime una stringa
        /// </summary>
        /// <param name="value">Stringa da comprimere</param>
        /// <param name="mode">modalità (comprimi o decomprimi)</param>
        /// <returns>La stringa compressa o decompressa</returns>
        private static string Gzip(string value, CompressionMode mode)
        {
            string ret = "";
            // Compress gzips the raw UTF-16 bytes of the input and returns them in Base64;
            // Decompress takes that Base64 back to the bytes and ungzips them into the string.
            var bytes = (mode == CompressionMode.Compress) ? ToBytes(value) : System.Convert.FromBase64String(value);
            var ms = new MemoryStream();
            if (mode == CompressionMode.Compress)
            {
                var gzip = new GZipStream(ms, mode);
                gzip.Write(bytes, 0, bytes.Length);
                gzip.Close();
                ret = System.Convert.ToBase64String(ms.ToArray());
            }
            else
            {
                var gzip = new GZipStream(new MemoryStream(bytes), mode);
                gzip.CopyTo(ms);
                gzip.Close();
                ret = Convert.ToString(ms.ToArray());
            }
            ms.Close();
            ms.Dispose();
            return ret;
        }

        /// <summary>
        /// Comprime una stringa
        /// </summary>
        /// <param name="value">Stringa da comprimere</param>
        /// <returns>Stringa compressa</returns>
        public static string Compress(string value)
        {
            return Gzip(value, CompressionMode.Compress);
        }

        /// <summary>
        /// Decomprime una stringa precedentemente compressa con il metodo Compress
        /// </summary>
        /// <param name="value">Stringa da decomprimere</param>
        /// <returns>Stringa decompressa</returns>
        public static string Decompress(string value)
        {
            return Gzip(value, CompressionMode.Decompress);
        }


        /// <summary>
        /// Ripulisce una stringa dal codice HTML
        /// </summary>
        /// <param name="value">Stringa di partenza</param>
        /// <returns>Stringa senza codice HTML</returns>
        public static string StripHtml(string value)
        {
            // Entities are decoded before tags are removed, so encoded markup such as &lt;b&gt;
            // turns into a tag and is stripped too.
            string ret = HttpUtility.HtmlDecode(value);
            ret = Regex.Replace(ret, @"<[^>]+>|&nbsp;", " ").Trim();
            // Tags become spaces, so runs of whitespace are collapsed and the space left before
            // punctuation is then removed.
            ret = Regex.Replace(ret, @"\s{2,}", " ");
            ret = ret.Replace(" .", ".").Replace(" ,", ",").Replace(" ;", ";").Replace(" :", ":");
            return ret;
        }

        /// <summary>
        /// Accetta una stirnga e la suddivide in chiave valore
        /// </summary>
        /// <param name="line">Stringa da suddividere</param>
        /// <returns>struttura KeyValue</returns>
        public static Ini.KeyValue GetKeyValue(string line)
        {
            return new Ini.KeyValue(line);
        }

        
        /// <summary>
        /// Codifica una stringa come piace ai web server
        /// </summary>
        /// <param name="value">Stringa da codificare</param>
        /// <returns>Stringa codificata</returns>
        public static string UrlEncode(string value)
        {
            string ret = "";
            // Unreserved characters are passed through; every run of the others, space included,
            // goes to EncodeEvaluator.
            string pchars = string.Format("0-9a-zA-Z{0}", Regex.Escape("-_.!~*'()"));
            ret = Regex.Replace(value, string.Format(@"[^{0}]+", pchars), EncodeEvaluator);
            return ret;
        }

        /// <summary>
        /// Decodifica una stringa proveniente da un web server
        /// </summary>
        /// <param name="value">Stringa codificata</param>
        /// <returns>Stringa decodificata</returns>
        public static string UrlDecode(string value)
        {
            string ret = "";
            // '+' is turned into space before decoding, so an encoded %2B still decodes to a
            // literal '+'.
            ret = Regex.Replace(value.Replace('+', ' '), @"(%[0-9a-fA-F]{2})+", DecodeEvaluator);
            return ret;
        }

        private static string EncodeEvaluator(Match match)
        {
            // Space becomes '+', other characters become %XX of each byte of their UTF-8 form, so
            // '@' gives %40 and 'é' gives %C3%A9.
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(match.Value))
                sb.Append(b == ' ' ? "+" : string.Format("%{0:X2}", b));
            return sb.ToString();
        }

        /// <summary>
        /// Utilizzata per decodificare le stringhe di ricerca provenienti da un web server
        /// </summary>
        /// <param name="match">oggetto match</param>
        /// <returns>valore codificato</returns>
        public static string DecodeEvaluator(Match match)
        {
            // Each %XX is one byte, and the bytes of the run are read as UTF-8, so "%41" gives "A"
            // and "%C3%A9" gives "é".
            byte[] bytes = new byte[match.Value.Length / 3];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = System.Convert.ToByte(match.Value.Substring(i * 3 + 1, 2), 16);
            return Encoding.UTF8.GetString(bytes);
        }


        /// <summary>
        /// Decodifica una stringa scritta in base 64
        /// </summary>
        /// <param name="value">Stringa in base 64 da decodificare</param>
        /// <param name="encoding">formato della codifica</param>
        /// <returns></returns>
        public static string FromBase64(string value, Encoding encoding)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(value);
            return encoding.GetString(base64EncodedBytes);
        }


        /// <summary>
        /// Decodifica una stringa scritta in base 64 utilizzando unicode come codifica
        /// </summary>
        /// <param name="value">Stringa in base 64 da decodificare</param>
        /// <returns></returns>
        public static string FromBase64(string value)
        {
            // Encoding.Unicode is UTF-16 little-endian, so this pairs with text encoded the same
            // way, not UTF-8.
            return FromBase64(value, Encoding.Unicode);
        }

        /// <summary>
        /// Scrive tutta la stringa tandard del titolo di un libro mettendo la iniziale in maiuscolotante le altre lettere in minuscolo
        /// </summary>
        /// <param name="value">Titolo da scrivere</param>
        /// <returns>Titolo nello stile corretto</returns>
        public static string ToTitleCase(string value)
        {
            // Lower-casing first lets ToTitleCase change words already in capitals, which it
            // otherwise leaves as they are; casing follows the current culture.
            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(value.ToLower());
        }

        /// <summary>
        /// Scrive tutta la stringa tandard con tutta la prima lettera maiuscola e le altre minuscole
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string FirstLetterToUpper(string value)
        {
            if (!string.IsNullOrEmpty(value))
                return value[0].ToString().ToUpper() + value.Substring(1);
            // Reached for null or "": "" returns "", null throws.
            return value.ToUpper();
        }

        /// <summary>
        /// Inverte una stringa
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string Reverse(string value)
        {
            var charArray = value.ToCharArray();
            System.Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Cerca di stabilire se una stringa è un indirizzo email
        /// </summary>
        /// <param name="value">stringa da esaminare</param>
        /// <returns></returns>
        public static bool CouldBeAnEmail(string value)
        {
            bool ret = false;
            if (value != null)
            {
                value = value.Trim();
                if (value != "")
                {
                    var spl = Split(value, '@');
                    if (spl.Length == 2)
                    {
                        string dominio = spl[1];
                        int l = dominio.Length;
                        // The domain must be at least three characters long and the local part
                        // must not be empty.
                        if (spl[0].Length > 0 && l > 2)
                        {
                            int p = dominio.IndexOf('.');
                            if (p > 0 && p < l - 1) ret = true;
                        }
                    }

                }
            }
            return ret;

        }

        /// <summary>
        /// Esegue delle verifiche semplici su una stringa proveniente da un form per verificare se può essere un indirizzo IP valido diverso da 0.0.0.0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsValidIp(string value)
        {
            IPAddress address;
            // Only the IPv4 any-address is rejected; IPv6 "::" still passes.
            return IPAddress.TryParse(value, out address) && (address.ToString() != "0.0.0.0");
        }

        /// <summary>
        /// Genera una stringa randomica
        /// </summary>
        /// <param name="lenght">Lunghezza massima della stringa restituita</param>
        /// <param name="source">Stringa dalla quale prendere i caratteri</param>
        /// <returns>Stringa randomica</returns>
        public static string GetRandomString(int lenght, string source)
        {
            var ret = new StringBuilder(lenght);
            var src = source.ToCharArray();

            // using keyword will call dispose on the object for you
            // this is to free the unmanaged resource i.e 
            var data = new byte[1];

            using (var crypto = new RNGCryptoServiceProvider())
            {
                // This first one-byte fill is overwritten below and has no effect on the result.
                crypto.GetNonZeroBytes(data);

                // regenerate 
                data = new byte[lenght];
                // Non-zero bytes run from 1 to 255, so b % length is slightly skewed toward the
                // early characters of source unless its length divides 255; an empty source
                // throws.
                crypto.GetNonZeroBytes(data);
            }
            foreach (byte b in data)
            {
                // With the 32-character default, 255 = 7*32+31, so characters 1..31 come up 8
                // times and character 0 only 7.
                ret.Append(src[b % (src.Length)]);
            }
            return ret.ToString();

        }

        /// <summary>
        /// Genera una stringa randomica
        /// </summary>
        /// <param name="lenght">Lunghezza massima della stringa restituita</param>
        /// <param name="type">Tipologia della stringa da restituire</param>
        /// <returns>Stringa randomica</returns>
        public static string GetRandomString(int lenght, RANDOM_TYPE type = RANDOM_TYPE.ALPHANUMERIC)
        {
            // This default set leaves out I, O, 0 and 1.
            string source = "QWERTYUPASDFGHJKLZXCVBNM23456789";
            switch (type)
            {
                case RANDOM_TYPE.LETTERAL:
                    source = "QWERTYUIOPASDFGHJKLZXCVBNM";
                    break;
                case RANDOM_TYPE.NUMERIC:
                    source = "1234567890";
                    break;
                case RANDOM_TYPE.SOSUAK:
                    source = "0123456789abcdefghijklmnopqrstuvwyz";
                    break;
            }
            var ret = GetRandomString(lenght, source);

            if (type == RANDOM_TYPE.SOSUAK)
            {
                // One position is forced to 'x', which is missing from the SOSUAK set, so every
                // such string has exactly one 'x'.
                int rnd = Integer.GetRandom(lenght, 0);
                ret = ret.Remove(rnd, 1).Insert(rnd, "x");
            }

            return ret;

        }

        /// <summary>
        /// Serializza un numero di versione in modo che possa essere confrontata come stringa
        /// </summary>
        /// <param name="version">Numero di versione da serializzare</param>
        /// <param name="slices">Numero di campi da confrontare</param>
        /// <returns>Numero scomposto a blocchi di tre digit. Esempio 1.2.0.4.5 = 001002000004005</returns>
        public static string SerializeVersion(string version, int slices = 0)
        {
            var digits = SplitAsInt(version, '.');
            // Zero slices means one per field; fewer than that drops later fields, more pads with
            // "000".
            if (slices == 0) slices = digits.Length;
            return SerializeVersion(digits, slices);
        }
        private static string SerializeVersion(int[] digits, int slices)
        {
            string ret = "";
            if (slices == 0) slices = digits.Length;
            for (int i = 0; i < slices; i++)
            {
                // Three digits per field, so a field of 1000 or more, or a negative one, breaks
                // ordinal comparison: "1.1000" sorts before "1.200".
                if (i < digits.Length) ret += digits[i].ToString("D3");
                else ret += 0.ToString("D3");
            }
            return ret;
        }

        /// <summary>
        /// Esegue un confronto tra due numeri di versione
        /// </summary>
        /// <param name="version1">Primo numero di versione</param>
        /// <param name="version2">Secondo numero di versione</param>
        /// <returns>Restituisce 0 nel caso che i due numeri siano uguali, >0 nel caso che il primo sia maggiore e <0 nel caso che il secondo sia maggiore</returns>
        public static int CompareVersions(string version1, string version2)
        {
            var digits1 = SplitAsInt(version1, '.');
            var digits2 = SplitAsInt(version2, '.');
            var max = digits1.Length;
            // Both are padded to the longer field count, so "1.2" and "1.2.0" compare equal.
            if (max < digits2.Length) max = digits2.Length;

            string ver1 = SerializeVersion(digits1, max);
            string ver2 = SerializeVersion(digits2, max);
            // Equal-length zero-padded strings, so a string comparison orders them like numbers
            // within the three-digit limit.
            return ver1.CompareTo(ver2);


        }

        private static Crc32 crc32 = new Crc32();

        /// <summary>
        /// Calcola la checksum con CRC32
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetCRC32(string value)
        {
            return crc32.Calculate(System.Text.Encoding.UTF8.GetBytes(value)).ToString("X8");

        }
        /// <summary>
        /// Tipologia di stringa randomica da ricavare
        /// </summary>
        public enum RANDOM_TYPE
        {
            /// <summary>
            /// 1234567890
            /// </summary>
            NUMERIC,
            /// <summary>
            /// ABCEDFGHIJKLMNOPQRSTUVWXYZ
            /// </summary>
            LETTERAL,
            /// <summary>
            /// ABCDEFGHJKLMNPQRSTUVWXYZ23456789
            /// </summary>
            ALPHANUMERIC,
            /// <summary>
            /// 0123456789abcdefghijklmnopqrstuvwyz
            /// </summary>
            SOSUAK

        }
    }
}
