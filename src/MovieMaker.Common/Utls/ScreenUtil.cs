using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace MovieMaker.Common.Utls
{
    public static class ScreenUtil
    {
        /// <summary>
        /// Size in pixels of the screen that shows the window (the primary screen without one):
        /// its working area, or its whole bounds.
        /// </summary>
        public static System.Drawing.Size GetCurrentScreenSize(Window window, bool workingArea)
        {
            Screen screen = window == null ? Screen.PrimaryScreen : Screen.FromHandle(new WindowInteropHelper(window).Handle);
            return workingArea ? screen.WorkingArea.Size : screen.Bounds.Size;
        }
    }
}
