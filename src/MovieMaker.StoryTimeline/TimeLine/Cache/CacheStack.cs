/*
 * Runs an action on only the newest pushed item, at most once per timer interval (100 ms by
 * default) and never two runs at once. Push replaces whatever is waiting; the timer's Elapsed
 * handler takes the waiting item, empties the stack and runs the action, and isComplete makes
 * ticks that arrive during a run skip.
 */
using System;
using System.Collections.Concurrent;
using System.Timers;

namespace MovieMaker.StoryTimeline.TimeLine.Cache
{
    public class CacheStack<T>
    {
        private ConcurrentStack<T> cache;
        private Action<T> action;
        private Timer timer;
        public CacheStack(Action<T> action):this(action,100)
        {

        }
        volatile bool isComplete = true;
        public CacheStack(Action<T> action, double sleep)
        {
            this.action = action;
            cache = new ConcurrentStack<T>();
            timer = new Timer();
            timer.Interval = sleep;
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            T item = default(T);
            lock (cache)
            {
                if (!isComplete || !cache.TryPeek(out item))
                {
                    return;
                }
                // Items pushed while the action runs wait for the first tick after it finishes.
                cache.Clear();
                isComplete = false;
            }
            try
            {
                if (action != null)
                {
                    action.Invoke(item);
                }
            }
            finally
            {
                isComplete = true;
            }
        }

        public void Push(T item)
        {
            lock (cache)
            {
                cache.Clear();
                cache.Push(item);
            }
        }
    }
}
