/*
 * Provides forgiving conversions that never throw. A failure gives the type's fallback: "" for
 * strings, false, 0, DateTime.ZERO or the enum default. Numeric strings first have both '.' and
 * ',' turned into the current culture's decimal separator. ToBase64 encodes the text produced by
 * ToString.
 */
using System;
using System.Text;
using System.Globalization;

namespace ZalvoTo.Libreria
{
    [CLSCompliant(true)]
    public static class Convert
    {
        /// <summary>
        /// A byte[] is copied raw into UTF-16 chars, two bytes per char, so 4 bytes give 2 chars.
        /// An odd length makes the copy overrun the char array and the result is "". Enums give
        /// their number, as in "2", and null gives "".
        /// </summary>
        public static string ToString(object value)
        {
            string result = "";
            try
            {
                if(value is byte[])
                {
                    byte[] bytes = (byte[])value;
                    char[] chars = new char[bytes.Length / sizeof(char)];
                    System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
                    result = new string(chars);
                }
                else if (value is Enum)
                {
                    result = ((Enum)value).ToString("D");
                }
                else
                    result = System.Convert.ToString(value);
            }
            catch
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Non-strings go to System.Convert.ToBoolean, where null gives false and nonzero numbers
        /// give true.
        /// </summary>
        public static bool ToBool(object value)
        {
            bool result = false;
            try
            {
                // "true" and "false" in any case read as booleans; other strings go through ToInt,
                // so "1" and "5" give true and "0" gives false.
                if (value is string)
                {
                    if (!bool.TryParse((string)value, out result))
                        result = System.Convert.ToBoolean(ToInt(value));
                }
                else
                    result = System.Convert.ToBoolean(value);
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Doubles round half to even, so 2.5 gives 2. Strings parse in the current culture, so
        /// "1.5" fails and gives 0.
        /// </summary>
        public static int ToInt(object value)
        {
            int result = 0;
            try
            {
                result = System.Convert.ToInt32(value);
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Both separators become the decimal one. Under a "," culture, "3.5" turns into "3,5" and
        /// gives 3.5, but "1,234.5" becomes "1,234,5", which fails and gives 0.
        /// </summary>
        public static decimal ToDecimal(object value)
        {
            decimal result = 0;
            try
            {
                if (value is string)
                {
                    string s = ToString(value);
                    if (Culture.DecimalSeparator == ",")
                    {
                        s = s.Replace(".", Culture.DecimalSeparator);
                    }
                    else if (Culture.DecimalSeparator == ".")
                    {
                        s = s.Replace(",", Culture.DecimalSeparator);
                    }
                    result = System.Convert.ToDecimal(s);
                }
                else
                    result = System.Convert.ToDecimal(value);
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Same separator handling as ToDecimal, returning a double.
        /// </summary>
        public static double ToDouble(object value)
        {
            double result = 0;
            try
            {
                if (value is string)
                {
                    string s = ToString(value);
                    if (Culture.DecimalSeparator == ",")
                    {
                        s = s.Replace(".", Culture.DecimalSeparator);
                    }
                    else if (Culture.DecimalSeparator == ".")
                    {
                        s = s.Replace(",", Culture.DecimalSeparator);
                    }
                    result = System.Convert.ToDouble(s);
                }
                else
                    result = System.Convert.ToDouble(value);
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// null and DBNull give ZERO without trying a conversion.
        /// </summary>
        public static System.DateTime ToDatetime(object value)
        {
            System.DateTime result = DateTime.ZERO;
            try
            {
                if (value != null && !(value is System.DBNull))
                    result = System.Convert.ToDateTime(value);
            }
            catch
            {
                result = DateTime.ZERO;
            }
            return result;
        }

        /// <summary>
        /// Parsing ignores case and accepts numeric strings, but IsDefined then rejects any result
        /// that is not a single named member. So "99" or a combination of flags gives defVal. A
        /// null value or a non-enum T also gives defVal.
        /// </summary>
        public static T ToEnum<T>(object value, T defVal)
        {
            T result = defVal;
            try
            {
                result = (T)Enum.Parse(typeof(T), value.ToString(), true);

                if (!Enum.IsDefined(typeof(T), result))
                    result = defVal;
            }
            catch
            {
                result = defVal;
            }
            return result;
        }

        /// <summary>
        /// default(T) is the zero value of the enum, even if no member has that value.
        /// </summary>
        public static T ToEnum<T>(object value)
        {
            return ToEnum<T>(value, default(T));
        }

        /// <summary>
        /// Uppercase, no prefix; -1 gives "FFFFFFFF".
        /// </summary>
        public static string IntToHex(int value)
        {
            string result = "";
            try
            {
                result = value.ToString("X");
            }
            catch
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// A "0x" prefix or more than eight digits fails and gives 0; "FFFFFFFF" gives -1.
        /// </summary>
        public static int HexToInt(string value)
        {
            int result = 0;
            try
            {
                result = int.Parse(value, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Math.Round on decimal rounds halves to even: 2560 bytes is 2.5, which becomes 2 with
        /// digits 0.
        /// </summary>
        public static decimal ToKB(long bytes, int digits = -1)
        {
            decimal result = Convert.ToDecimal(bytes) / 1024;
            if (digits >= 0)
                result = Math.Round(result, digits);
            return result;
        }

        /// <summary>
        /// Because ToString copies a byte[] raw into chars, and the default encoding is UTF-16,
        /// byte arrays of even length come back as their own bytes in Base64.
        /// </summary>
        public static string ToBase64(object value, Encoding encoding)
        {
            byte[] bytes = encoding.GetBytes(ToString(value));
            return System.Convert.ToBase64String(bytes);
        }

        public static string ToBase64(object value)
        {
            return ToBase64(value, Encoding.Unicode);
        }

    }
}
