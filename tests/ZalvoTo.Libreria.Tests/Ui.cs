using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    /// <summary>
    /// Runs the WinForms tests on a UI thread, as a program's, and closes the dialogs they open.
    /// </summary>
    internal static class Ui
    {
        // Mono posts the WinForms synchronization context's work to the thread that first made one,
        // so every UI test runs on this one thread.
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static Ui()
        {
            var thread = new Thread(() => { foreach (Action action in Work.GetConsumingEnumerable()) action(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() => { try { body(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
                Assert.True(done.Wait(60000), "the UI thread did not finish");
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// From the running message loop: once a visible form other than those open now shows, act on it.
        /// </summary>
        public static void OnNextForm(Action<System.Windows.Forms.Form> act)
        {
            var before = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Visible).ToList();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var shown = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().FirstOrDefault(f => f.Visible && !before.Contains(f));
                if (shown == null) return;
                timer.Stop();
                timer.Dispose();
                act(shown);
            };
            timer.Start();
        }

        /// <summary>
        /// A key pressed in the control, through its own KeyDown event.
        /// </summary>
        public static void Press(Control control, Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { new KeyEventArgs(key) });
        }

        public static T Find<T>(Control parent, Func<T, bool> match = null) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                T found = (c as T != null && (match == null || match((T)c))) ? (T)c : Find(c, match);
                if (found != null) return found;
            }
            return null;
        }
    }
}
