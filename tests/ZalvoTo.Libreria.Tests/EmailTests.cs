using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    public class EmailTests
    {
        [Fact]
        public void SendReachesTheServer()
        {
            string file = Path.Combine(Path.GetTempPath(), "allegato.txt");
            File.WriteAllText(file, "contenuto");
            using (var server = new MailServer())
            {
                var email = new Email { Host = "127.0.0.1" };
                email.From = "da@test.local";
                // The header joins ";"-separated addresses with ", ".
                email.To = "a@test.local;b@test.local";
                email.Cc = "c@test.local";
                email.Bcc = "nascosto@test.local";
                email.Subject = "Prova";
                email.IsHtml = true;
                email.Body = "Riga uno";
                // With IsHtml, a NewLine in appended text becomes "<br />". The whole body is
                // returned.
                Assert.Equal("Riga uno<br />Riga due", email.AppendToBody(System.Environment.NewLine + "Riga due"));
                email.Encoding = Encoding.UTF8;
                email.AddFile(file);
                email.AddFile(new MemoryStream(Encoding.ASCII.GetBytes("dati")), "flusso.bin");
                Assert.True(email.Send(), email.ErrorMessage);
                Assert.Equal("", email.ErrorMessage);
                string received = server.Received();
                Assert.Contains("From: da@test.local\nTo: a@test.local, b@test.local\nCc: c@test.local\nSubject: Prova\n", received);
                // Bcc recipients get the message but appear nowhere in its text.
                Assert.DoesNotContain("nascosto", received);
                Assert.Contains("content-type: text/html; charset=utf-8", received);
                // The UTF-8 body is base64 with the byte-order preamble in front.
                byte[] body = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes("Riga uno<br />Riga due")).ToArray();
                Assert.Contains(System.Convert.ToBase64String(body), received);
                Assert.Contains("allegato.txt", received);
                Assert.Contains("flusso.bin", received);

                // The same Email sends a new message after the one it closed, with nothing of the old one.
                email.From = "da@test.local";
                email.To = "d@test.local";
                email.Body = "Di nuovo";
                email.AddFile(file);
                Assert.True(email.Send(), email.ErrorMessage);
                received = server.Received(2);
                // The text from the first "END MESSAGE" onward belongs to the second message.
                received = received.Substring(received.IndexOf("END MESSAGE"));
                Assert.Contains("To: d@test.local\n", received);
                Assert.DoesNotContain("c@test.local", received);
                Assert.DoesNotContain("flusso.bin", received);
            }
        }

        [Fact]
        public void SendReportsAFailure()
        {
            // Nothing listens here, so Send returns false and fills ErrorMessage instead of
            // throwing.
            var email = new Email { Host = "127.0.0.1", Username = "" };
            email.From = "da@test.local";
            email.To = "a@test.local";
            Assert.False(email.Send());
            Assert.NotEqual("", email.ErrorMessage);
        }

        [Fact]
        public void AddressListsReplaceAndClear()
        {
            var email = new Email();
            // Empty entries between ";" are dropped, and null clears the list to "".
            email.To = "a@test.local;;b@test.local";
            Assert.Equal("a@test.local; b@test.local", email.To);
            email.To = null;
            Assert.Equal("", email.To);
            // An invalid address throws FormatException, but the valid ones before it stay set.
            Assert.Throws<System.FormatException>(() => email.Cc = "c@test.local;non valido");
            Assert.Equal("c@test.local", email.Cc);
        }

        [Fact]
        public void LoadXmlFillsTheMessageFromTheFile()
        {
            string file = Path.GetTempFileName();
            // The XML html value 1 sets IsHtml, and encoding is given by name.
            File.WriteAllText(file, "<email><host>127.0.0.1</host><html>1</html><encoding>unicode</encoding>"
                + "<from>a@test.local</from><to>b@test.local;c@test.local</to><cc>d@test.local</cc>"
                + "<subject>Oggetto</subject><body>Corpo</body></email>");
            var email = new Email();
            email.LoadXml(file);
            Assert.Equal("127.0.0.1", email.Host);
            Assert.Equal("a@test.local", email.From);
            Assert.Equal("b@test.local; c@test.local", email.To);
            Assert.Equal("d@test.local", email.Cc);
            Assert.Equal("Oggetto", email.Subject);
            Assert.Equal("Corpo", email.Body);
            Assert.True(email.IsHtml);
            Assert.Equal(Encoding.Unicode, email.Encoding);

            File.WriteAllText(file, "<email><encoding>ebcdic</encoding></email>");
            email = new Email();
            email.LoadXml(file);
            // Host is still the one read by the earlier load, even on a new Email.
            Assert.Equal("127.0.0.1", email.Host);
            Assert.False(email.IsHtml);
            // An unknown encoding name gives null, and a missing html element gives false.
            Assert.Null(email.Encoding);
        }
    }
}
