using System;

namespace MovieMaker.Infrastructure.Helpers
{
    /// <summary>
    /// Times are integer frames at FPS frames per second. On the timeline UnitSize pixels show
    /// MIN_TICK frames (one second), so pixels = frames × UnitSize / MIN_TICK.
    /// Lengths: GetFPSLength(Out - In) = Out - In + 1 (Out inclusive); GetOut(length) = length - 1.
    /// </summary>
    public static class TimeConverter
    {
        private const int FPS = 25;
        private const int MIN_TICK = FPS;
        private const int MIN_FPS = 5;

        /// <summary>
        /// An unbounded time (double.MaxValue) gives the largest finite distance, never infinity.
        /// </summary>
        public static double ConvertToDistance(double time, double unitSize)
        {
            return Math.Min(time * unitSize / MIN_TICK, double.MaxValue);
        }

        public static double ConvertFromDistance(double distance, double unitSize)
        {
            return distance * MIN_TICK / unitSize;
        }

        /// <summary>
        /// "hh:mm:ss:ff"
        /// </summary>
        public static string ConvertToString(double frames)
        {
            int total = (int)Math.Round(frames);
            TimeSpan time = TimeSpan.FromSeconds(total / FPS);
            return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}:{total % FPS:00}";
        }

        public static int ConverterToFrame(double seconds)
        {
            return (int)Math.Round(seconds * FPS);
        }

        public static double ConverterToTime(int frame)
        {
            return (double)frame / FPS;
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
            return MIN_FPS;
        }

        /// <summary>
        /// The frames that UnitSize pixels show.
        /// </summary>
        public static int GetMinTick()
        {
            return MIN_TICK;
        }
    }
}
