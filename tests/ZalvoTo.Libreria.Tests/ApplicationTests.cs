using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("ZalvoTo.Libreria.Tests.LastOrderer", "ZalvoTo.Libreria.Tests")]

namespace ZalvoTo.Libreria.Tests
{
    public class ApplicationTests
    {
        /// <summary>
        /// The per-user Run key. The autorun value is stored there under Application.Name.
        /// </summary>
        private const string RUN = @"Software\Microsoft\Windows\CurrentVersion\Run";

        [Fact]
        public void IdentityAndFolders()
        {
            // The first command-line argument is the executable. GetFullPath makes a relative one
            // comparable with ExecutablePath.
            string exe = Path.GetFullPath(System.Environment.GetCommandLineArgs()[0]);
            Assert.Equal(exe, Application.ExecutablePath);
            Assert.Equal(Path.GetFileNameWithoutExtension(exe), Application.Name);
            Assert.Equal(Path.GetDirectoryName(exe), Application.Folder);
            string data = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + IO.SEPARATOR + Application.Name;
            Assert.Equal(data, Application.DataFolder);
            Assert.Equal(data + IO.SEPARATOR + "logs", Application.LogsFolder);
            Assert.Equal(Path.GetTempPath(), Application.TempFolder);
            // Called twice so the check also holds when the folder already exists.
            Assert.True(Application.CheckDataFolder(true));
            Assert.True(Application.CheckDataFolder());
            Assert.True(Directory.Exists(data));
        }

        [Fact]
        public void AutoRunRoundTripsThroughTheRegistry()
        {
            Application.AutoRun = true;
            Assert.True(Application.AutoRun);
            // With no parameter, the stored value is exactly the executable path.
            Assert.Equal(Application.ExecutablePath, Registry.Get(Registry.HKey.HKEY_CURRENT_USER, RUN, Application.Name, ""));
            Assert.False(Application.GetAutoRun(""));
            Application.AutoRun = false;
            Assert.False(Application.AutoRun);
            // After turning autorun off, the value reads back as the empty default.
            Assert.Equal("", Registry.Get(Registry.HKey.HKEY_CURRENT_USER, RUN, Application.Name, ""));
        }

        [Fact]
        public void AutoRunWithAParameterSharesTheValue()
        {
            // A parameter is appended after one space under the same value name. So AutoRun, which
            // has no parameter, and a different parameter both read false.
            Application.SetAutoRun(true, "/min");
            Assert.True(Application.GetAutoRun("/min"));
            Assert.False(Application.GetAutoRun("/max"));
            Assert.False(Application.AutoRun);
            Assert.Equal(Application.ExecutablePath + " /min", Registry.Get(Registry.HKey.HKEY_CURRENT_USER, RUN, Application.Name, ""));
            Application.SetAutoRun(false, "/min");
            Assert.False(Application.GetAutoRun("/min"));
        }

        [Fact]
        public void PreventAndAllowSleep()
        {
            // Checks only that neither call throws.
            Application.PreventSleep();
            Application.AllowSleep();
        }

        [Fact]
        public void UseWaitCursorFollowsTheActiveForm()
        {
            Ui.Run(() =>
            {
                using (var form = new System.Windows.Forms.Form())
                {
                    // The form is shown, activated and pumped first, because the wait cursor
                    // follows the active form.
                    form.Show();
                    form.Activate();
                    System.Windows.Forms.Application.DoEvents();
                    Application.UseWaitCursor = true;
                    Assert.True(System.Windows.Forms.Application.UseWaitCursor);
                    Application.UseWaitCursor = false;
                    Assert.False(System.Windows.Forms.Application.UseWaitCursor);
                }
            });
        }

        [Fact]
        public void RunAsAdminTellsWhetherTheUserIsAnAdministrator()
        {
            // Ties administrator rights to the user name root, so the test expects an environment
            // where only root is an administrator.
            Assert.Equal(System.Environment.UserName == "root", Application.RunAsAdmin());
        }

        /// <summary>
        /// Ignores everything except the first line starting with "CPU % = ", which sets the event.
        /// </summary>
        private class Lines : TraceListener
        {
            public readonly ManualResetEventSlim Cpu = new ManualResetEventSlim();
            public override void Write(string message) { }
            public override void WriteLine(string message) { if (message.StartsWith("CPU % = ")) Cpu.Set(); }
        }

        [Fact]
        public void CpuCounterWritesToTrace()
        {
            var lines = new Lines();
            Trace.Listeners.Add(lines);
            try
            {
                Application.StartCPUcounter(50);
                // Waits up to 5 s for one sample line. The second Stop checks that stopping twice
                // does not throw.
                Assert.True(lines.Cpu.Wait(5000));
                Application.StopCPUcounter();
                Application.StopCPUcounter();
            }
            finally
            {
                // The listener is removed in finally so a failed wait does not leave it in the
                // shared Trace.Listeners.
                Trace.Listeners.Remove(lines);
            }
        }

        [Fact]
        public void HandleExceptionLogsAndShows()
        {
            string log = Application.LogsFolder + IO.SEPARATOR + System.DateTime.Now.ToString("yyyyMMdd") + ".log";
            string shown = null;
            Ui.Run(() =>
            {
                // These flags are static, so they are reset in finally to keep other tests from
                // logging or showing boxes.
                Application.LogException = true;
                Application.ShowException = true;
                try
                {
                    // The handler is registered before the call, because the shown box is modal
                    // and blocks until closed.
                    Ui.OnNextForm(f => { shown = f.GetType().Name + "|" + f.Text; f.Close(); });
                    Application.HandleException(new System.InvalidOperationException("guasto 42"));
                }
                finally
                {
                    Application.LogException = false;
                    Application.ShowException = false;
                }
            });
            Assert.Equal("MessageBoxForm|", shown);
            // In the log line, the message follows a "|" and is followed by " [".
            Assert.Contains("|guasto 42 [", File.ReadAllText(log));
        }
    }

    /// <summary>
    /// Application.Exit closes every open form of the program, the dialogs' shared ones too, so
    /// this test runs after all the others (see LastOrderer).
    /// </summary>
    [Collection("Last")]
    public class ApplicationExitTests
    {
        private class Leaving : Form
        {
            /// <summary>
            /// Exposes the protected Exit to the test.
            /// </summary>
            public void Quit() { Exit(); }
        }

        [Fact]
        public void ExitClosesTheOpenFormsAndEndsTheLoop()
        {
            Ui.Run(() =>
            {
                var main = new Leaving();
                var others = Enumerable.Range(0, 4).Select(i => new System.Windows.Forms.Form()).ToList();
                int closed = 0;
                main.FormClosed += (s, e) => closed++;
                others.ForEach(f => f.FormClosed += (s, e) => closed++);
                // The timer lets Application.Run start the loop before the other forms are shown
                // and Exit is called.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) => { timer.Stop(); others.ForEach(f => f.Show()); main.Quit(); };
                main.Shown += (s, e) => timer.Start();
                System.Windows.Forms.Application.Run(main);
                Assert.True(main.IsDisposed);
                Assert.True(others.TrueForAll(f => f.IsDisposed));
                // Five closes: the main form plus the four others.
                Assert.Equal(5, closed);
            });
        }
    }

    /// <summary>
    /// OrderBy is stable, so the other collections keep their order and only "Last" moves to the
    /// end.
    /// </summary>
    public class LastOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName == "Last" ? 1 : 0);
        }
    }
}
