using System.IO;
using System.Text;
using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    public class EmailTests
    {
        [Fact]
        public void LoadXmlFillsTheMessageFromTheFile()
        {
            string file = Path.GetTempFileName();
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
        }
    }
}
