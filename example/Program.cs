using System;

namespace Example
{
    /// <summary>
    /// Example of a program that uses ZalvoTo.Libreria: a form that remembers its place and size,
    /// goes to the tray when minimized, speaks the language chosen in its combo and opens the
    /// library's input dialogs.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new MainForm());
        }
    }
}
