/*
 * Exercises the IO helpers on real files, each test in its own fresh temporary folder: writing,
 * appending, reading, listing by pattern, renaming, copying, deleting, converting line endings and
 * splitting paths. Paths are joined with IO.SEPARATOR so the expected strings match what the
 * helpers build. Most failures come back as false or null rather than as exceptions.
 */
using System.IO;
using System.Text;
using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    public class IOTests
    {
        private static string NewFolder()
        {
            // A Guid in "N" format is 32 hex digits with no dashes, so every call gets its own
            // folder and tests cannot collide.
            string folder = Path.Combine(Path.GetTempPath(), "zalvoto-io-" + System.Guid.NewGuid().ToString("N"));
            Assert.True(IO.CreateFolder(folder));
            return folder;
        }

        [Fact]
        public void FilesAndFoldersRoundTrip()
        {
            string folder = NewFolder();
            string sep = IO.SEPARATOR;
            string a = folder + sep + "a.txt";
            Assert.True(IO.ToFile("uno\r\ndue\r\n", a, Encoding.UTF8));
            // The bool overload appends. The added text has no newline, so the file ends in "tre".
            Assert.True(IO.ToFile("tre", a, true));
            Assert.Equal("uno\r\ndue\r\ntre", IO.FromFile(a, Encoding.UTF8));
            Assert.Equal(new[] { "uno", "due", "tre" }, IO.FromFileByLines(a));
            // A file that does not exist reads as null.
            Assert.Null(IO.FromFile(folder + sep + "nessuno.txt"));
            Assert.True(IO.ToFile(new byte[] { 1, 2 }, folder + sep + "b.bin"));
            Assert.True(IO.ToFileNoBOM("è", folder + sep + "c.TXT"));
            // ToFileNoBOM writes UTF-8 with no byte-order mark, so "è" is stored as just its two
            // bytes.
            Assert.Equal(new byte[] { 0xC3, 0xA8 }, File.ReadAllBytes(folder + sep + "c.TXT"));
            Assert.True(IO.IsReadable(a));
            Assert.False(IO.IsReadable(folder + sep + "nessuno.txt"));

            Assert.Equal(new[] { "a.txt", "b.bin", "c.TXT" }, IO.GetFileNameList(folder));
            Assert.Equal(new[] { folder + sep + "a.txt" }, IO.GetFileFullnameList(folder, "*.txt"));
            // The two patterns together match a.txt and b.bin.
            Assert.Equal(2, IO.GetFileList(folder, "a.*", "*.bin").Length);
            // The extension is given without its dot. c.TXT is not listed, so this match is
            // case-sensitive.
            Assert.Equal(new[] { "a.txt" }, IO.GetFileNameListByExtension(folder, "txt"));

            // RenameFile takes a new name, not a path, and the file stays in its folder.
            Assert.True(IO.RenameFile(folder + sep + "b.bin", "d.bin"));
            Assert.True(IO.FileExists(folder + sep + "d.bin"));
            // b.bin is already gone, so a second rename returns false.
            Assert.False(IO.RenameFile(folder + sep + "b.bin", "e.bin"));
            // A file without extension is a file, not a folder, once it exists.
            IO.ToFile("n", folder + sep + "noext");
            Assert.True(IO.RenameFile(folder + sep + "noext", "renamed"));
            Assert.True(IO.FileExists(folder + sep + "renamed"));
            // CopyFile returns the full path of the copy.
            Assert.Equal(folder + sep + "t.txt", IO.CopyFile(folder + sep + "renamed", "t.txt"));
            Assert.True(IO.DeleteFile(folder + sep + "renamed"));
            Assert.True(IO.DeleteFile(folder + sep + "t.txt"));
            Assert.True(IO.DeleteFiles(folder, "*.bin"));
            Assert.False(IO.FileExists(folder + sep + "d.bin"));
            Assert.True(IO.DeleteFile(folder + sep + "c.TXT"));

            File.WriteAllText(a, "x\r\ny\r\n");
            // CR LF pairs become LF and the final newline is dropped: "x\r\ny\r\n" becomes "x\ny".
            IO.ConvertToUnixFormat(a);
            Assert.Equal("x\ny", File.ReadAllText(a));

            Assert.True(IO.DeleteFolder(folder, true));
            Assert.False(IO.FolderExists(folder));
            // Deleting a folder that no longer exists returns false.
            Assert.False(IO.DeleteFolder(folder, true));
        }

        [Fact]
        public void CopyFileDecidesBetweenFolderAndFileTargets()
        {
            string folder = NewFolder();
            string sep = IO.SEPARATOR;
            string source = folder + sep + "s.txt";
            IO.ToFile("s", source);
            // A bare name lands beside the source.
            Assert.Equal(folder + sep + "t.txt", IO.CopyFile(source, "t.txt"));
            // A target without extension, or ending with the separator, is a folder.
            IO.CreateFolder(folder + sep + "sub");
            Assert.Equal(folder + sep + "sub" + sep + "s.txt", IO.CopyFile(source, folder + sep + "sub"));
            Assert.Equal(folder + sep + "sub" + sep + "s.txt", IO.CopyFile(source, folder + sep + "sub" + sep));
            // A target with an extension is taken as the file name, so the copy is renamed to
            // u.dat.
            Assert.Equal(folder + sep + "sub" + sep + "u.dat", IO.CopyFile(source, folder + sep + "sub" + sep + "u.dat"));
            Assert.Equal("s", File.ReadAllText(folder + sep + "sub" + sep + "u.dat"));
            IO.DeleteFolder(folder, true);
        }

        [Fact]
        public void PathPartsAndFolderRules()
        {
            string sep = IO.SEPARATOR;
            string path = sep + "a" + sep + "b" + sep + "c.TXT";
            // The extension comes back lower-cased with its dot, although the path has "TXT".
            Assert.Equal(".txt", IO.GetExtension(path));
            Assert.Equal("c", IO.GetFileNameWithoutExtension(path));
            Assert.Equal("c.TXT", IO.GetFileName(path));
            Assert.Equal(sep + "a" + sep + "b" + sep + "c.md", IO.ChangeExtension(path, "md"));
            Assert.Equal(sep + "a" + sep + "b" + sep + "c", IO.RemoveExtension(path));
            Assert.True(IO.HasExtension(path));
            Assert.Equal(sep + "a" + sep + "b", IO.GetFolder(path));
            // A path with no extension counts as a folder and comes back whole.
            Assert.Equal(sep + "a" + sep + "b", IO.GetFolder(sep + "a" + sep + "b"));
            // For paths that do not exist, IsFolder goes by form: a trailing separator or no
            // extension means a folder, so "x.y" on its own is a file.
            Assert.True(IO.IsFolder(sep + "nowhere" + sep + "x.y" + sep));
            Assert.True(IO.IsFolder(sep + "nowhere" + sep + "x"));
            Assert.False(IO.IsFolder(sep + "nowhere" + sep + "x.y"));
            // The trailing '/' is trimmed to show that an existing folder counts as one even
            // without a separator.
            Assert.True(IO.IsFolder(Path.GetTempPath().TrimEnd('/')));
            Assert.True(IO.FileExists(IO.GetTempFile()));
            Assert.Equal(Application.TempFolder, IO.TempFolder);
        }

        [Fact]
        public void ToLogAppendsToTheDayFile()
        {
            string folder = NewFolder();
            Assert.True(IO.ToLog("primo", folder));
            Assert.True(IO.ToLog("secondo", folder));
            // The log file is named after the current day as yyyyMMdd plus ".log", inside the
            // given folder.
            string[] lines = File.ReadAllLines(folder + IO.SEPARATOR + System.DateTime.Now.ToString("yyyyMMdd") + ".log");
            // Each line is six digits, a "|" and the message. The second call appends a line
            // rather than replacing the file.
            Assert.Matches("^[0-9]{6}\\|primo$", lines[0]);
            Assert.Matches("^[0-9]{6}\\|secondo$", lines[1]);
            IO.DeleteFolder(folder, true);
        }
    }
}
