/*
 * Tests Language: loading a language file, lookups with placeholders, listing the language files
 * in a ComboBox, and message boxes with translated texts. Each test first calls
 * WriteLanguageFiles, because all of them share the langs folder and the LANGUAGE settings in Ini.
 * UI work runs through Ui.Run, and Ui.OnNextForm clicks a button on the next form shown, so the
 * message boxes close without a user.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    public class LanguageTests
    {
        /// <summary>
        /// The program's language files, in the langs folder of its data folder.
        /// </summary>
        public static void WriteLanguageFiles()
        {
            string folder = Application.DataFolder + IO.SEPARATOR + "langs";
            Directory.CreateDirectory(folder);
            // A first line of the form ";# name #;" gives the language's display name, as the list
            // test shows.
            File.WriteAllText(folder + IO.SEPARATOR + "en.ini", ";# English #;\r\nhello=Hello\r\ngot=Got {1} of {2}\r\nyes=yes\r\ncaption=Caption\r\nmsg=Answer: {1}, {2}\r\n");
            // it.ini holds a quoted value with a trailing space, an unclosed quote, a value
            // containing "=", a line with no "=", a commented key, a blank line and a capitalised
            // key.
            File.WriteAllText(folder + IO.SEPARATOR + "it.ini", ";# Italiano #;\r\n; commento=no\r\nhello = \"Ciao \"\r\n"
                + "half=\"mezza\r\nlink = a=b\r\nsenza uguale\r\n\r\ngot=Preso {1} di {2}\r\nyes=sì\r\ncaption=Titolo\r\nmsg=Risposta: {1}, {2}\r\nTesto=Maiuscolo\r\n", Encoding.UTF8);
            // The name line of xx.ini is never closed, so the list shows the code in upper case
            // between dashes.
            File.WriteAllText(folder + IO.SEPARATOR + "xx.ini", "; nessuna descrizione\r\n;# aperta\r\nhello=Xx\r\n");
            // note.txt lacks the language extension and must not be listed.
            File.WriteAllText(folder + IO.SEPARATOR + "note.txt", "not a language");
        }

        [Fact]
        public void LoadReadsTheLanguageFile()
        {
            WriteLanguageFiles();
            Assert.True(Language.Load("it"));
            Assert.True(Language.Load("it"));
            Assert.Equal("Ciao ", Language.Get("hello"));
            Assert.Equal("mezza", Language.Get("half"));
            Assert.Equal("a=b", Language.Get("link"));
            // Keys not in the table come back as they are, so the commented line and the line
            // without "=" were not loaded. "testo" is not found for "Testo", so lookups match
            // case.
            Assert.Equal("; commento", Language.Get("; commento"));
            Assert.Equal("senza uguale", Language.Get("senza uguale"));
            Assert.Equal("testo", Language.Get("testo"));
            // An empty key gives the marker "!?EMPTY?!" instead of "".
            Assert.Equal("!?EMPTY?!", Language.Get(""));
            Assert.False(Language.Load("zz"));
            // After a failed load the Italian entries are gone and keys come back unchanged.
            Assert.Equal("hello", Language.Get("hello"));
            Language.Add("solo", "aggiunto");
            Assert.Equal("aggiunto", Language.Get("solo"));
        }

        [Fact]
        public void PlaceholdersInGetAndJoin()
        {
            WriteLanguageFiles();
            Assert.True(Language.Load("it"));
            Assert.Equal("Preso 5 di x", Language.Get("got", 5, "x"));
            // With the arguments "{2}" and null, both placeholders end up empty.
            Assert.Equal("Preso  di ", Language.Get("got", "{2}", null));
            // Get with an array uses the first element as the key and the rest as literal
            // arguments. Join also translates each argument, so "yes" becomes "sì".
            Assert.Equal("Preso yes di 42", Language.Get(new[] { "got", "yes", "42" }));
            Assert.Equal("Preso sì di 42", Language.Join(new[] { "got", "yes", "42" }));
            Assert.Equal("Ciao ", Language.Join(new[] { "hello" }));
        }

        [Fact]
        public void CodeExtensionPathsAndList()
        {
            WriteLanguageFiles();
            Language.Code = "it";
            Assert.Equal("it", Language.Code);
            Assert.Equal("it", Ini.Get("code", "", "LANGUAGE"));
            Assert.Equal(".ini", Language.FileExtension);
            string folder = Application.DataFolder + IO.SEPARATOR + "langs";
            Assert.Equal(folder + IO.SEPARATOR + "en.ini", Language.GetFileFullPath("en.ini"));
            // A file not present in the folder gives "".
            Assert.Equal("", Language.GetFileFullPath("zz.ini"));
            string[] lines = null;
            int listed = 0;
            Ui.Run(() =>
            {
                var combo = new ComboBox();
                using (var form = new System.Windows.Forms.Form())
                {
                    form.Controls.Add(combo);
                    form.Show();
                    Assert.True(Language.LoadList(ref combo, false));
                    lines = new string[combo.Items.Count];
                    for (int i = 0; i < lines.Length; i++)
                        lines[i] = combo.GetItemText(combo.Items[i]) + "=" + Dictionary.GetIndexByKey(combo, new[] { "en", "it", "xx" }[i]);
                    // A folder that both the data folder and the program folder reach lists each file once.
                    Ini.Set("folder", string.Concat(Enumerable.Repeat("../", 40)) + folder.TrimStart('/'), "LANGUAGE");
                    try
                    {
                        Assert.True(Language.LoadList(ref combo, false));
                        listed = combo.Items.Count;
                    }
                    finally
                    {
                        // Restores the default so later tests read the usual "langs" folder.
                        Ini.Set("folder", "langs", "LANGUAGE");
                    }
                }
            });
            Assert.Equal(new[] { "English=0", "Italiano=1", "--- XX ---=2" }, lines);
            Assert.Equal(3, listed);
            // Load takes the files of the "extension" setting, as LoadList does.
            File.WriteAllText(folder + IO.SEPARATOR + "fr.lng", ";# Français #;\r\nhello=Bonjour\r\n");
            // With ".lng" as the extension, only fr.lng counts as a language file.
            Ini.Set("extension", ".lng", "LANGUAGE");
            try
            {
                Assert.True(Language.Load("fr"));
                Assert.Equal("Bonjour", Language.Get("hello"));
            }
            finally
            {
                Ini.Set("extension", ".ini", "LANGUAGE");
            }
        }

        [Fact]
        public void MessageBoxesShowTheTranslatedTexts()
        {
            WriteLanguageFiles();
            Assert.True(Language.Load("it"));
            Ui.Run(() =>
            {
                string seen = "";
                // Records the title of the next form and clicks the button whose text, with the
                // "&" mnemonic marker removed, matches.
                System.Action<string> answer = text => Ui.OnNextForm(f => { seen += f.Text + ";"; Ui.Find<Button>(f, b => b.Text.Replace("&", "") == text).PerformClick(); });
                answer("OK");
                Assert.Equal(DialogResult.OK, Language.MessageInfo("hello", "caption"));
                answer("OK");
                Assert.Equal(DialogResult.OK, Language.MessageWarning(new[] { "got", "1", "2" }, "hello"));
                answer("OK");
                Assert.Equal(DialogResult.OK, Language.MessageError("hello", "got"));
                answer("OK");
                Assert.Equal(DialogResult.OK, Language.MessageError(new[] { "got" }, "yes"));
                answer("No");
                Assert.Equal(DialogResult.No, Language.MessageQuestion("hello", "caption"));
                answer("Yes");
                Assert.Equal(DialogResult.Yes, Language.MessageQuestion(new[] { "got" }, "caption"));
                answer("OK");
                Assert.Equal(DialogResult.OK, Language.MessageWarning("hello", "link"));
                answer("Cancel");
                Assert.Equal(DialogResult.Cancel, Language.MessageJoin(new[] { "msg", "yes" }, "caption", MessageBoxIcon.Information, MessageBoxButtons.OKCancel));
                // The second argument is a key translated into the title. "got" used as a title
                // keeps its placeholders unfilled, and "yes" becomes "sì".
                Assert.Equal("Titolo;Ciao ;Preso {1} di {2};sì;Titolo;Titolo;a=b;Titolo;", seen);
            });
        }
    }
}
