/*
 * Deep copies an object graph by serialising it with BinaryFormatter into memory and reading it
 * back, so the copy shares no references with the source. Any type in the graph that is not
 * serialisable makes Serialize throw.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace MovieMaker.Common.Extensions
{
    public static class DeepCopyExtensions
    {
        /// <summary>
        /// A copy by binary serialisation: the object graph must be [Serializable].
        /// </summary>
        public static T DeepCopyByBinary<T>(this T obj)
        {
            if (obj == null)
            {
                return obj;
            }
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                // Rewinds the stream, because Deserialize reads from the current position, which
                // is the end after writing.
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        public static T DeepCopy<T>(this object obj)
        {
            // Null gives default(T). Otherwise the copy is cast to T, and an object that is not a
            // T throws InvalidCastException.
            return obj == null ? default(T) : (T)obj.DeepCopyByBinary();
        }
    }
}
