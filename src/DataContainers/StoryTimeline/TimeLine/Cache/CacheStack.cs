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
        bool isComplete = true;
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
            if (isComplete && cache.TryPeek(out item))
            {
                cache.Clear();
                if (action != null)
                {
                    isComplete = false;
                    action.Invoke(item);
                    isComplete = true;
                }
            }
        }

        public void Push(T item)
        {
            cache.Clear();
            cache.Push(item);
        }
    }
}
