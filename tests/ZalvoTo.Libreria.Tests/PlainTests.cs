/*
 * Tests the library's general helpers (arrays, conversions, cultures, CRC-32, a
 * Database.Connection subclass, dates, hashes, integers and JSON) against fixed inputs and
 * expected outputs. Tests that change the thread's culture save it first and restore it in a
 * finally block, since other tests may run on the same thread afterwards.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    public class PlainTests
    {
        /// <summary>
        /// The values start at 1, so GetEnumValues is expected to return the values 1 and 2 rather
        /// than positions.
        /// </summary>
        private enum Day { Mon = 1, Tue = 2 }

        [Fact]
        public void ArrayHelpers()
        {
            int[] a = { 1, 2 };
            Array.Append(ref a, new[] { 3, 4 });
            Array.Append(ref a, 5);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, a);
            // Removing index 1 from 1,2,3,4,5 leaves 1,3,4,5.
            Assert.Equal(new[] { 1, 3, 4, 5 }, Array.RemoveAt(ref a, 1));
            Assert.Equal(new[] { 1, 2, 3, 4 }, Array.RemoveLast(ref a));
            Assert.Equal(new[] { 1, 2 }, Array.GetEnumValues<Day>());
            Assert.True(Array.InArray(a, 3));
            // The long 3 is not matched against the int elements, because a boxed long never
            // equals a boxed int.
            Assert.False(Array.InArray(a, 3L));
            var list = new List<string> { "x", "y" };
            Array.SwapList(list, 0, 1);
            Assert.Equal(new[] { "y", "x" }, list);
            var g = new Array.Generic<string>(2);
            g[1] = "z";
            Assert.Equal("z", g[1]);
        }

        [Fact]
        public void SplitIntervalsCutsTheLastIntervalToTheRemainder()
        {
            // 25 in steps of 10 gives 0–10, 10–20 and 20–25, so the last interval counts 5; 20 in
            // steps of 10 gives exactly two intervals, with no empty third.
            Array.Interval[] parts = Array.SplitIntervals(25, 10);
            Assert.Equal(new[] { 0, 10, 20 }, parts.Select(p => p.Min));
            Assert.Equal(new[] { 10, 20, 25 }, parts.Select(p => p.Max));
            Assert.Equal(5, parts[2].Count);
            Assert.Equal(2, Array.SplitIntervals(20, 10).Length);
            Assert.Equal(10, Array.SplitIntervals(20, 10)[1].Count);
        }

        [Fact]
        public void ConvertFallsBackInsteadOfThrowing()
        {
            // The bytes are read as UTF-16 little-endian, two per character: 65,0 is "A", and a
            // single byte yields nothing.
            Assert.Equal("", Convert.ToString(new byte[] { 65 }));
            Assert.Equal("A", Convert.ToString(new byte[] { 65, 0 }));
            Assert.Equal("2", Convert.ToString(Day.Tue));
            // Any nonzero number and "true" in any case count as true; "0", "FALSE" and "no" count
            // as false.
            Assert.True(Convert.ToBool("5"));
            Assert.True(Convert.ToBool("true"));
            Assert.False(Convert.ToBool("FALSE"));
            Assert.False(Convert.ToBool("0"));
            Assert.False(Convert.ToBool("no"));
            Assert.True(Convert.ToBool(true));
            Assert.Equal(0, Convert.ToInt("abc"));
            Assert.Equal(DateTime.ZERO, Convert.ToDatetime(System.DBNull.Value));
            // Names match regardless of case; "99" is not a defined value, so the fallback Mon is
            // returned, and with no fallback the result is default(Day), which is 0 and names no
            // member.
            Assert.Equal(Day.Tue, Convert.ToEnum("tue", Day.Mon));
            Assert.Equal(Day.Mon, Convert.ToEnum("99", Day.Mon));
            Assert.Equal(default(Day), Convert.ToEnum<Day>("nope"));
            // -1 as a 32-bit two's complement value is FFFFFFFF; HexToInt accepts bare digits
            // only, so "0xFF" falls back to 0.
            Assert.Equal("FFFFFFFF", Convert.IntToHex(-1));
            Assert.Equal(255, Convert.HexToInt("FF"));
            Assert.Equal(0, Convert.HexToInt("0xFF"));
            // 2560 bytes is 2.5 KB, which rounds to 2 at zero decimals, as rounding half to even
            // gives.
            Assert.Equal(2m, Convert.ToKB(2560, 0));
            // "A" is encoded as the two bytes 65,0 before Base64, the same UTF-16 form as in
            // ToString above.
            Assert.Equal("QQA=", Convert.ToBase64("A"));
        }

        [Fact]
        public void ConvertReadsEitherDecimalSeparator()
        {
            // Both cultures are saved, since the loop below changes both, and restored in finally.
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture, c = Thread.CurrentThread.CurrentCulture;
            try
            {
                foreach (string name in new[] { "en-US", "it-IT" })
                {
                    Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
                    Assert.Equal(1.5m, Convert.ToDecimal("1.5"));
                    // The comma form parses to the same value under either culture.
                    Assert.Equal(1.5m, Convert.ToDecimal("1,5"));
                    Assert.Equal(2.25, Convert.ToDouble("2,25"));
                    Assert.Equal(0m, Convert.ToDecimal("x"));
                }
                // CurrentCulture is still it-IT after the loop, so the separator reported is a
                // comma.
                Assert.Equal(",", Culture.DecimalSeparator);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                Assert.Equal(1.5m, Convert.ToDecimal("1.5"));
                Assert.Equal(1.5, Convert.ToDouble("1.5"));
                // 2.6 rounds to 3 with the UI culture set back to en-US while CurrentCulture stays
                // it-IT.
                Assert.Equal(3, Integer.Round("2.6"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = ui;
                Thread.CurrentThread.CurrentCulture = c;
            }
        }

        [Fact]
        public void Crc32OfTheCheckString()
        {
            // 0xCBF43926 is the standard CRC-32 check value for the ASCII string 123456789.
            Assert.Equal(0xCBF43926u, new Crc32().Calculate(Encoding.ASCII.GetBytes("123456789")));
            Assert.Equal("CBF43926", String.GetCRC32("123456789"));
            // The hex form is always eight uppercase digits, keeping leading zeros.
            Assert.Equal("0F07F113", String.GetCRC32("k2"));
            // Assert.Throws requires exactly System.Exception, not a subclass; the same holds for
            // the other Throws checks in this class.
            Assert.Throws<System.Exception>(() => new Crc32().Calculate(new[] { 300 }));
        }

        [Fact]
        public void CultureNames()
        {
            Assert.StartsWith("Español", Culture.GetNativeName("es"));
            // Names come back with the first letter capitalised, and day 0 is Sunday, day 1
            // Monday.
            Assert.Equal("Gennaio", Culture.GetMonthName(1, "it"));
            Assert.Equal("Sunday", Culture.GetDayName(0, "en"));
            Assert.Equal("Lunes", Culture.GetDayName(1, "es-MX"));
        }

        /// <summary>
        /// A minimal connection: the file extension is "db", creating the database writes the SQL
        /// to the file and records it, and Close always throws so TryToClose can be checked.
        /// </summary>
        private class FileDb : Database.Connection
        {
            public string Sql;
            protected override string GetFileExtension() { return "db"; }
            protected override bool CreateNative(string sql) { Sql = sql; return IO.ToFile(sql, Filepath); }
            public override bool Close() { throw new System.InvalidOperationException("chiusa"); }
        }

        [Fact]
        public void DatabaseConnectionBaseForASubclass()
        {
            var db = new FileDb();
            db.Filepath = "zalvoto-tests" + IO.SEPARATOR + "dati";
            // A relative path is placed under Application.DataFolder and given the extension from
            // GetFileExtension.
            Assert.Equal(Application.DataFolder + IO.SEPARATOR + "zalvoto-tests" + IO.SEPARATOR + "dati.db", db.Filepath);
            // The file is deleted first so that Create has to run CreateNative.
            IO.DeleteFile(db.Filepath);
            Assert.True(db.Create("CREATE TABLE t (a)"));
            Assert.Equal("CREATE TABLE t (a)", db.Sql);
            db.Sql = null;
            // With the file already present, Create reports success without calling CreateNative,
            // so Sql stays null.
            Assert.True(db.Create("ignored"));
            Assert.Null(db.Sql);
            // TryToClose returns the exception's message instead of throwing it.
            Assert.Equal("chiusa", db.TryToClose());
            Assert.Throws<System.Exception>(() => new Database.Connection().Open());
        }

        [Fact]
        public void DateTimeStandardStringsAndRounding()
        {
            var d = new System.DateTime(2013, 5, 3, 13, 35, 55, 700);
            // 55.700 seconds rounds to 56 without milliseconds, and is kept as 55700 with them.
            Assert.Equal("20130503133556", DateTime.ToStdDatetimeString(d));
            Assert.Equal("20130503133555700", DateTime.ToStdDatetimeString(d, true));
            Assert.Equal("20130503", DateTime.ToStdDateString(d));
            // 55.499 seconds rounds down to 55; 23:59:59.500 on the last day of the year rounds up
            // into the next year.
            Assert.Equal(new System.DateTime(2013, 5, 3, 13, 35, 55), DateTime.RoundToSecond(d.AddMilliseconds(-201)));
            Assert.Equal(new System.DateTime(2014, 1, 1), DateTime.RoundToSecond(new System.DateTime(2013, 12, 31, 23, 59, 59, 500)));
            CultureInfo c = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
                // English day and month names are expected even under it-IT; the first 26
                // characters end with the space after the time.
                Assert.StartsWith("Fri, 03 May 2013 13:35:55 ", DateTime.ToRFC822(d));
                // The zone offset after the time carries no colon, as in +0200.
                Assert.DoesNotContain(":", DateTime.ToRFC822(d).Substring(26));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = c;
            }
            Assert.True(DateTime.IsZero(default(System.DateTime)));
            Assert.False(DateTime.IsZero(DateTime.INFINITE));
            Assert.Equal(new System.DateTime(2020, 2, 1), DateTime.FromString("01/02/2020", "dd/MM/yyyy"));
            Assert.Equal(DateTime.ZERO, DateTime.FromString("x", "dd/MM/yyyy"));
            // A failed parse falls back to DateTime.ZERO, which formats as 1753-01-01.
            Assert.Equal("1753-01-01", DateTime.StringToString("x", "dd", "yyyy-MM-dd"));
            Assert.Equal("2020-02-01", DateTime.StringToString("01/02/2020", "dd/MM/yyyy", "yyyy-MM-dd"));
            Assert.NotEqual("", DateTime.TimeZone);
        }

        [Fact]
        public void FromStdStringScalesTheFractionDigits()
        {
            Assert.Equal(new System.DateTime(2020, 1, 2), DateTime.FromStdString("20200102"));
            // Fraction digits are scaled by their count: one digit 5 is 500 ms, three digits 123
            // are 123 ms, and digits past the third are dropped, so 12345678 also gives 123 ms.
            Assert.Equal(new System.DateTime(2020, 1, 2, 3, 4, 5, 500), DateTime.FromStdString("20200102030405" + "5"));
            Assert.Equal(123, DateTime.FromStdString("20200102030405123").Millisecond);
            Assert.Equal(123, DateTime.FromStdString("2020010203040512345678").Millisecond);
            // A fraction just below a full second rounds up to the next second.
            Assert.Equal(new System.DateTime(2020, 1, 2, 3, 4, 6), DateTime.FromStdString("20200102030405" + "9996"));
            // With the second argument true, 05.5 seconds is rounded to 06.
            Assert.Equal(new System.DateTime(2020, 1, 2, 3, 4, 6), DateTime.FromStdString("20200102030405" + "5", true));
            // Strings of 10 or 4 digits are not accepted and give DateTime.ZERO.
            Assert.Equal(DateTime.ZERO, DateTime.FromStdString("2020010203"));
            Assert.Equal(DateTime.ZERO, DateTime.FromStdString("2020"));
        }

        [Fact]
        public void HashesAndTheirCheck()
        {
            // Digests are uppercase hex, two characters per byte: 64 for SHA-256's 32 bytes, 96
            // for SHA-384 and 128 for SHA-512; an undefined type gives an empty string.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Hash.Get("abc", Hash.TYPE.MD5, Encoding.ASCII));
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Hash.Get("abc", Hash.TYPE.SHA1, Encoding.UTF8));
            Assert.Equal(64, Hash.Get("abc", Hash.TYPE.SHA256, Encoding.Unicode).Length);
            Assert.Equal(96, Hash.Get("abc", Hash.TYPE.SHA384, Encoding.UTF8).Length);
            Assert.Equal(128, Hash.Get("abc", Hash.TYPE.SHA512, Encoding.UTF8).Length);
            Assert.Equal("", Hash.Get("abc", (Hash.TYPE)9, Encoding.UTF8));
            Assert.Throws<System.Exception>(() => Hash.Get("abc", Hash.TYPE.MD5, new UTF8Encoding(false)));
            // The lowercase expected digest still matches, so Check compares without regard to
            // case.
            Assert.True(Hash.Check("abc", "900150983cd24fb0d6963f7d28e17f72", Hash.TYPE.MD5, Encoding.ASCII));
            Assert.False(Hash.Check("abd", "900150983cd24fb0d6963f7d28e17f72", Hash.TYPE.MD5, Encoding.ASCII));
            Assert.Equal("f7bc83f430538424b13298e6aa6fb143ef4d59a14946175997479dbc2d1a3cd8", Hash.GetHMAC256("The quick brown fox jumps over the lazy dog", "key"));
        }

        [Fact]
        public void IntegerHelpers()
        {
            Assert.Equal(2, Integer.Floor("2.7"));
            Assert.Equal(3, Integer.Ceiling(2.1));
            // 2.5 rounds to 2 and 3.5 to 4, rounding half to even.
            Assert.Equal(2, Integer.Round(2.5m));
            Assert.Equal(4, Integer.Round("3.5"));
            Assert.Equal(9, Integer.Max(3, 9, 1));
            Assert.Equal(1, Integer.Min(3, 9, 1));
            for (int i = 0; i < 50; i++)
            {
                // The result is expected to lie in 5 to 9: the first argument is an exclusive
                // upper bound and the second an inclusive lower one.
                int r = Integer.GetRandom(10, 5);
                Assert.InRange(r, 5, 9);
                Assert.InRange(Integer.GetRandomDigit(2), 0, 99);
            }
            // Calls from many threads at once leave the shared generator working.
            for (int round = 0; round < 20; round++)
            {
                // After each million concurrent draws, at least one of 100 fresh draws from 0 to
                // 999 has to be nonzero.
                System.Threading.Tasks.Parallel.For(0, 1000000, i => Integer.GetRandom(1000));
                Assert.Contains(Enumerable.Range(0, 100).Select(i => Integer.GetRandom(1000)), r => r != 0);
            }
        }

        public class Point { public int X; public string Name; }

        [Fact]
        public void JsonEncodeAndDecode()
        {
            Assert.Equal("{\"X\":3,\"Name\":\"è\"}", Json.Encode(new Point { X = 3, Name = "è" }));
            Point p = Json.Decode<Point>("{\"X\":4,\"Name\":\"b\"}");
            Assert.Equal(4, p.X);
            Assert.Equal("b", p.Name);
        }
    }
}
