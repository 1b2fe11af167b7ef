/*
 * Represents an animation clip on the text track of the timeline, built from an AddClipContent and
 * placed against the main-track media item found at its start time. CreateControl sets the tick
 * range from the clip's In and Out frames, and RefreshLocation later links the item to its media
 * item and works out its canvas left and width through the TimeLinePanel. Dragging an edge goes
 * through CalculateTime, which holds the new edge x between text-effect media boundaries (widened
 * by neighbouring transitions) and sibling items on the same TextPanel, then turns it into a time
 * delta. Trim sends the change as left or right frames to ApiClient.AnimationTrim, while
 * TrimReleationItem changes ticks locally when a related item is trimmed.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MovieMaker.StoryTimeline.TimeLine.Helper;
using MovieMaker.StoryTimeline.TimeLine.Interface;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.JsonModels;
using MovieMaker.StoryTimeline.TimeLine.Media;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Bll.UndoRedo;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.DependencyInjection;

namespace MovieMaker.StoryTimeline.TimeLine.Text
{

    [TemplatePart(Name = "PART_DragThumb", Type = typeof(MovieMaker.StoryTimeline.TimeLine.DragDrop.DragThumbBase))]
    [TemplatePart(Name = "PART_ResizeDecorator", Type = typeof(System.Windows.Controls.Control))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(System.Windows.Controls.ContentPresenter))]
    public class AnimationItem : TimeLineItemControl,ITrimReleation
    {
        /// <summary>
        /// Resolved from the application's service provider in the constructor; it stays null when
        /// the control runs in the designer.
        /// </summary>
        private IUserOperateData m_userOperateData;
        public AnimationItem()
            : base(TimeLineItemType.Animation)
        {
            this.VerticalAlignment = VerticalAlignment.Center;
            // In the designer there is no running application to resolve services from, so
            // construction stops after alignment is set.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            m_userOperateData = Application.Current.GetService<IUserOperateData>();
        }

        /// <summary>
        /// StartTick is the clip's In frame, and EndTick and Duration add the In-to-Out span passed
        /// through TimeConverter.GetFPSLength. For example, In "10" and Out "40" give a raw span of
        /// 30, which is then converted. int.Parse throws if In or Out is not an integer string.
        /// Maximum is unbounded, so growing the right edge in TrimSizeReleation is never capped.
        /// </summary>
        internal static AnimationItem CreateControl(AddClipContent clipContent, double unitSize)
        {
            var item = new AnimationItem
            {
                StartTime = clipContent.BeginTime,
                Maximum = double.MaxValue,
                StartTick = int.Parse(clipContent.In)
            };
            int duration = TimeConverter.GetFPSLength(int.Parse(clipContent.Out) - int.Parse(clipContent.In));
            item.EndTick = item.StartTick + duration;
            item.Duration = duration;
            item.Title = clipContent.RawModel.DisplayName;
            // RefreshLocation reads Tag back as AddClipContent, so Tag must keep the clip content.
            item.Tag = clipContent;
            item.UnitSize = unitSize;
            return item;
        }

        /// <summary>
        /// Tag must hold an AddClipContent. When no media item covers the clip's BeginTime, the
        /// method returns early and the item keeps its previous time, parent and position.
        /// </summary>
        internal void RefreshLocation(TimeLinePanel in_timeLinePanel)
        {
            var item = this;
            var sub = item.Tag as AddClipContent;

            //根据起始进度获取对应的主媒体
            var media = in_timeLinePanel.GetMediaItemByTime(sub.BeginTime);
            if (media == null)
            {
                return;
            }
            item.StartTime = sub.BeginTime;
            item.Duration = sub.Duration;
            item.ParentID = media.ID;

            // 配音前方是否有空白
            double leftBlankTime = sub.BeginTime - media.StartTime;

            // Offset is the gap between the clip start and its media item's start, truncated to
            // int. For example, BeginTime 12.5 and a media start of 10 give 2.
            item.Offset = (int)Math.Max(item.StartTime - media.StartTime, leftBlankTime);

            //计算绘制坐标
            double left = item.Left;
            // CalcuateLocation turns StartTime into a canvas x and writes it back through ref.
            // PlaceOnCanvas must run after it so the width matches the new StartTime and Duration.
            in_timeLinePanel.CalcuateLocation(item.StartTime, ref left, false);
            item.Left = left;
            item.PlaceOnCanvas();
        }

        /// <summary>
        /// Only the width is set here; Left is set by RefreshLocation. A negative computed width
        /// leaves the current Width as it is.
        /// </summary>
        internal override void PlaceOnCanvas()
        {
            double width = this.CalculateWidth();
            if (width >= 0)
            {
                this.Width = width;
            }
        }

        /// <summary>
        /// When the item sits inside a TimeLineItemPanel, the width comes from the owning
        /// TimeLinePanel for StartTime and Duration. Otherwise the base calculation is used.
        /// </summary>
        protected override double CalculateWidth()
        {
            var timeLinePanel = VisualHelper.FindVisualParent<TimeLineItemPanel>(this);
            if (timeLinePanel != null)
            {
                return timeLinePanel.GetTimeLinePanel().CalcuateWidth(this.StartTime, this.Duration);
            }
            else
            {
                return base.CalculateWidth();
            }
        }

        /// <summary>
        /// Animation items can always be edited.
        /// </summary>
        protected override void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        protected override void Edit(object sender, ExecutedRoutedEventArgs e)
        {
            base.Edit(sender, e);
        }

        /// <summary>
        /// The trim is applied right away through DoTrim, and the returned list is empty. The cast
        /// truncates fractional pixels, so a change of 3.7 becomes 3.
        /// </summary>
        protected override List<IExecuteCommand> Trim(TimeLinePanel design, HorizontalAlignment alignment, double changed)
        {
            List<IExecuteCommand> commands = new List<IExecuteCommand>();

            DoTrim(alignment, (int)changed);
            return commands;
        }

        /// <summary>
        /// pixChanged must be supplied because .Value is read. The frame delta goes to one side
        /// only and the other stays 0. Any alignment other than Left is treated as the right edge.
        /// </summary>
        private void DoTrim(HorizontalAlignment horizontalAlignment, int? pixChanged = null, int? timeChanged = null)
        {
            int totalFrame = GetChangedTime(horizontalAlignment, pixChanged.Value);
            int leftFrame = 0;
            int rightFrame = 0;
            if (horizontalAlignment == HorizontalAlignment.Left)
            {
                leftFrame = totalFrame;
            }
            else
            {
                rightFrame = totalFrame;
            }

            ApiClient.AnimationTrim(this, leftFrame, rightFrame);
        }

        /// <summary>
        /// changed is a time value. It is turned into a pixel distance with this item's UnitSize,
        /// and TrimSizeReleation converts it back to ticks with the same UnitSize.
        /// </summary>
        public void TrimReleationItem(HorizontalAlignment alignment, double changed)
        {
            double changeDistance = TimeConverter.ConvertToDistance(changed, this.UnitSize);
            TrimSizeReleation(alignment, changeDistance);
        }

        /// <summary>
        /// Changes only the local ticks and makes no ApiClient call. Left edge: a positive change
        /// moves the start later but keeps it at least minDuration (0.1) before EndTick, and a
        /// negative change moves it earlier, clamped at 0. Right edge: a positive change extends
        /// the end up to Maximum, and a negative change shrinks it but keeps EndTick at least
        /// StartTick + 0.1. Center and Stretch do nothing.
        /// </summary>
        private void TrimSizeReleation(HorizontalAlignment alignment, double changed)
        {
            var minDuration = 0.1;
            switch (alignment)
            {
                case HorizontalAlignment.Left:
                    if (changed > 0)
                    {
                        var t = TimeConverter.ConvertFromDistance(changed, UnitSize);
                        // Example: StartTick 100, EndTick 150 and t 60 give min(160, 149.9) =
                        // 149.9, so Duration becomes max(0.1, 0.1) = 0.1.
                        StartTick = Math.Min(StartTick + t, EndTick - minDuration);
                        Duration = Math.Max(EndTick - StartTick, minDuration);
                    }
                    else
                    {
                        var t = TimeConverter.ConvertFromDistance(-changed, UnitSize);
                        var tick = StartTick - t;
                        StartTick = Math.Max(tick, 0);
                        Duration = EndTick - StartTick;
                    }
                    break;
                case HorizontalAlignment.Right:
                    if (changed > 0)
                    {
                        var t = TimeConverter.ConvertFromDistance(changed, UnitSize);
                        EndTick = Math.Min(EndTick + t, this.Maximum);
                        Duration = EndTick - StartTick;
                    }
                    else
                    {
                        var t = TimeConverter.ConvertFromDistance(-changed, UnitSize);
                        EndTick = Math.Max(EndTick - t, StartTick + minDuration);
                        Duration = EndTick - StartTick;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Projects the dragged edge to a proposed x: Left + Width + changed for the right edge,
        /// Left + changed for the left. This x is held back by GetRightPosition when changed &gt;
        /// 0, or by GetLeftPositon otherwise. The panel then turns it into a time, and the method
        /// returns its difference from the current edge time, truncated to int. It returns 0 when
        /// there is no TimeLinePanel ancestor.
        /// </summary>
        protected override int CalculateTime(HorizontalAlignment alignment, double changed)
        {
            double newChangedPosition = 0;

            if (alignment == HorizontalAlignment.Right)
            {
                newChangedPosition = this.Left + this.Width + changed;
            }
            else
            {
                newChangedPosition = this.Left + changed;
            }
            TimeLinePanel panel = VisualHelper.FindVisualParent<TimeLinePanel>(this);
            int timeChanged = 0;
            if (panel != null)
            {
                double time = 0;

                // 根据将要修改的结束时间，动态判断媒资宽度，实时设置media宽度
                if (changed > 0)
                {
                    // The current edge x acts as the fixed bound of the search, and
                    // newChangedPosition is the proposed x that may be pulled back.
                    double end = alignment == HorizontalAlignment.Left ? Left : Left + Width;
                    GetRightPosition(panel, end, ref newChangedPosition);
                }
                else
                {
                    double left = alignment == HorizontalAlignment.Left ? Left : Left + Width;
                    GetLeftPositon(panel, left, ref newChangedPosition);
                }

                panel.CalcuateStartTime(newChangedPosition, ref time);
                if (alignment == HorizontalAlignment.Right)
                {
                    // For the right edge, the delta is measured from StartTime + Duration. A
                    // rightward drag never gives a negative result: if clamping moves the x back
                    // to a time of 8 against a current end of 10, the -2 becomes 0.
                    timeChanged = (int)(time - (this.StartTime + this.Duration));
                    if (changed >= 0 && timeChanged < 0)
                    {
                        timeChanged = 0;
                    }
                }
                else
                {
                    // For the left edge, the delta is measured from StartTime and may be negative
                    // when the start moves earlier.
                    timeChanged = (int)(time - this.StartTime);
                }
            }
            return timeChanged;
        }

        /// <summary>
        /// Leftward clamp: left is the current edge x, and end holds the proposed x, which may be
        /// pushed back to the right. Each text-effect media item with ContainElement has its span
        /// widened by the preceding transition's Out distance and the following transition's In
        /// distance. When end falls inside that span, or the span starts between end and left, end
        /// snaps to a boundary and the scan stops.
        /// </summary>
        private void GetLeftPositon(TimeLinePanel timeLinePanel, double left, ref double end)
        {
            double originalEnd = end;
            double originalLeft = left;
            MediaPanel media = timeLinePanel.GetMediaPanel();

            // Scanning from the last child to the first means the rightmost matching media item is
            // checked first.
            foreach (object item in media.Children.Cast<object>().Reverse())
            {
                if (item is MediaItem mediaItem && mediaItem.ContainElement && mediaItem.IsTextEffect)
                {
                    double mediaItemLeft = mediaItem.Left;
                    double mediaItemRight = mediaItem.Left + mediaItem.Width;
                    int mediaIndex = media.Children.IndexOf(mediaItem);

                    // 前面如果有转场
                    if (mediaIndex > 0)
                    {
                        if (media.Children[mediaIndex - 1] is TransitionItem)
                        {
                            var t = media.Children[mediaIndex - 1] as TransitionItem;
                            if (t.ContainElement)
                            {
                                AddTransitionContent content = t.Tag as AddTransitionContent;

                                // Tag must be an AddTransitionContent, and int.Parse throws if Out
                                // is not an integer string.
                                int outFrame = int.Parse(content.Out);
                                if (outFrame > 0)
                                {
                                    mediaItemLeft = mediaItemLeft - TimeConverter.ConvertToDistance(outFrame, t.UnitSize);
                                }
                            }
                        }
                    }
                    // 后面如果有转场
                    if (mediaIndex + 1 < media.Children.Count)
                    {
                        if (media.Children[mediaIndex + 1] is TransitionItem)
                        {
                            var t = media.Children[mediaIndex + 1] as TransitionItem;
                            if (t.ContainElement)
                            {
                                AddTransitionContent content = t.Tag as AddTransitionContent;

                                int inFrame = int.Parse(content.In);
                                if (inFrame > 0)
                                {
                                    mediaItemRight = mediaItemRight + TimeConverter.ConvertToDistance(inFrame, t.UnitSize);
                                }
                            }
                        }
                    }

                    // Either the proposed x lies strictly inside the widened span, or the span's
                    // left side lies between the proposed x and the current edge, meaning the drag
                    // would cross into it.
                    if ((originalEnd > mediaItemLeft && originalEnd < mediaItemRight) || (originalEnd < mediaItemLeft && mediaItemLeft < originalLeft))
                    {
                        // 当前是转场则直接返回
                        if (mediaIndex + 1 < media.Children.Count && media.Children[mediaIndex + 1] is TransitionItem t && t.ContainElement)
                        {
                            // The limit becomes the right side of the following transition, pulled
                            // back by its Out distance.
                            end = t.Left + t.Width;

                            AddTransitionContent content = t.Tag as AddTransitionContent;

                            int outFrame = int.Parse(content.Out);
                            if (outFrame > 0)
                            {
                                end = end - TimeConverter.ConvertToDistance(outFrame, t.UnitSize);
                            }
                            break;
                        }
                        // When no contained transition follows, the child two positions later sets
                        // the limit at its Left, but only if it is a MediaItem with
                        // ContainElement. Otherwise the scan goes on.
                        if (mediaIndex + 2 < media.Children.Count)
                        {
                            // 当前不是转场则找到下一个media直接返回
                            if (media.Children[mediaIndex + 2] is MediaItem)
                            {
                                var m = media.Children[mediaIndex + 2] as MediaItem;
                                // 如果下一个media包含显示时间
                                if (m.ContainElement)
                                {
                                    end = m.Left;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Earlier siblings on the same TextPanel are checked from nearest to farthest. The
            // first one whose span holds end, or which starts between end and the current edge,
            // moves end to its right edge. This item must sit in a TextPanel.
            var effectPanel = VisualHelper.FindVisualParent<TextPanel>(this);
            int index = effectPanel.Children.IndexOf(this);
            for (int i = index - 1; i >= 0; i--)
            {
                TimeLineItemControl itemControl = effectPanel.Children[i] as TimeLineItemControl;
                if (itemControl != null)
                {
                    if ((end >= itemControl.Left && end <= (itemControl.Left + itemControl.Width)) ||
                        (end <= itemControl.Left && itemControl.Left <= left))
                    {
                        end = itemControl.Left + itemControl.Width;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rightward clamp, mirroring GetLeftPositon. Here left is the current edge x and end is
        /// the proposed x, which may be pulled back. Media children are scanned first to last with
        /// the same widened spans. On a hit, end snaps to the preceding transition's Left plus its
        /// In distance, or else to the right edge of a contained MediaItem two positions before.
        /// </summary>
        private void GetRightPosition(TimeLinePanel timeLinePanel, double left, ref double end)
        {
            MediaPanel media = timeLinePanel.GetMediaPanel();
            foreach (object item in media.Children)
            {
                if (item is MediaItem mediaItem && mediaItem.ContainElement && mediaItem.IsTextEffect)
                {
                    double mediaItemLeft = mediaItem.Left;
                    double mediaItemRight = mediaItem.Left + mediaItem.Width;
                    int mediaIndex = media.Children.IndexOf(mediaItem);

                    // 前面如果有转场
                    if (mediaIndex > 0)
                    {
                        if (media.Children[mediaIndex - 1] is TransitionItem)
                        {
                            var t = media.Children[mediaIndex - 1] as TransitionItem;
                            if (t.ContainElement)
                            {
                                AddTransitionContent content = t.Tag as AddTransitionContent;

                                int outFrame = int.Parse(content.Out);
                                if (outFrame > 0)
                                {
                                    mediaItemLeft = mediaItemLeft - TimeConverter.ConvertToDistance(outFrame, t.UnitSize);
                                }
                            }
                        }
                    }
                    // 后面如果有转场
                    if (mediaIndex + 1 < media.Children.Count)
                    {
                        if (media.Children[mediaIndex + 1] is TransitionItem)
                        {
                            var t = media.Children[mediaIndex + 1] as TransitionItem;
                            if (t.ContainElement)
                            {
                                AddTransitionContent content = t.Tag as AddTransitionContent;

                                int inFrame = int.Parse(content.In);
                                if (inFrame > 0)
                                {
                                    mediaItemRight = mediaItemRight + TimeConverter.ConvertToDistance(inFrame, t.UnitSize);
                                }
                            }
                        }
                    }

                    // Either the proposed x lies strictly inside the widened span, or the span
                    // starts between the current edge and the proposed x.
                    if ((end > mediaItemLeft && end < mediaItemRight) || (left < mediaItemLeft && mediaItemLeft < end))
                    {
                        // 当前是转场则直接返回
                        if (mediaIndex > 0)
                        {
                            if (media.Children[mediaIndex - 1] is TransitionItem t && t.ContainElement)
                            {
                                end = t.Left;

                                AddTransitionContent content = t.Tag as AddTransitionContent;

                                int inFrame = int.Parse(content.In);
                                if (inFrame > 0)
                                {
                                    end = end + TimeConverter.ConvertToDistance(inFrame, t.UnitSize);
                                }
                                break;
                            }
                            // mediaIndex > 1 keeps the index mediaIndex - 2 in range.
                            if (mediaIndex > 1 && media.Children[mediaIndex - 2] is MediaItem)
                            {
                                // 当前不是转场则找到上一个media直接返回
                                var m = media.Children[mediaIndex - 2] as MediaItem;
                                // 如果上一个media包含显示时间
                                if (m.ContainElement)
                                {
                                    end = m.Left + m.Width;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Later siblings on the TextPanel are checked from nearest to farthest. The first one
            // whose span holds end, or which starts between the current edge and end, caps end at
            // its Left.
            var panel = VisualHelper.FindVisualParent<TextPanel>(this);
            int index = panel.Children.IndexOf(this);
            for (int i = index + 1; i < panel.Children.Count; i++)
            {
                TimeLineItemControl itemControl = panel.Children[i] as TimeLineItemControl;
                if (itemControl != null)
                {
                    if ((end >= itemControl.Left && end <= (itemControl.Left + itemControl.Width))
                        || (left <= itemControl.Left && itemControl.Left <= end))
                    {
                        end = itemControl.Left;
                        break;
                    }
                }
            }
        }
    }
}
