/*
 * Uses the SQL datetime range, starting at ZERO, as the "no date" fallback. It formats and parses
 * with the invariant culture. The compact yyyyMMddHHmmss[fff] form is written by
 * ToStdDatetimeString and read back by FromStdString, and every parse failure yields ZERO.
 */
using System;
using System.Globalization;

namespace ZalvoTo.Libreria
{
    [CLSCompliant(true)]
    public static class DateTime
    {
        /// <summary>
        /// 1753-01-01, the earliest SQL datetime, returned on every parse failure here.
        /// </summary>
        public readonly static System.DateTime ZERO = (System.DateTime)System.Data.SqlTypes.SqlDateTime.MinValue;

        /// <summary>
        /// The latest SQL datetime, 9999-12-31 23:59:59.997.
        /// </summary>
        public readonly static System.DateTime INFINITE = (System.DateTime)System.Data.SqlTypes.SqlDateTime.MaxValue;


        /// <summary>
        /// Anything at or before ZERO counts, including default(DateTime), which is 0001-01-01.
        /// </summary>
        public static bool IsZero(System.DateTime value)
        {
            bool result = false;
            if (value.CompareTo(ZERO) <= 0)
                result = true;
            return result;
        }

        public static string ToString(string format, System.DateTime value)
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        public static string ToString(string format)
        {
            return ToString(format, System.DateTime.Now);
        }

        /// <summary>
        /// Without milliseconds the value is rounded, not cut, so 12:00:00.600 formats as
        /// ...120001.
        /// </summary>
        public static string ToStdDatetimeString(System.DateTime value, bool includeMilliseconds = false)
        {
            System.DateTime valueToUse = value;
            string format = "yyyyMMddHHmmss";
            if(includeMilliseconds)
            {
                format += "fff";
            }
            else
            {
                valueToUse = RoundToSecond(value);
            }
            return ToString(format, valueToUse);
        }

        public static string ToStdDatetimeString(bool includeMilliseconds=false)
        {
            return ToStdDatetimeString(System.DateTime.Now, includeMilliseconds);
        }

        public static string ToStdDateString(System.DateTime value)
        {
            return ToString("yyyyMMdd", value);
        }

        public static string ToStdDateString()
        {
            return ToStdDateString(System.DateTime.Now);
        }

        /// <summary>
        /// The invariant culture gives English day and month names, and the offset's colon is
        /// dropped, as in "+02:00" becoming "+0200".
        /// </summary>
        public static string ToRFC822(System.DateTime value)
        { // "Fri, 03 May 2013 13:35:55 -0400"
            return ToString("ddd, dd MMM yyyy HH:mm:ss", value) + " " + value.ToString("zzz").Replace(":", "");
        }

        /// <summary>
        /// Below 500 ms rounds down, 500 and above rounds up: 10:00:00.750 plus 250 ms gives
        /// 10:00:01. Sub-millisecond ticks are not touched.
        /// </summary>
        public static System.DateTime RoundToSecond(System.DateTime value)
        {
            System.DateTime result;
            int milliseconds = value.Millisecond;

            if (milliseconds < 500)
                result = value.AddMilliseconds(-milliseconds);
            else
                result = value.AddMilliseconds(1000 - milliseconds);

            return result;
        }

        /// <summary>
        /// Expects yyyyMMdd, optionally followed by HHmmss and fraction digits. Bad digits read as
        /// 0, so a month of "00" makes the constructor throw and gives ZERO. A length from 9 to 13
        /// fails in Substring and also gives ZERO.
        /// </summary>
        public static System.DateTime FromStdString(string value, bool roundToSecond = false)
        {
            System.DateTime result = ZERO;
            try
            {
                value = value.Trim();
                int y = Convert.ToInt(value.Substring(0, 4));
                int m = Convert.ToInt(value.Substring(4, 2));
                int d = Convert.ToInt(value.Substring(6, 2));

                int h = 0;
                int min = 0;
                int sec = 0;
                if (value.Length > 8)
                {
                    h = Convert.ToInt(value.Substring(8, 2));
                    min = Convert.ToInt(value.Substring(10, 2));
                    sec = Convert.ToInt(value.Substring(12, 2));
                }

                // milliseconds
                int milliseconds = 0;
                if (value.Length > 14)
                {
                    string s = value.Substring(14, value.Length - 14);
                    // Fraction digits beyond seven are dropped before scaling.
                    if (s.Length > 7) s = s.Substring(0, 7);
                    int lS = s.Length;
                    int i = Convert.ToInt(s);
                    // Up to seven fraction digits are scaled to milliseconds: "5" gives 500, "123"
                    // gives 123, and "1234567" gives 123. "9996" rounds to 1000, the next second.
                    double cf = Math.Pow(10, 3 - lS);
                    milliseconds = Convert.ToInt(Math.Round(cf * i, 0));
                }
                result = new System.DateTime(y, m, d, h, min, sec).AddMilliseconds(milliseconds);
            }
            catch
            {
                result = DateTime.ZERO;
            }

            if (roundToSecond)
                result = RoundToSecond(result);
            return result;
        }

        /// <summary>
        /// The format must match exactly; culture defaults to invariant.
        /// </summary>
        public static System.DateTime FromString(string value, string format, CultureInfo culture=null)
        {
            System.DateTime result = ZERO;
            try
            {
                if (culture == null)
                    culture = CultureInfo.InvariantCulture;
                result = System.DateTime.ParseExact(value, format, culture);
            }
            catch
            {
                result = ZERO;
            }
            return result;
        }

        /// <summary>
        /// An unparsable input still gives text, namely ZERO in the destination format; for example
        /// "yyyy" gives "1753".
        /// </summary>
        public static string StringToString(string value, string formatSource, string formatDestination, CultureInfo culture = null)
        {
            System.DateTime result;
            try
            {
                result = DateTime.FromString(value, formatSource, culture);
            }
            catch
            {
                result = ZERO;
            }
            return DateTime.ToString(formatDestination, result);
        }

        /// <summary>
        /// TimeSpan text of the local offset now: "01:00:00" with no plus sign, or "-05:00:00".
        /// </summary>
        public static string TimeZone
        {
            get
            {
                return System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).ToString();
            }
        }


    }
}
