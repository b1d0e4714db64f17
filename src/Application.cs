/*
 * Gathers process-wide helpers for the running program. Folder, DataFolder, LogsFolder, the name
 * used in the registry and the autorun value are all derived from ExecutablePath, so they agree
 * with each other. It also covers sleep prevention, the wait cursor, shutdown, the administrator
 * check and exception reporting. StartCPUcounter and StopCPUcounter share the counter and timer
 * fields: both are set together and cleared together. HandleException reads the two flags, which
 * do nothing until a caller sets them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

using System.Windows.Forms;

using System.Security.Principal;                // RunAsAdmin()
using System.Diagnostics.Eventing.Reader;
using System.Diagnostics.Eventing;
using System.Threading;
using System.Runtime.CompilerServices;


namespace ZalvoTo.Libreria
{
    [CLSCompliant(true)]
    public static class Application
    {
        /// <summary>
        /// Values under this key are named by Application.Name. AutoRun reads true only when the
        /// value equals the bare ExecutablePath, and GetAutoRun only when it equals the path plus a
        /// parameter. So an entry written by one form reads false through the other.
        /// </summary>
        private const string REGISTRY_AUTORUN = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Null whenever no counter is running; it is created and disposed together with
        /// _performanceTimer.
        /// </summary>
        private static PerformanceCounter _performanceCounter = null;

        private static System.Timers.Timer _performanceTimer = null;

        /// <summary>
        /// EsContinuous keeps the requested state in effect for the calling thread until the next
        /// SetThreadExecutionState call. EsSystemRequired blocks idle sleep but not display
        /// power-off. AllowSleep clears it by passing EsContinuous alone.
        /// </summary>
        public static void PreventSleep()
        {
            SetThreadExecutionState(ExecutionState.EsContinuous | ExecutionState.EsSystemRequired);
        }

        public static void AllowSleep()
        {
            SetThreadExecutionState(ExecutionState.EsContinuous);
        }

        /// <summary>
        /// Declared as uint because EsContinuous uses the top bit of the DWORD.
        /// </summary>
        [Flags]
        private enum ExecutionState : uint  // EXECUTION_STATE:DWORD
        {
            EsAwaymodeRequired = 0x00000040,
            EsContinuous = 0x80000000,
            EsDisplayRequired = 0x00000002,
            EsSystemRequired = 0x00000001
        }

        /// <summary>
        /// Returns the previous state, or zero on failure; both callers here ignore it.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern ExecutionState SetThreadExecutionState(ExecutionState esFlags);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);

        /// <summary>
        /// Under a debugger, a folder ending exactly in \bin\Debug is swapped for the sibling
        /// Release folder. For example, C:\p\bin\Debug becomes C:\p plus IO.SEPARATOR plus
        /// bin\Release. The match is case-sensitive, so any other folder is returned unchanged.
        /// </summary>
        public static string Folder
        {
            get
            {
                string result = ExecutablePath;
                result = IO.GetFolder(result);
                if (Debugger.IsAttached)
                { // if is Debugging...
                    if (result.EndsWith(@"\bin\Debug"))
                        result = result.Substring(0, result.Length - @"\bin\Debug".Length) + IO.SEPARATOR + "bin\\Release";
                }
                return result;
            }
        }

        public static string ExecutablePath
        {
            get
            {
                // Element 0 of the command-line arguments is the program path as it was started.
                // Under a debugger the hosting process name ends in .vshost.exe, and replacing it
                // gives the real executable, so Name and the autorun value match a normal run.
                // A relative start name is made full, so the path holds from any folder.
                string result = System.IO.Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
                if (Debugger.IsAttached)
                { // if is Debugging...
                    result = result.Replace(".vshost.exe", ".exe");
                }
                return result;
            }
        }

        /// <summary>
        /// Used as the registry value name for autorun and as the data folder name.
        /// </summary>
        public static string Name
        {
            get
            {
                return FileNameWithoutExtension;
            }
        }

        /// <summary>
        /// Comes from the running process rather than the path, and is the instance name given to
        /// the CPU performance counter.
        /// </summary>
        public static string ProcessName
        {
            get
            {
                return System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            }
        }

        public static string FileNameWithoutExtension
        {
            get
            {
                string result = ExecutablePath;
                return IO.GetFileNameWithoutExtension(result);
            }
        }

        /// <summary>
        /// Built under the roaming application data folder and not created here; CheckDataFolder
        /// creates it.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                string result = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + IO.SEPARATOR + Application.Name;
                return result;
            }
        }

        /// <summary>
        /// Without createIfNotExists, a missing folder gives false; with it, the result is whatever
        /// IO.CreateFolder reports.
        /// </summary>
        public static bool CheckDataFolder(bool createIfNotExists = false)
        {
            bool result = IO.FolderExists(Application.DataFolder);
            if (!result && createIfNotExists)
                result = IO.CreateFolder(Application.DataFolder);
            return result;
        }

        public static string TempFolder
        {
            get
            {
                return System.IO.Path.GetTempPath();
            }
        }

        /// <summary>
        /// Only a path below DataFolder; nothing here creates it.
        /// </summary>
        public static string LogsFolder
        {
            get
            {
                string result = Application.DataFolder + IO.SEPARATOR + "logs";
                return result;
            }
        }

        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        /// <summary>
        /// Write-only, and it acts only when the value actually changes. After setting the
        /// WinForms-wide flag, it sends message 0x0020 to the active form: directly when already on
        /// that form's thread, otherwise through BeginInvoke so the handle is used on its own
        /// thread. With no active form, only the flag changes.
        /// </summary>
        public static bool UseWaitCursor
        {
            set
            {
                if (System.Windows.Forms.Application.UseWaitCursor != value)
                {
                    System.Windows.Forms.Application.UseWaitCursor = value;
                    System.Windows.Forms.Form form = Form.ActiveForm;
                    if (form != null)
                    {
                        if (!form.InvokeRequired)
                        {
                            if (form.Handle != System.IntPtr.Zero)
                                SendMessage(form.Handle, 0x0020, form.Handle, (IntPtr)1);
                        }
                        else
                        {
                            // BeginInvoke queues the call without waiting for it to run.
                            form.BeginInvoke(new InvokeDelegate(InvokeSendMessage), new object[] { form });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Signature used to marshal InvokeSendMessage onto the form's thread.
        /// </summary>
        public delegate void InvokeDelegate(System.Windows.Forms.Form form);

        private static void InvokeSendMessage(System.Windows.Forms.Form form)
        {
            SendMessage(form.Handle, 0x0020, form.Handle, (IntPtr)1);
        }

        /// <summary>
        /// With a message loop running, it closes every open form, then ends the loop on this
        /// thread and the application. Without one, the process ends at once with exit code 1.
        /// </summary>
        public static void Exit()
        {
            if (System.Windows.Forms.Application.MessageLoop)
            {
                if (System.Windows.Forms.Application.OpenForms.Count > 0)
                {
                    // Walks from last to first because closing a form removes it from OpenForms,
                    // which would shift later indexes in a forward loop.
                    for (int i = System.Windows.Forms.Application.OpenForms.Count - 1; i >= 0; i--)
                        System.Windows.Forms.Application.OpenForms[i].Close();
                }
                System.Windows.Forms.Application.ExitThread();
                System.Windows.Forms.Application.Exit();
            }
            else
                Environment.Exit(1);
        }

        /// <summary>
        /// Check/set the autorun of this application
        /// </summary>
        public static bool AutoRun
        {
            // A missing value comes back as the default "" and so reads false.
            get
            {
                string item = Application.Name;
                return (Registry.Get(Registry.HKey.HKEY_CURRENT_USER, REGISTRY_AUTORUN, item, "") == Application.ExecutablePath);
            }
            // Setting false deletes the value instead of blanking it.
            set
            {
                string key = REGISTRY_AUTORUN;
                string item = Application.Name;
                if (value)
                {
                    Registry.Set(Registry.HKey.HKEY_CURRENT_USER, key, item, Application.ExecutablePath);
                }
                else
                {
                    Registry.Delete(Registry.HKey.HKEY_CURRENT_USER, key, item);
                }
            }
        }

        /// <summary>
        /// The expected value is the unquoted path, a space and the parameter; for example
        /// C:\a\b.exe and "-min" give "C:\a\b.exe -min".
        /// </summary>
        public static bool GetAutoRun(string parameter)
        {
            string value = Application.ExecutablePath + " " + parameter;
            string item = Application.Name;

            return (Registry.Get(Registry.HKey.HKEY_CURRENT_USER, REGISTRY_AUTORUN, item, "") == value);
        }

        /// <summary>
        /// Writes exactly the string GetAutoRun compares against, so the same parameter reads back
        /// true.
        /// </summary>
        public static void SetAutoRun(bool value, string parameter)
        {
            string item = Application.Name;
            if (value)
            {
                string registry_value = Application.ExecutablePath + " " + parameter;
                Registry.Set(Registry.HKey.HKEY_CURRENT_USER, REGISTRY_AUTORUN, item, registry_value);
            }
            else
            {
                Registry.Delete(Registry.HKey.HKEY_CURRENT_USER, REGISTRY_AUTORUN, item);
            }
        }

        /// <summary>
        /// Checks the current token's membership in the Administrators role and does not elevate;
        /// under UAC a filtered token reports false.
        /// </summary>
        public static bool RunAsAdmin()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();

            WindowsPrincipal principal = new WindowsPrincipal(identity);

            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }


        /// <summary>
        /// The counter reads "% Processor Time" for this process's instance name in read-only mode.
        /// The timer repeats every milliSecsLoop milliseconds, and any failure while building
        /// either part clears both fields.
        /// </summary>
        public static void StartCPUcounter(int milliSecsLoop = 1500)
        {
            // A counter already running is stopped first, so only one is left to stop.
            StopCPUcounter();
            try
            {
                // The first NextValue on this rate counter returns 0. The value is summed across
                // cores, so it can exceed 100.
                _performanceCounter = new PerformanceCounter("Process", "% Processor Time", Application.ProcessName, true);

                _performanceTimer = new System.Timers.Timer(milliSecsLoop);
                _performanceTimer.AutoReset = true;
                _performanceTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimerPerformance_Elapsed);
                _performanceTimer.Start();
            }
            catch
            {
                StopCPUcounter();
            }
        }

        /// <summary>
        /// Runs on a timer thread. Each tick traces the rounded value, and a missing counter stops
        /// the timer.
        /// </summary>
        private static void TimerPerformance_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_performanceCounter != null)
            {
                int value = Integer.Round(_performanceCounter.NextValue());
                System.Diagnostics.Trace.WriteLine("CPU % = " + value.ToString());
            }
            else
                StopCPUcounter();
        }

        /// <summary>
        /// Each field is checked for null first, so it can be called when nothing is running.
        /// </summary>
        public static void StopCPUcounter()
        {
            if (_performanceTimer != null)
            {
                _performanceTimer.Stop();
                _performanceTimer.Dispose();
                _performanceTimer = null;
            }
            if (_performanceCounter != null)
            {
                _performanceCounter.Dispose();
                _performanceCounter = null;
            }
        }
        
        private static bool _showException = false;
        
        public static bool ShowException
        {
            get { return _showException; }
            set { _showException = value; }
        }

        private static bool _logException = false;

        public static bool LogException
        {
            get { return _logException; }
            set { _logException = value; }
        }

        /// <summary>
        /// Logs the message with its stack trace when LogException is set, and shows it in an error
        /// box when ShowException is set. If the title lookup returns its own key, the title is
        /// treated as missing and left blank. A failure inside this method is itself shown in a box
        /// with a fixed caption.
        /// </summary>
        public static void HandleException(Exception ex)
        {
            try
            {
                if (LogException)
                    ZalvoTo.Libreria.IO.ToLog(ex.Message + " [" + ex.StackTrace + "]", "");
                if (ShowException)
                {
                    string title = Language.Get("Msg_Title_Exception");
                    if (title == "Msg_Title_Exception")
                        title = "";
                    MessageBox.Show(ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch(Exception ex2)
            {
                MessageBox.Show(ex2.Message, "SOS.HandleException()", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
