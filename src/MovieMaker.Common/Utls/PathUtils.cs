/*
 * Resolves the program folder and a set of per-user folders. Each folder property joins a fixed
 * name to a MovieMaker folder under roaming application data. For example, MediaCachePath gives
 * <ApplicationData>\MovieMaker\MediaCache, which exists once the getter returns.
 */
using System;
using System.IO;

namespace MovieMaker.Common.Utls
{
    /// <summary>
    /// AppPath is the program folder (ffmpeg.exe ships beside the program); the others are folders
    /// under the user's app-data folder, created when read.
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// Computed once, when the class is first used.
        /// </summary>
        private static readonly string DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MovieMaker");

        public static string AppPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string TempFilesCachPath
        {
            get { return GetFolder("TempFiles"); }
        }

        public static string MediaCachePath
        {
            get { return GetFolder("MediaCache"); }
        }

        public static string MusicAppPath
        {
            get { return GetFolder("Music"); }
        }

        public static string TimeLineCachePath
        {
            get { return GetFolder("TimeLineCache"); }
        }

        public static string AudioCachePath
        {
            get { return GetFolder("AudioCache"); }
        }

        public static string AudioImageCachePath
        {
            get { return GetFolder("AudioImageCache"); }
        }

        public static string LogPath
        {
            get { return GetFolder("Logs"); }
        }

        private static string GetFolder(string name)
        {
            string path = Path.Combine(DataPath, name);
            // CreateDirectory does nothing for an existing folder, so each read touches the disk
            // but never fails on a folder that already exists.
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
