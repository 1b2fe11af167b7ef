using System;

namespace MovieMaker.UICommon.Unitity.Speed
{
    /// <summary>
    /// Reads a clip resource "[-]speed:path" (a leading '-' = reversed) and converts frames by speed:
    /// source frame = timeline frame × speed.
    /// </summary>
    public static class SpeedUtil
    {
        public static bool GetIsReverse(string resource)
        {
            return TryGetSpeed(resource, out _) && resource.StartsWith("-");
        }

        public static double GetSpeedValue(string resource)
        {
            // Missing, unparsable or zero speed gives 1. The sign only marks reverse, so "-2:a"
            // gives 2.
            return TryGetSpeed(resource, out double speed) && speed != 0 ? Math.Abs(speed) : 1;
        }

        public static void GetWithoutSpeed(double speed, int clipIn, int clipOut, out int srcClipIn, out int srcClipOut)
        {
            srcClipIn = (int)(clipIn * speed);
            srcClipOut = (int)(clipOut * speed);
        }

        /// <summary>
        /// The timeline frames that srcMinFPS source frames take at the speed.
        /// </summary>
        public static int GetApplySpeedMinFPS(double speed, int srcMinFPS)
        {
            // Rounds up so every source frame fits: 5 source frames at speed 2 take 3 timeline
            // frames. A speed of zero or below returns srcMinFPS unchanged.
            return speed > 0 ? (int)Math.Ceiling(srcMinFPS / speed) : srcMinFPS;
        }

        private static bool TryGetSpeed(string resource, out double speed)
        {
            speed = 1;
            int index = resource?.IndexOf(':') ?? -1;
            return index > 0 && double.TryParse(resource.Substring(0, index), out speed);
        }
    }
}
