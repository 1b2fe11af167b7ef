/*
 * Win32 binding for user32 GetCursorPos, which fills a POINT with the cursor's screen coordinates.
 */
using System.Runtime.InteropServices;

namespace MovieMaker.StoryTimeline.TimeLine.DragDrop
{
    public static class Win32
    {
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(ref POINT point);
    }
}
