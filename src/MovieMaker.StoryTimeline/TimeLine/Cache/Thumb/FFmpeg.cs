/*
 * Grabs a single resized still from a video at a given timeline frame by running the bundled
 * ffmpeg.exe beside the application and waiting for it to finish. One shared ProcessStartInfo is
 * built once when the singleton is created. Each FrameToImage call only swaps its Arguments. Calls
 * are serialized, so only one extraction process runs at a time. If the input file does not exist,
 * nothing is started and no output is written.
 */
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Common.Base;
using MovieMaker.Common.Utls;
using MovieMaker.StoryTimeline.TimeLine.Helper;
using System;
using System.Diagnostics;
using System.IO;

namespace MovieMaker.StoryTimeline.TimeLine.Cache.Thumb
{
    internal class FFmpeg : SingletonBase<FFmpeg>
    {
        #region private memeber
        private string _ffmpegPath;
        private ProcessStartInfo _startInfo;
        /// <summary>
        /// Static lock that serializes FrameToImage, because every call rewrites the Arguments of
        /// the shared _startInfo before starting the process.
        /// </summary>
        private static object _lockObject = new object();
        #endregion

        public FFmpeg()
        {
            _ffmpegPath = Path.Combine(PathUtils.AppPath, "ffmpeg.exe");
            Init();
        }

        private void Init()
        {
            _startInfo = new ProcessStartInfo();
            _startInfo.FileName = _ffmpegPath;
            _startInfo.UseShellExecute = false;
            _startInfo.CreateNoWindow = true;
        }

        public void FrameToImage(string input, int frame, string outputFile)
        {
            if (!File.Exists(input))
            {
                return;
            }

            // The frame is turned into seconds and formatted as h:m:s.mmm; a value of 75.5 seconds
            // becomes "0:1:15.500".
            TimeSpan ts = TimeSpan.FromSeconds(TimeConverter.ConverterToTime(frame));
            string time = string.Format("{0}:{1}:{2}.{3:000}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);
            // Seeks with -ss before -i, keeps one video frame without audio, scales to the
            // thumbnail size, and uses -n so an existing output file is never overwritten.
            string args = string.Format(" -threads 2 -ss {0} -i \"{1}\" -vframes 1 -an -s {2}*{3} -n -f image2 \"{4}\"", time, input, ImageSourceHelper.THUM_IMAGE_WIDTH, ImageSourceHelper.THUM_IMAGE_HEIGHT, outputFile);

            lock (_lockObject)
            {
                _startInfo.Arguments = args;
                Process ffmpeg = Process.Start(_startInfo);
                ffmpeg.WaitForExit();

                if (ffmpeg != null)
                {
                    ProccessUtil.KillProccess(ffmpeg.Handle.ToInt32());
                    ffmpeg.Dispose();
                }
            }
        }
    }
}
