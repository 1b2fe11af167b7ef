/*
 * Declares the kernel32 SetProcessWorkingSetSize import with int-sized parameters, and offers
 * Collect, which forces a full garbage collection through GC.Collect.
 */
using System;
using System.Runtime.InteropServices;

namespace MovieMaker.StoryTimeline.TimeLine.Helper
{
    public static class DisposeHelper
    {
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern int SetProcessWorkingSetSize(
                    int hProcess,
                    int dwMinimumWorkingSetSize,
                    int dwMaximumWorkingSetSize
        );

        public static void Collect()
        {
            GC.Collect();
        }
    }
}
