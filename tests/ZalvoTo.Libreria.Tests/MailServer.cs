/*
 * Starts an SMTP server as a Python child process, collects every line it prints into a shared
 * buffer, and lets a test wait until that buffer holds a given number of finished messages. The
 * constructor returns once the port accepts a TCP connection, Received polls the buffer under the
 * same lock the output callback takes, and Dispose kills the process and waits for it to exit.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZalvoTo.Libreria.Tests
{
    /// <summary>
    /// An SMTP server on 127.0.0.1:25 (Debian's python3-aiosmtpd), which prints what it receives.
    /// It offers AUTH without requiring it, and refuses every login.
    /// </summary>
    public sealed class MailServer : System.IDisposable
    {
        private readonly System.Diagnostics.Process _server;
        private readonly StringBuilder _received = new StringBuilder();

        public MailServer()
        {
            // The -u flag keeps Python's output unbuffered, so each printed line reaches the
            // redirected stream as soon as it is written; the script then sleeps 600 seconds to
            // keep the controller running.
            var start = new ProcessStartInfo("/usr/bin/python3", "-u -c \"import time; from aiosmtpd.controller import Controller; from aiosmtpd.handlers import Debugging; from aiosmtpd.smtp import AuthResult; "
                + "Controller(Debugging(), hostname='127.0.0.1', port=25, timeout=5, authenticator=lambda *a: AuthResult(success=False), auth_require_tls=False).start(); time.sleep(600)\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            _server = System.Diagnostics.Process.Start(start);
            // Output lines are raised on another thread, so appending and reading both lock the
            // same builder.
            _server.OutputDataReceived += (s, e) => { lock (_received) _received.AppendLine(e.Data); };
            _server.BeginOutputReadLine();
            // Polls up to 100 times, 100 ms apart (about 10 seconds) until the port accepts a
            // connection; if it never does, the constructor simply returns.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", 25)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        /// <summary>
        /// What the server printed, once it has printed the end of that many messages.
        /// </summary>
        public string Received(int messages = 1)
        {
            for (int i = 0; i < 100; i++)
            {
                lock (_received)
                    if (_received.ToString().Split(new[] { "END MESSAGE" }, System.StringSplitOptions.None).Length > messages) return _received.ToString();
                Thread.Sleep(100);
            }
            lock (_received) return _received.ToString();
        }

        public void Dispose()
        {
            _server.Kill();
            _server.WaitForExit();
        }
    }
}
