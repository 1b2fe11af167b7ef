/*
 * Decides where a text or animation item goes on the text tracks at a frame position.
 * GetAddTextPanel tries each track in order and takes the first with enough free room, while
 * GetDragAddTextPanel checks one given track and shortens the item to fit. Both read a track's
 * TimeLineItemControl children sorted by StartTime and measure room with GetFreeLength, all in
 * frames.
 */
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.StoryTimeline.TimeLine;
using MovieMaker.StoryTimeline.TimeLine.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MovieMaker.StoryTimeline.Unitity
{
    /// <summary>
    /// 文字/动画添加到文字轨道的规则: 轨道, 开始时间和长度
    /// </summary>
    internal static class TextAndElementsRuleUtil
    {
        /// <summary>
        /// 文字的默认长度(秒)
        /// </summary>
        private const double DEFAULT_TEXT_SECONDS = 5;

        /// <summary>
        /// 拖拽添加到指定轨道(null为新轨道)的startTime处: 不能落在已有元素上, 长度截到下一个元素之前
        /// </summary>
        public static bool GetDragAddTextPanel(TimeLinePanel timeLinePanel, TextPanel textPanel, ref int startTime, out List<TimeLineItemControl> positions, out List<TimeLineItemControl> contents, ref int duration)
        {
            if (duration <= 0)
            {
                // Any non-positive duration here becomes the default, whatever the item type.
                duration = GetDefaultTextLength();
            }
            double time = startTime;
            contents = GetItems(textPanel);
            // An item covers [StartTime, StartTime + Duration): start 100 with duration 50 covers
            // 100 to 149, so startTime 150 is free; the covering items go out as positions.
            positions = contents.Where(t => t.StartTime <= time && time < t.StartTime + t.Duration).ToList();
            if (positions.Count > 0)
            {
                return false;
            }
            // E.g. startTime 100 with the next item at 160 cuts a 125-frame text to 60; with no
            // later item the gap is double.MaxValue and duration stays.
            duration = (int)Math.Min(duration, GetFreeLength(contents, startTime));
            return true;
        }

        /// <summary>
        /// 在startTime(播放线)处找第一条放得下的文字轨道; 都放不下时返回null, 即新建轨道
        /// </summary>
        public static TextPanel GetAddTextPanel(TimeLinePanel timeLinePanel, TimeLineItemType itemType, ref int startTime, out TimeLineItemControl position, out List<TimeLineItemControl> contents, ref int duration)
        {
            // Only Text gets a default here; with a duration of 0 or less the first track always
            // passes, since the free length is never negative.
            if (itemType == TimeLineItemType.Text && duration <= 0)
            {
                duration = GetDefaultTextLength();
            }
            double time = startTime;
            foreach (TextPanel textPanel in timeLinePanel.GetTextPanel())
            {
                var items = GetItems(textPanel);
                if (GetFreeLength(items, startTime) >= duration)
                {
                    contents = items;
                    // The nearest item after startTime, which the new item must end before, or
                    // null when none follows.
                    position = items.FirstOrDefault(t => t.StartTime > time);
                    return textPanel;
                }
            }
            // Neither position nor contents is left unassigned, as out parameters require.
            position = null;
            contents = new List<TimeLineItemControl>();
            return null;
        }

        private static int GetDefaultTextLength()
        {
            // 5 seconds × 25 fps = 125 frames.
            return TimeConverter.ConverterToFrame(DEFAULT_TEXT_SECONDS);
        }

        private static List<TimeLineItemControl> GetItems(TextPanel textPanel)
        {
            if (textPanel == null)
            {
                return new List<TimeLineItemControl>();
            }
            // Sorted so that FirstOrDefault in GetAddTextPanel finds the nearest following item.
            return textPanel.Children.OfType<TimeLineItemControl>().OrderBy(t => t.StartTime).ToList();
        }

        /// <summary>
        /// 从startTime到下一个元素的空闲长度, 落在元素上为0
        /// </summary>
        private static double GetFreeLength(List<TimeLineItemControl> items, int startTime)
        {
            // double.MaxValue is returned when no item starts after startTime.
            double free = double.MaxValue;
            foreach (var item in items)
            {
                if (item.StartTime <= startTime && startTime < item.StartTime + item.Duration)
                {
                    // Landing inside an item ends the search at once with no room.
                    return 0;
                }
                if (item.StartTime > startTime)
                {
                    free = Math.Min(free, item.StartTime - startTime);
                }
            }
            return free;
        }
    }
}
