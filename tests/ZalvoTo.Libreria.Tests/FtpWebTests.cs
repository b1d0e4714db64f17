/*
 * Checks how FtpWeb.Data builds remote target paths, and checks FtpWeb.Upload against a real FTP
 * server. The first test only does path arithmetic in memory. The second starts a pyftpdlib server
 * on a free loopback port, rooted in a fresh temporary folder, and uploads to it three ways: a
 * whole folder, a batch with a bad remote folder in the middle, and a single file with a wrong and
 * then a right login. Upload's return value, the Data's StatusCode and its Exception flag together
 * report each outcome.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    public class FtpWebTests
    {
        [Fact]
        public void TargetsTakeTheSourceNameForAFolder()
        {
            // A target ending in "/" is a folder, so each source keeps its own file name inside
            // it. An entry added with no target lands at the root, and a target with a name is
            // used as given.
            var data = new FtpWeb.Data(new[] { "/x/f.txt", "/x/g.txt" }, "up/");
            data.Add("/x/h.txt");
            data.Add("/x/i.txt", "x.bin");
            // Trailing slashes are cut from the host when it is assigned, so "host:21//" reads
            // back as "host:21".
            data.Host = "host:21//";
            Assert.Equal("host:21", data.Host);
            Assert.Equal(4, data.Count);
            // Targets always come back with a leading "/": "up/" plus "f.txt" gives "/up/f.txt".
            Assert.Equal("/up/f.txt", data.GetTarget(0));
            Assert.Equal("/up/g.txt", data.GetTarget(1));
            Assert.Equal("/h.txt", data.GetTarget(2));
            Assert.Equal("/x.bin", data.GetTarget(3));
            Assert.Equal("/x/i.txt", data.GetSource(3));
        }

        [Fact]
        public void UploadToTheServer()
        {
            string root = Path.Combine(Path.GetTempPath(), "zalvoto-ftp-" + System.Guid.NewGuid().ToString("N"));
            string sources = root + "-src";
            Directory.CreateDirectory(Path.Combine(root, "up"));
            Directory.CreateDirectory(sources);
            File.WriteAllText(Path.Combine(sources, "a.txt"), "primo");
            File.WriteAllText(Path.Combine(sources, "b.dat"), "secondo");
            // Binding to port 0 lets the OS pick a free port, and the probe is stopped at once so
            // the server can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var start = new System.Diagnostics.ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -d " + root + " -u zalvo -P segreta") { UseShellExecute = false, RedirectStandardError = true };
            using (System.Diagnostics.Process server = System.Diagnostics.Process.Start(start))
            {
                try
                {
                    // Polls up to 100 times, 100 ms apart (about ten seconds), until the server
                    // accepts a connection. If it never does, the asserts below fail.
                    for (int i = 0; i < 100; i++)
                    {
                        try { using (new TcpClient("127.0.0.1", port)) break; }
                        catch (SocketException) { Thread.Sleep(100); }
                    }
                    var data = new FtpWeb.Data { Host = "127.0.0.1:" + port + "/", User = "zalvo", Password = "segreta" };
                    data.AddFolder(sources, "*.txt", "*.dat");
                    // ClosingData is FTP reply 226, sent after a completed transfer.
                    Assert.Equal(FtpStatusCode.ClosingData, FtpWeb.Upload(data));
                    Assert.Equal("primo", File.ReadAllText(Path.Combine(root, "a.txt")));
                    Assert.Equal("secondo", File.ReadAllText(Path.Combine(root, "b.dat")));
                    Assert.False(data.Exception);

                    data = new FtpWeb.Data(Path.Combine(sources, "a.txt"), "up/") { Host = "127.0.0.1:" + port, User = "zalvo", Password = "segreta" };
                    // "missing/" does not exist under the root, so this entry fails. The next
                    // entry is then never written, which shows that Upload stops at the first
                    // failure.
                    data.Add(Path.Combine(sources, "b.dat"), "missing/");
                    data.Add(Path.Combine(sources, "b.dat"), "up/");
                    // On failure Upload returns Undefined and sets Exception, while StatusCode
                    // keeps the last reply received, the 226 for a.txt.
                    Assert.Equal(FtpStatusCode.Undefined, FtpWeb.Upload(data));
                    Assert.True(data.Exception);
                    Assert.Equal(FtpStatusCode.ClosingData, data.StatusCode);
                    Assert.True(File.Exists(Path.Combine(root, "up", "a.txt")));
                    Assert.False(File.Exists(Path.Combine(root, "up", "b.dat")));

                    data = new FtpWeb.Data(Path.Combine(sources, "a.txt")) { Host = "127.0.0.1:" + port, User = "zalvo", Password = "sbagliata" };
                    // A rejected login also gives Undefined. The same Data succeeds once the
                    // password is corrected, and Exception reads false again.
                    Assert.Equal(FtpStatusCode.Undefined, FtpWeb.Upload(data));
                    data.Password = "segreta";
                    Assert.Equal(FtpStatusCode.ClosingData, FtpWeb.Upload(data));
                    Assert.False(data.Exception);
                }
                finally
                {
                    // Kills the python process even when an assert threw, so no server outlives
                    // the test.
                    server.Kill();
                }
            }
        }
    }
}
