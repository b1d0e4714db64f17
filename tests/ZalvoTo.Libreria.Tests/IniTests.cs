/*
 * Tests Ini: static Set and Get on the default settings file, instance Read and Write on a given
 * file, the limit of the read buffer, and KeyValue splitting. The assembly attribute turns off
 * parallel runs, because these tests and the others share the default settings file and the
 * program's data folder.
 */
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalvoTo.Libreria.Tests
{
    public class IniTests
    {
        /// <summary>
        /// Values 1 and 7 let a stored enum be told apart from its default.
        /// </summary>
        private enum Colour { Red = 1, Blue = 7 }

        [Fact]
        public void StaticSetAndGetRoundTripInTheDefaultFile()
        {
            var when = new System.DateTime(2024, 5, 6, 7, 8, 9, 123);
            Assert.True(Ini.Set("text", "Perché ✓", "TEST"));
            Assert.True(Ini.Set("flag", true, "TEST"));
            Assert.True(Ini.Set("number", 42, "TEST"));
            Assert.True(Ini.Set("when", when, "TEST"));
            Assert.True(Ini.Set("colour", Colour.Blue, "TEST"));
            Assert.Equal("Perché ✓", Ini.Get("text", "", "TEST"));
            Assert.True(Ini.Get("flag", false, "TEST"));
            Assert.Equal(42, Ini.Get("number", 0, "TEST"));
            Assert.Equal(when, Ini.Get("when", DateTime.ZERO, "TEST"));
            Assert.Equal(Colour.Blue, Ini.Get("colour", Colour.Red, "TEST"));
            Assert.Equal("none", Ini.Get("missing", "none", "TEST"));
            Assert.True(File.Exists(Ini.Folder + IO.SEPARATOR + Ini.File));
        }

        [Fact]
        public void InstanceWriteAndReadAGivenFileReadableByTheOtherSide()
        {
            string file = Path.Combine(Path.GetTempPath(), "zalvoto-ini-" + System.Guid.NewGuid() + ".ini");
            // Written without a BOM, with a comment, a padded quoted value, a blank line and a
            // second section, to check that Ini reads hand-written files.
            File.WriteAllText(file, "; scritto a mano\r\n[Main]\r\n  Name = \"  quoted  \"  \r\n\r\n[other]\r\nname=x\r\n", new UTF8Encoding(false));
            var ini = new Ini(file);
            // Sections and keys match whatever their case; quotes are taken off.
            Assert.Equal("  quoted  ", ini.Read("NAME", "", "main"));
            Assert.True(ini.Write("name", "sostituito", "MAIN"));
            Assert.True(ini.Write("new", 7, "Main"));
            Assert.True(ini.Write("on", true, "added"));
            Assert.Equal(7, ini.Read("new", 0, "Main"));
            Assert.True(ini.Read("on", false, "added"));
            Assert.Equal(Colour.Red, ini.Read("absent", Colour.Red, "added"));
            string[] lines = File.ReadAllLines(file);
            // Comments and blank lines survive. The replaced key is written as "name=", a new key
            // goes at the end of its section before the blank line, a new section is appended at
            // the end of the file, and true is stored as "1".
            Assert.Equal(new[] { "; scritto a mano", "[Main]", "name=sostituito", "new=7", "", "[other]", "name=x", "[added]", "on=1" }, lines);
            File.Delete(file);
        }

        [Fact]
        public void SetReportsFalseWhenTheValueDoesNotFitTheReadBuffer()
        {
            string file = Path.Combine(Path.GetTempPath(), "zalvoto-long-" + System.Guid.NewGuid() + ".ini");
            // Set reads the value back and reports false when 300 characters do not fit. Only 254
            // are kept, as the next assert shows.
            Assert.False(Ini.Set("long", new string('x', 300), "TEST", file));
            Assert.Equal(254, Ini.Get("long", "", "TEST", file).Length);
            File.Delete(file);
        }

        [Fact]
        public void KeyValueSplitsAtTheFirstEqualSign()
        {
            // The key is trimmed, while the value keeps its leading space and the second "=".
            Ini.KeyValue kv = String.GetKeyValue(" a = b=c");
            Assert.Equal("a", kv.Key);
            Assert.Equal(" b=c", kv.Value);
            // Text with no "=" becomes the whole key, with "" as the value.
            kv = new Ini.KeyValue("solo");
            Assert.Equal("solo", kv.Key);
            Assert.Equal("", kv.Value);
            Assert.Equal(12, new Ini.KeyValue("n=12").ValueAsInt);
        }
    }
}
