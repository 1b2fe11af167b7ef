/*
 * Gives T a single shared instance, built by its parameterless constructor on first access.
 */
using System;

namespace MovieMaker.Common.Base
{
    public class SingletonBase<T> where T : class, new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static T Instance
        {
            get { return instance.Value; }
        }
    }
}
