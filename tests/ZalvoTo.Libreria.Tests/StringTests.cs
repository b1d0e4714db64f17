/*
 * Checks the String helpers on fixed inputs: splitting, trimming, removing, URL, HTML and Base64
 * handling, case and validity checks, random strings, version comparison and compression. Round
 * trips (URL encode then decode, compress then decompress) show the paired methods agree,
 * including on characters outside ASCII.
 */
using System.Text;
using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    public class StringTests
    {
        [Fact]
        public void SplitTrimRemoveRepeatAndDigits()
        {
            // Empty entries between separators are kept, and SplitAsInt turns a part that is not a
            // number into 0.
            Assert.Equal(new[] { "a", "", "b" }, String.Split("a,,b", ","));
            Assert.Equal(new[] { 1, 0, 3 }, String.SplitAsInt("1;x;3", ';'));
            Assert.Equal(new[] { 4, 5 }, String.SplitAsInt("4--5", "--"));
            // The second argument is a set of characters, not a sequence: "abxba" loses a and b
            // from both ends, leaving "x".
            Assert.Equal("x", String.Trim("abxba", "ab"));
            Assert.Equal("y", String.Trim("--y-", '-'));
            // Each string is removed in turn: "abc" less "b" is "ac", then less "ac" is empty; in
            // the other order "ac" would not be found.
            Assert.Equal("", String.Remove("abc", "b", "ac"));
            Assert.Equal("ababab", String.Repeat("ab", 3));
            Assert.Equal("123", String.GetDigits("a1b2c3"));
            // Only digits and a leading plus sign survive; the trailing plus is dropped.
            Assert.Equal("+39021234", String.GetTelephone("+39 (02) 12-34 +"));
            Assert.Equal(new byte[] { 65, 0, 66, 0 }, String.ToBytes("AB"));
            Assert.Equal("\\u00e8\\u2713a", String.EncodeNotAsciiChars("è✓a"));
        }

        [Fact]
        public void HtmlUrlAndBase64()
        {
            // Tags are dropped, &nbsp; becomes a space, and the space left before the full stop is
            // removed.
            Assert.Equal("Ciao mondo. Bene", String.StripHtml("<p>Ciao <b>mondo</b> .</p>&nbsp;Bene"));
            // A space becomes +, other reserved and non-ASCII characters become %XX of their UTF-8
            // bytes (È is two), and -_.!~*'() stay as they are.
            Assert.Equal("a+b%40c%C3%88-_.!~*'()", String.UrlEncode("a b@cÈ-_.!~*'()"));
            Assert.Equal("a b+c@", String.UrlDecode("a+b%2Bc%40"));
            Assert.Equal("Perché", String.UrlDecode("Perch%C3%A9"));
            // A % not followed by two hex digits is kept literally.
            Assert.Equal("100%good", String.UrlDecode("100%good"));
            // The emoji is a surrogate pair, so the round trip covers four-byte UTF-8 too.
            Assert.Equal("Perché ✓ 😀", String.UrlDecode(String.UrlEncode("Perché ✓ 😀")));
            Assert.Equal("Ciao", String.FromBase64(Convert.ToBase64("Ciao")));
            Assert.Equal("è", String.FromBase64("w6g=", Encoding.UTF8));
        }

        [Fact]
        public void CaseReverseEmailAndIp()
        {
            Assert.Equal("Hello World", String.ToTitleCase("hELLO wORLD"));
            Assert.Equal("ABc", String.FirstLetterToUpper("aBc"));
            Assert.Equal("", String.FirstLetterToUpper(""));
            Assert.Equal("cba", String.Reverse("abc"));
            Assert.True(String.CouldBeAnEmail(" a@b.it "));
            // Each rejected form breaks one rule: nothing after the last dot, nothing before it,
            // nothing before @, or a second @; surrounding spaces are ignored.
            Assert.False(String.CouldBeAnEmail("a@b."));
            Assert.False(String.CouldBeAnEmail("a@.it"));
            Assert.False(String.CouldBeAnEmail("@b.it"));
            Assert.False(String.CouldBeAnEmail("a@b@c.it"));
            Assert.False(String.CouldBeAnEmail(null));
            Assert.True(String.IsValidIp("192.168.1.1"));
            Assert.False(String.IsValidIp("0.0.0.0"));
            Assert.False(String.IsValidIp("300.1.1.1"));
        }

        [Fact]
        public void RandomStrings()
        {
            Assert.Matches("^[0-9]{12}$", String.GetRandomString(12, String.RANDOM_TYPE.NUMERIC));
            Assert.Matches("^[A-Z]{12}$", String.GetRandomString(12, String.RANDOM_TYPE.LETTERAL));
            // The default alphabet leaves out I, O, 0 and 1.
            Assert.Matches("^[A-HJ-NP-Z2-9]{12}$", String.GetRandomString(12));
            string s = String.GetRandomString(20, String.RANDOM_TYPE.SOSUAK);
            Assert.Equal(20, s.Length);
            // A SOSUAK string holds exactly one x among its 20 characters.
            Assert.Single(s, 'x');
            Assert.Equal("aaaa", String.GetRandomString(4, "a"));
        }

        [Fact]
        public void VersionsCompareFieldByField()
        {
            // Each field is padded to three digits; a second argument of 3 pads "1.2" out to three
            // fields.
            Assert.Equal("001002000004005", String.SerializeVersion("1.2.0.4.5"));
            Assert.Equal("001002000", String.SerializeVersion("1.2", 3));
            // Missing fields count as 0, and fields compare as numbers, so 10 is greater than 9.
            Assert.Equal(0, String.CompareVersions("1.2", "1.2.0"));
            Assert.True(String.CompareVersions("1.10", "1.9") > 0);
            Assert.True(String.CompareVersions("1.2", "1.2.1") < 0);
        }

        [Fact]
        public void CompressAndDecompress()
        {
            string text = "Perché ✓ 123";
            string packed = String.Compress(text);
            Assert.NotEqual(text, packed);
            Assert.Equal(text, String.Decompress(packed));
            Assert.Equal("", String.Decompress(String.Compress("")));
            string longText = String.Repeat("abc", 1000);
            // 3000 characters of a repeated pattern must come out shorter after compression.
            Assert.True(String.Compress(longText).Length < longText.Length);
        }
    }
}
