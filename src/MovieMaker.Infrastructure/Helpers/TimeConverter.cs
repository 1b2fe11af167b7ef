using System;

namespace MovieMaker.Infrastructure.Helpers
{
    /// <summary>
    /// Times are integer frames at Fps frames per second. On the timeline UnitSize pixels show
    /// MinTick frames (one second), so pixels = frames × UnitSize / MinTick.
    /// Lengths: GetFPSLength(Out - In) = Out - In + 1 (Out inclusive); GetOut(length) = length - 1.
    /// </summary>
    public static class TimeConverter
    {
        private const int Fps = 25;
        private const int MinTick = Fps;
        private const int MinFps = 5;

        public static double ConvertToDistance(double time, double unitSize)
        {
            return time * unitSize / MinTick;
        }

        public static double ConvertFromDistance(double distance, double unitSize)
        {
            return distance * MinTick / unitSize;
        }

        /// <summary>
        /// "hh:mm:ss:ff"
        /// </summary>
        public static string ConvertToString(double frames)
        {
            int total = (int)Math.Round(frames);
            TimeSpan time = TimeSpan.FromSeconds(total / Fps);
            return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}:{total % Fps:00}";
        }

        public static int ConverterToFrame(double seconds)
        {
            return (int)Math.Round(seconds * Fps);
        }

        public static double ConverterToTime(int frame)
        {
            return (double)frame / Fps;
        }

        public static int GetFPSLength(int frames)
        {
            return frames + 1;
        }

        public static int GetOut(int length)
        {
            return length - 1;
        }

        /// <summary>
        /// The shortest length of a clip, in frames.
        /// </summary>
        public static int GetMinFPS()
        {
            return MinFps;
        }

        /// <summary>
        /// The frames that UnitSize pixels show.
        /// </summary>
        public static int GetMinTick()
        {
            return MinTick;
        }
    }
}
