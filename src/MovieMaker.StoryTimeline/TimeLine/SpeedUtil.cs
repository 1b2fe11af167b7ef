/*
 * Maps speed labels such as "2X" to playback multipliers and back, and decides whether a timeline
 * item can take a new speed. GetUpdateSpeed and GetSpeedParam both read one static table that the
 * static constructor fills once. Several methods only forward to UICommon.Unitity.Speed.SpeedUtil.
 * CanExecutedSpeed takes the item's current label from its view model and turns both labels into
 * multipliers through the table. It then checks that the item's span at the new speed still covers
 * the transition frames plus the minimum frame count.
 */
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Models.Interfaces;
using MovieMaker.StoryTimeline.TimeLine.Media;
using MovieMaker.StoryTimeline.TimeLine.Video;
using System.Collections.Generic;

namespace MovieMaker.StoryTimeline.TimeLine
{
    public class SpeedUtil
    {
        /// <summary>
        /// Keys are the speed labels and values their multipliers, with "Normal" standing for 1.
        /// Lookups in both directions depend on each value appearing under one key only.
        /// </summary>
        private static Dictionary<string, double> speedDictionary;
        static SpeedUtil()
        {
            speedDictionary = new Dictionary<string, double>();
            speedDictionary.Add("Normal", 1);
            speedDictionary.Add("0.01X", 0.01);
            speedDictionary.Add("0.05X", 0.05);
            speedDictionary.Add("0.1X", 0.1);
            speedDictionary.Add("0.25X", 0.25);
            speedDictionary.Add("0.5X", 0.5);
            speedDictionary.Add("2X", 2);
            speedDictionary.Add("4X", 4);
            speedDictionary.Add("8X", 8);
            speedDictionary.Add("20X", 20);
            speedDictionary.Add("50X", 50);
        }

        /// <summary>
        /// A label missing from the table falls back to 1. For example, "3X" yields 1, the same as
        /// "Normal".
        /// </summary>
        public static double GetUpdateSpeed(string speedParam)
        {
            double valueParam = 1;
            if (speedDictionary.ContainsKey(speedParam))
            {
                valueParam = speedDictionary[speedParam];
            }
            return valueParam;
        }

        /// <summary>
        /// Reads the first colon-separated field of the resource as a number and returns the table
        /// label with the same value. For example, "-2:..." on a reversed resource trims to "2",
        /// parses to 2 and returns "2X". It returns an empty string when the field does not parse,
        /// has no matching label, or equals 1.
        /// </summary>
        public static string GetSpeedParam(string resource)
        {
            bool isReverse = UICommon.Unitity.Speed.SpeedUtil.GetIsReverse(resource);
            string speedParam = string.Empty;
            var param = resource.Split(':');
            if (param.Length > 0)
            {
                var first = param[0];
                if (isReverse)
                {
                    first = first.TrimStart('-');
                }
                double result;
                // A speed of 1 is skipped, so normal speed gives an empty label rather than
                // "Normal".
                if (double.TryParse(first, out result) && result != 1)
                {
                    foreach (var key in speedDictionary.Keys)
                    {
                        var val = speedDictionary[key];
                        // The values are compared exactly, so "0.25" parsed from text matches the
                        // 0.25 entry, but a value such as 0.3 matches nothing.
                        if (result == val)
                        {
                            speedParam = key;
                            break;
                        }
                    }
                }
            }
            return speedParam;
        }

        public static double GetSpeedValue(string resource)
        {
            return UICommon.Unitity.Speed.SpeedUtil.GetSpeedValue(resource);
        }

        public static void GetWithoutSpeed(double speed, int clipIn, int clipOut, out int srcClipIn, out int srcClipOut)
        {
            UICommon.Unitity.Speed.SpeedUtil.GetWithoutSpeed(speed, clipIn, clipOut, out srcClipIn, out srcClipOut);
        }

        public static bool GetIsReverse(string resource)
        {
           return UICommon.Unitity.Speed.SpeedUtil.GetIsReverse(resource);
        }

        public static int GetApplySpeedMinFPS(double speed, int srcMinFPS)
        {
            return UICommon.Unitity.Speed.SpeedUtil.GetApplySpeedMinFPS(speed, srcMinFPS);
        }

        /// <summary>
        /// Returns false for a null item or sender, or when the requested speed equals the current
        /// one.
        /// </summary>
        public static bool CanExecutedSpeed(ITimeLineItem item, object speedParamSender)
        {
            bool canExec = false;
            if (item == null)
            {
                return canExec;
            }
            if (speedParamSender == null)
            {
                return canExec;
            }

            string speedParam = speedParamSender.ToString();

            double currentSpeedValue = 1;
            int clipIn = 0;
            int clipOut = 0;

            if (item is MediaItem)
            {
                MediaItemViewModule mediaItemViewModule = ((MediaItem)item).DataContext as MediaItemViewModule;
                if (mediaItemViewModule != null)
                {
                    if (!string.IsNullOrEmpty(mediaItemViewModule.SpeedValue))
                    {
                        currentSpeedValue = GetUpdateSpeed(mediaItemViewModule.SpeedValue);
                    }
                }

                // Only media items have transition frames. For video items, clipIn and clipOut
                // stay 0.
                TransitionUtil.GetTransitionFrame((MediaItem)item, ref clipIn, ref clipOut);
            }
            else if (item is VideoItem)
            {
                VideoViewModel vm = ((VideoItem)item).DataContext as VideoViewModel;
                if (vm != null)
                {
                    if (!string.IsNullOrEmpty(vm.SpeedValue))
                    {
                        currentSpeedValue = GetUpdateSpeed(vm.SpeedValue);
                    }
                }
            }

            // An unrecognised sender string becomes 1.
            double itemSpeed = GetUpdateSpeed(speedParam);

            if (itemSpeed == currentSpeedValue)
            {
                return canExec;
            }

            double srcTickCount = item.StartTick - clipIn;
            // The cast truncates EndTick to a whole tick before clipOut is added.
            double dstTickCount = (int)item.EndTick + clipOut;

            double srcTick = srcTickCount * currentSpeedValue;

            double dstTick = dstTickCount * currentSpeedValue;

            // Worked example: StartTick 100, EndTick 300, no transitions, current speed 1 and
            // request "2X". Then (300 - 100) * 1 / 2 = 100, which must be at least 0 + 0 +
            // TimeConverter.GetMinFPS().
            if (((dstTick - srcTick) / itemSpeed) >= (clipIn + clipOut + TimeConverter.GetMinFPS()))
            {
                canExec = true;
            }

            return canExec;
        }
    }
}
