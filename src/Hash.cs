using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace ZalvoTo.Libreria
{
    /// <summary>
    /// Classe di utilità per il calcolo di vari HASH
    /// </summary>
    [CLSCompliant(true)]
    public static class Hash
    {
        // The enum flag has 5 hashing algorithms including MD5
        public enum TYPE
        {
            /// <summary>
            /// These values select the algorithm in Get. A value outside 0 to 4 makes Get return an
            /// empty string.
            /// </summary>
            MD5 = 0,
            SHA1 = 1,
            SHA256 = 2,
            SHA384 = 3,
            SHA512 = 4
        };

        /// <summary>
        /// Ritorna l'hash SHA256 dalla chiave e testo specificati. Passare 256-bit key.
        /// </summary>
        /// <param name="text">string</param>
        /// <param name="key">string</param>
        /// <returns>string</returns>
        public static string GetHMAC256(string text, string key)
        {
            string result = "";
            // The key is used as its UTF-8 bytes. HMAC accepts a key of any length.
            byte[] k = Encoding.UTF8.GetBytes(key);
            using (HMACSHA256 hmac = new HMACSHA256(k))
            {
                //compute hash and return in hexadecimal format
                result = ByteArrayToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
            // Lower case, while Get returns upper case. The 32-byte result gives 64 hex
            // characters.
            return result.ToLower();
        }

        /// <summary>
        /// Verifica l'uguaglianza dei testi se crittografati.
        /// </summary>
        /// <param name="plain">Testo in chiaro.</param>
        /// <param name="hashed">Testo criptato.</param>
        /// <param name="type">ZalvoTo.Libreria.Hash.TYPE</param>
        /// <param name="encoding">Encoding</param>
        /// <returns>bool</returns>
        public static bool Check(string plain, string hashed, TYPE type, Encoding encoding)
        {
            // Case is ignored, so upper- or lower-case hex both match. A null hashed throws.
            return hashed.Equals(Hash.Get(plain, type, encoding), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Effettua la codifica MD5 o HASH del testo immesso.
        /// </summary>
        /// <param name="text">string</param>
        /// <param name="type">ZalvoTo.Libreria.Hash.TYPE</param>
        /// <param name="encoding">Encoding</param>
        /// <returns>Restituisce il testo crittografato in hash.</returns>
        public static string Get(string text, TYPE type, Encoding encoding)
        {
            string result = "";
            if (text == null) throw new Exception("Hash.Get(): text is null.");
            byte[] bytes;
            // Compared by reference with the shared Encoding instances, so a separately
            // constructed encoding, even UTF-8, reaches the throw below.
            if (encoding == Encoding.ASCII)
            {
                var enc = new ASCIIEncoding();
                // Use input string to calculate MD5 hash
                bytes = enc.GetBytes(text);
            }
            else if (encoding == Encoding.Unicode)
            {
                var enc = new UnicodeEncoding();
                // Use input string to calculate MD5 hash
                bytes = enc.GetBytes(text);
            }
            else if (encoding == Encoding.UTF8)
            {
                var enc = new UTF8Encoding();
                // Use input string to calculate MD5 hash
                bytes = enc.GetBytes(text);
            }
            else throw new Exception("Hash.Get(): encoding type not implemented...yet.");

            byte[] bytehash = null;

            switch (type)
            {
                case TYPE.MD5:        //md5
                    bytehash = GetMD5(bytes);
                    break;
                case TYPE.SHA1:       //SHA1
                    bytehash = GetSHA1(bytes);
                    break;
                case TYPE.SHA256:     //SHA256
                    bytehash = GetSHA256(bytes);
                    break;
                case TYPE.SHA384:     //SHA384
                    bytehash = GetSHA384(bytes);
                    break;
                case TYPE.SHA512:     //SHA512
                    bytehash = GetSHA512(bytes);
                    break;
                default:     //invalid selection
                    bytehash = null;
                    break;
            }

            // Hex lengths are MD5 32, SHA1 40, SHA256 64, SHA384 96 and SHA512 128 characters.
            if (bytehash != null)
            {
                //compute hash and return in hexadecimal format
                result = ByteArrayToString(bytehash);
            }

            return result;
        }

        /// <summary>
        /// Calcola un MD5.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static byte[] GetMD5(byte[] text)
        {
            MD5 cryptHandler = new MD5CryptoServiceProvider();
            return cryptHandler.ComputeHash(text);
        }

        private static byte[] GetSHA1(byte[] text)
        {
            SHA1Managed cryptHandler = new SHA1Managed();
            return cryptHandler.ComputeHash(text);
        }

        private static byte[] GetSHA256(byte[] text)
        {
            SHA256Managed cryptHandler = new SHA256Managed();
            return cryptHandler.ComputeHash(text);
        }

        private static byte[] GetSHA384(byte[] text)
        {
            SHA384Managed cryptHandler = new SHA384Managed();
            return cryptHandler.ComputeHash(text);
        }

        private static byte[] GetSHA512(byte[] text)
        {
            SHA512Managed cryptHandler = new SHA512Managed();
            return cryptHandler.ComputeHash(text);
        }

        /// <summary>
        /// Converte un vettore di bytes in stringa (base-16).
        /// </summary>
        /// <param name="values">Il vettore di bytes.</param>
        /// <returns>String</returns>
        private static string ByteArrayToString(byte[] values)
        {
            var sb = new StringBuilder("");
            for (int i = 0; i < values.Length; i++)
            {
                // Two upper-case digits per byte, e.g. {0x0A, 0xFF} gives "0AFF".
                sb.Append(values[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
