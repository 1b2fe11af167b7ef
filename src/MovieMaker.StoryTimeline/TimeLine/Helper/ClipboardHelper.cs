/*
 * Keeps one clipboard value in memory under a single fixed key, with a lazily created shared
 * Instance. SetData stores whatever DeepCopyByBinary returns and hands back that same stored
 * object. The typed GetData passes the stored value through DeepCopy<T>, while the untyped GetData
 * returns the stored object itself.
 */
using MovieMaker.Common.Extensions;
using System.Collections.Generic;

namespace MovieMaker.StoryTimeline.TimeLine.Helper
{
    public class ClipboardHelper
    {
        private static readonly object lockObj = new object();

        private static ClipboardHelper instance = null;

        public static ClipboardHelper Instance
        {
            get
            {
                // The lock ensures only one Instance is created, even when several threads read
                // the property for the first time at once.
                lock (lockObj)
                {
                    if (instance == null)
                        instance = new ClipboardHelper();
                    return instance;
                }
            }
        }

        private const string DefaultKeyName = "DefaultKeyName";
        private readonly Dictionary<string, object> clipboardDict;

        public ClipboardHelper()
        {
            clipboardDict = new Dictionary<string, object>();
        }

        public T SetData<T>(T data)
        {
            T tempData = data.DeepCopyByBinary();
            // Only this one key is ever written, so each SetData replaces the previous content.
            clipboardDict[DefaultKeyName] = tempData;

            return tempData;
        }

        public T GetData<T>()
        {
            // An empty clipboard yields default(T): null for reference types and zero-like values
            // for value types.
            if (!clipboardDict.TryGetValue(DefaultKeyName, out var data))
                return default(T);

            return data.DeepCopy<T>();
        }

        public object GetData()
        {
            if (!clipboardDict.TryGetValue(DefaultKeyName, out var data))
                return null;

            return data;
        }

        private void RemoveAtKey(string keyName)
        {
            if (!clipboardDict.ContainsKey(keyName))
                return;

            clipboardDict.Remove(keyName);
        }

        public void Clear() => clipboardDict.Clear();
    }
}
