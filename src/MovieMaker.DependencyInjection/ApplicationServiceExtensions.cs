using System;
using System.Collections.Concurrent;
using System.Windows;

namespace MovieMaker.DependencyInjection
{
    /// <summary>
    /// The services of the application, registered by the start.
    /// </summary>
    public static class ApplicationServiceExtensions
    {
        private static readonly ConcurrentDictionary<Type, object> services = new ConcurrentDictionary<Type, object>();

        public static void AddService<T>(T instance)
        {
            services[typeof(T)] = instance;
        }

        /// <summary>
        /// The registered instance, or default when none is registered.
        /// </summary>
        public static T GetService<T>(this Application app)
        {
            return services.TryGetValue(typeof(T), out object service) ? (T)service : default(T);
        }
    }
}
