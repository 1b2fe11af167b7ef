/*
 * Tells whether a material's preview file has an audio stream by running ffmpeg on it and caching
 * the answer per path for the life of the process.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using MovieMaker.Common.Utls;
using MovieMaker.Models;

namespace MovieMaker.Infrastructure.Helpers
{
    public static class MediaInfoHelper
    {
        /// <summary>
        /// Entries are only added, never removed here, so a file replaced at the same path keeps
        /// its first answer.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> containAudio = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// Whether the material's preview file has an audio stream (asks ffmpeg once per file).
        /// </summary>
        public static bool ContainAudio(MaterialModel model)
        {
            string file = model?.PreviewPath;
            // Missing files return false without being cached, so a file that appears later is
            // still probed.
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return false;
            }
            return containAudio.GetOrAdd(file, f =>
            {
                try
                {
                    using (Process process = ProccessUtil.StartFFmpeg($"-hide_banner -nostdin -i \"{f}\""))
                    {
                        // ffmpeg writes stream info to stderr; reading all of it before
                        // WaitForExit keeps a full pipe from blocking the process.
                        string info = process.StandardError.ReadToEnd();
                        process.WaitForExit();
                        return info.Contains("Audio:");
                    }
                }
                catch (Exception)
                {
                    // A failure to start or read ffmpeg is cached as false for that path.
                    return false;
                }
            });
        }
    }
}
