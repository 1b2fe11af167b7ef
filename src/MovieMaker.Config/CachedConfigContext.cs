using System;
using System.Collections.Concurrent;

namespace MovieMaker.Config
{
    /// <summary>
    /// Settings of type T: one instance of each, with its defaults.
    /// </summary>
    public class CachedConfigContext
    {
        private readonly ConcurrentDictionary<Type, object> configs = new ConcurrentDictionary<Type, object>();

        public static CachedConfigContext Current { get; } = new CachedConfigContext();

        public T Get<T>() where T : class, new()
        {
            return (T)configs.GetOrAdd(typeof(T), type => new T());
        }
    }
}
