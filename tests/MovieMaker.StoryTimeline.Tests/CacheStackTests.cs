/*
 * Checks the debounce of CacheStack: values pushed within the delay collapse into one call of the
 * action with the last value, and a throwing action does not stop later values from being handed
 * on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MovieMaker.StoryTimeline.TimeLine.Cache;
using Xunit;

namespace MovieMaker.StoryTimeline.Tests
{
    public class CacheStackTests
    {
        [Fact]
        public void ZoomDebounceHandsOnlyTheLastValuePushedWithinTheDelay()
        {
            var seen = new List<double>();
            var done = new ManualResetEventSlim();
            // The action records each value under a lock and signals; a 200 ms delay covers all
            // three pushes below.
            var stack = new CacheStack<double>(v => { lock (seen) seen.Add(v); done.Set(); }, 200);
            stack.Push(1.0);
            stack.Push(1.5);
            stack.Push(2.0);
            Assert.True(done.Wait(5000));
            // Waits past the first hand-off so that any late second call would show up in the
            // list.
            Thread.Sleep(500);
            lock (seen) Assert.Equal(new[] { 2.0 }, seen);
        }

        [Fact]
        public void AValueIsStillHandedOnAfterTheActionThrew()
        {
            var done = new ManualResetEventSlim();
            var stack = new CacheStack<double>(v => { if (v == 1.0) throw new InvalidOperationException(); done.Set(); }, 50);
            stack.Push(1.0);
            // 300 ms is well over the 50 ms delay, so 1.0 is handed on and throws before 2.0 is
            // pushed.
            Thread.Sleep(300);
            stack.Push(2.0);
            Assert.True(done.Wait(5000));
        }
    }
}
