using System;
using System.Collections.Concurrent;
using System.IO;
using MovieMaker.Common.Utls;
using Newtonsoft.Json;

namespace MovieMaker.Config
{
    /// <summary>
    /// Settings of type T, read once from Config/&lt;T&gt;.json in the program folder if present, else the defaults.
    /// </summary>
    public class CachedConfigContext
    {
        private readonly ConcurrentDictionary<Type, object> m_configs = new ConcurrentDictionary<Type, object>();

        public static CachedConfigContext Current { get; } = new CachedConfigContext();

        public T Get<T>() where T : class, new()
        {
            return (T)m_configs.GetOrAdd(typeof(T), type =>
            {
                string file = Path.Combine(PathUtils.AppPath, "Config", type.Name + ".json");
                return (File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : null) ?? new T();
            });
        }
    }
}
