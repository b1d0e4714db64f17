using System;

namespace ZalvoTo.Libreria
{
    /// <summary>
    /// Dimensioni dello schermo principale, in pixel.
    /// </summary>
    [CLSCompliant(true)]
    public static class Screen
    {
        /// <summary>
        /// Uses Bounds rather than the working area, so the taskbar is included. Only the primary
        /// screen is counted.
        /// </summary>
        public static int Width
        {
            get { return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width; }
        }

        public static int Height
        {
            get { return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height; }
        }
    }
}
