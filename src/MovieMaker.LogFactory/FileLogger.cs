/*
 * Formats each entry as a timestamped line and appends it under a lock to a log file named after
 * the day.
 */
using System;
using System.IO;
using MovieMaker.Common.Utls;
using MovieMaker.LogFactory.ITF;

namespace MovieMaker.LogFactory
{
    /// <summary>
    /// Appends one line per entry to the day's log file in PathUtils.LogPath.
    /// </summary>
    public class FileLogger : ILog
    {
        private readonly object lockObj = new object();

        public void Log(LogType type, string message, Exception ex = null)
        {
            DateTime now = DateTime.Now;
            // When an exception is given, its ToString, including the stack trace, follows the
            // message in the same entry.
            string line = $"{now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {message}{(ex == null ? string.Empty : " " + ex)}{Environment.NewLine}";
            // The lock is per instance, so it serializes writes only among callers sharing this
            // FileLogger.
            lock (lockObj)
            {
                try
                {
                    // Only IOException is swallowed, dropping that entry; other exceptions, such
                    // as UnauthorizedAccessException, reach the caller.
                    File.AppendAllText(Path.Combine(PathUtils.LogPath, $"{now:yyyyMMdd}.log"), line);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
