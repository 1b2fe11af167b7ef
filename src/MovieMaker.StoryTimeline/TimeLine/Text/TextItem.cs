/*
 * A timeline control for one text clip, built by CreateTextControl from an AddClipContent that
 * stays in Tag. RefreshLocation re-anchors it to the media item playing at its begin time, and its
 * width is derived from StartTime and Duration through the enclosing TimeLinePanel. CalculateTime
 * turns an edge's pixel movement into a time change after snapping the moving edge against media
 * items, their transitions and neighbouring text items. Trim sends a pixel change to ApiClient as
 * a left or right trim. The text and title effect flags are dependency properties, so they can be
 * bound or styled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using MovieMaker.Common.Utls;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.StoryTimeline.TimeLine.Helper;
using MovieMaker.StoryTimeline.TimeLine.Interface;
using MovieMaker.Bll.UndoRedo;
using System.Windows.Input;
using System.ComponentModel;
using MovieMaker.DependencyInjection;
using MovieMaker.StoryTimeline.TimeLine.Media;

namespace MovieMaker.StoryTimeline.TimeLine.Text
{
    [TemplatePart(Name = "PART_DragThumb", Type = typeof(DragDrop.DragThumbBase))]
    [TemplatePart(Name = "PART_ResizeDecorator", Type = typeof(System.Windows.Controls.Control))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(System.Windows.Controls.ContentPresenter))]
    public class TextItem : TimeLineItemControl, ITextEffect
    {
        /// <summary>
        /// Defaults to false; CreateTextControl sets it when the raw model has a non-empty
        /// TextType.
        /// </summary>
        public static readonly DependencyProperty IsTextEffectProperty = DependencyProperty.Register("IsTextEffect", typeof(bool), typeof(TextItem), new PropertyMetadata(false));
        public bool IsTextEffect
        {
            get { return (bool)GetValue(IsTextEffectProperty); }
            set { SetValue(IsTextEffectProperty, value); }
        }

        public static readonly DependencyProperty IsTitleEffectProperty = DependencyProperty.Register("IsTitleEffect", typeof(bool), typeof(TextItem), new PropertyMetadata(false));
        public bool IsTitleEffect
        {
            get { return (bool)GetValue(IsTitleEffectProperty); }
            set { SetValue(IsTitleEffectProperty, value); }
        }

        /// <summary>
        /// Path of the clip's HTML file in the temp files cache, named from the clip ID.
        /// </summary>
        public string HtmlFile { get; set; }
        IUserOperateData m_userOperateData;

        public TextItem() : base(TimeLineItemType.Text)
        {
            // Set before the design-mode check so the item is centred vertically in the designer
            // as well.
            VerticalAlignment = VerticalAlignment.Center;

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            m_userOperateData = Application.Current.GetService<IUserOperateData>();
        }

        /// <summary>
        /// Re-reads the time values from the AddClipContent in Tag, which must be present, and
        /// binds the item to the media item playing at BeginTime. If there is no such media item,
        /// the item is left unchanged.
        /// </summary>
        internal void RefreshLocation(TimeLinePanel in_timeLinePanel)
        {
            var textControl = this;
            var content = textControl.Tag as AddClipContent;
            var mediaItem = in_timeLinePanel.GetMediaItemByTime(content.BeginTime);
            if (mediaItem == null)
                return;
            textControl.StartTime = content.BeginTime;
            textControl.Duration = content.Duration;
            textControl.ParentID = mediaItem.ID;
            // StartTime was just set to BeginTime, so both arguments of Max are equal and Offset
            // is the distance into the parent media; e.g. BeginTime 500 on a media item starting
            // at 200 gives Offset 300.
            double offset = content.BeginTime - mediaItem.StartTime;
            textControl.Offset = (int)Math.Max(textControl.StartTime - mediaItem.StartTime, offset);
            double left = textControl.Left;
            // Left is passed by ref so the panel can replace it with the position for StartTime;
            // PlaceOnCanvas then sizes the item to its Duration.
            in_timeLinePanel.CalcuateLocation(textControl.StartTime, ref left);
            textControl.Left = left;
            textControl.PlaceOnCanvas();
        }


        /// <summary>
        /// Builds an unplaced text item from clip content. BlankLength becomes the start time, and
        /// Out minus In, converted by GetFPSLength, becomes both Duration and EndTick. These fields
        /// are strings read with int.Parse, so non-numeric values throw FormatException.
        /// </summary>
        internal static TextItem CreateTextControl(AddClipContent in_stClipContent, double unitSize)
        {
            // The file name is the clip ID plus ".HTML" under the temp files cache; only the path
            // is built here, no file is written.
            var fileName = string.Concat(in_stClipContent.ID, ".HTML");
            var file = Path.Combine(PathUtils.TempFilesCachPath, fileName);

            var blankLength = int.Parse(in_stClipContent.BlankLength);
            int length = TimeConverter.GetFPSLength(int.Parse(in_stClipContent.Out) - int.Parse(in_stClipContent.In));
            var textControl = new TextItem
            {
                IsTextEffect = !string.IsNullOrEmpty(in_stClipContent.RawModel.TextType),
                StartTime = blankLength,
                Maximum = double.MaxValue,
                StartTick = 0,
                EndTick = length,
                Duration = length,
                Title = in_stClipContent.RawModel.DisplayName,
                Tag = in_stClipContent,
                UnitSize = unitSize,
                HtmlFile = file
            };
            return textControl;
        }

        internal override void PlaceOnCanvas()
        {
            // Only the width is updated. A negative result is skipped and the previous Width
            // stays, since WPF rejects negative widths.
            double width = CalculateWidth();
            if (width >= 0)
                Width = width;
        }

        protected override double CalculateWidth()
        {
            // The width comes from the TimeLinePanel behind the nearest TimeLineItemPanel, so it
            // follows that panel's scale; before the item sits in a panel the base calculation is
            // used.
            var panel = VisualHelper.FindVisualParent<TimeLineItemPanel>(this);
            if (panel != null)
            {
                return panel.GetTimeLinePanel().CalcuateWidth(StartTime, Duration);
            }
            return base.CalculateWidth();
        }

        /// <summary>
        /// Left empty so the base behaviour for adjusting start times does not run for text items.
        /// </summary>
        protected override void CalcuateBackItemStartTime()
        { }

        /// <summary>
        /// 裁剪
        /// </summary>
        protected override List<Bll.UndoRedo.IExecuteCommand> Trim(TimeLinePanel design,HorizontalAlignment alignment, double changed)
        {
            // The returned list is always empty: the trim goes straight to ApiClient and no undo
            // command is recorded here. The pixel change is truncated to int.
            var list = new List<IExecuteCommand>();
            DoTrim(alignment, (int) changed);
            return list;
        }

        private void DoTrim(HorizontalAlignment horizontalAlignment, int? pixChanged = null, int? timeChanged = null)
        {
            // pixChanged is cast to double, so it must be supplied; Trim always passes it.
            int changedTime = GetChangedTime(horizontalAlignment, (double)pixChanged);
            int trimLeft = 0, trimRight = 0;
            // Exactly one side is trimmed: a left-edge drag fills trimLeft, any other alignment
            // fills trimRight, and the other value stays 0.
            if (horizontalAlignment == HorizontalAlignment.Left)
            {
                trimLeft = changedTime;
            }
            else
            {
                trimRight = changedTime;
            }
            ApiClient.TextTrim(this, trimLeft, trimRight);
        }

        protected override void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            // Editing is always allowed for text items; Edit itself defers to the base class.
            e.CanExecute = true;
        }

        protected override void Edit(object sender, ExecutedRoutedEventArgs e)
        {
            base.Edit(sender, e);
        }

        /// <summary>
        /// Converts a resize of one edge by changed pixels into a time delta for that edge. The new
        /// edge position is snapped by GetTextRightPosition for a positive change or by
        /// GetTextLeftPositon otherwise, then turned into a time. Without a TimeLinePanel ancestor
        /// the result is 0.
        /// </summary>
        protected override int CalculateTime(HorizontalAlignment alignment, double changed)
        {
            double end = 0;
            //计算最终的片位置
            if (alignment == HorizontalAlignment.Right)
            {
                end = Left + Width + changed;
            }
            else
            {
                end = Left + changed;
            }
            //给予的限制条件
            var panel = VisualHelper.FindVisualParent<TimeLinePanel>(this);
            double value = 0;
            if (panel != null)
            {
                if (changed > 0)
                {
                    //右拉
                    double left = alignment == HorizontalAlignment.Left ? Left : Left + Width;
                    // left is the current x of the edge being dragged and marks the start of the
                    // range the edge sweeps over.
                    GetTextRightPosition(panel, left, ref end);
                }
                else
                {
                    //左拉
                    double left = alignment == HorizontalAlignment.Left ? Left : Left + Width;
                    GetTextLeftPositon(panel, left, ref end);
                }
                double time = 0;
                panel.CalcuateStartTime(end, ref time);
                //right: time - (StartTime + Duration)
                if (alignment == HorizontalAlignment.Right)
                {
                    // For the right edge the delta is measured from the current end time; e.g.
                    // StartTime 100, Duration 50 and a snapped time of 180 give 30. A rightward
                    // drag whose snap lands before the current end yields 0 instead of shrinking
                    // the item.
                    value = (int)(time - (StartTime + Duration));
                    if (changed >= 0 && value < 0)
                        value = 0;
                }
                else
                {
                    //left: time - StartTime
                    value = (int)(time - StartTime);
                }
            }
            return (int)value;
        }

        //拖动时依靠的片尾
        private void GetTextLeftPositon(TimeLinePanel timeLinePanel, double left, ref double end)
        {
            // Limits a leftward edge move. Each media item with ContainElement and IsTextEffect is
            // tested against end, and the first snap ends the scan. A media item that matches but
            // offers no snap target leaves end unchanged, and the scan continues.
            double originalEnd = end;
            double originalLeft = left;
            var mPanel = timeLinePanel.GetMediaPanel();
            foreach (var item in mPanel.Children)
            {
                var media = item as MediaItem;
                if (media != null && media.ContainElement && media.IsTextEffect)
                {
                    double mediaLeft = media.Left;
                    double mediaRight = media.Left + media.Width;
                    var index = mPanel.Children.IndexOf(media);
                    if (index > 0)
                    {
                        var transitionLeft = mPanel.Children[index - 1] as TransitionItem;
                        if (transitionLeft != null && transitionLeft.ContainElement)
                        {
                            var outFrame = int.Parse((transitionLeft.Tag as AddTransitionContent).Out);
                            if (outFrame > 0)
                            {
                                // The previous transition's Out frames, converted with that
                                // transition's UnitSize, widen the media span leftwards; the next
                                // transition's In frames widen it rightwards.
                                mediaLeft -= TimeConverter.ConvertToDistance(outFrame, transitionLeft.UnitSize);
                            }
                        }
                    }
                    if (index + 1 < mPanel.Children.Count)
                    {
                        var transitionRight = mPanel.Children[index + 1] as TransitionItem;
                        if (transitionRight != null && transitionRight.ContainElement)
                        {
                            var inFrame = int.Parse((transitionRight.Tag as AddTransitionContent).In);
                            if (inFrame > 0)
                            {
                                mediaRight += TimeConverter.ConvertToDistance(inFrame, transitionRight.UnitSize);
                            }
                        }
                    }
                    //判断当前片是否在导轨内部
                    if ((originalEnd > mediaLeft && originalEnd < mediaRight)
                        || (originalEnd < mediaLeft && mediaLeft < originalLeft))
                    {
                        // Only the child right after the media is checked for a transition. If it
                        // is one, end snaps to its right side minus its Out distance; otherwise
                        // the child two places on is tried as a media item and end snaps to its
                        // Left.
                        var transition = index + 1 < mPanel.Children.Count ? mPanel.Children[index + 1] as TransitionItem : null;
                        //判断 当前片左右侧是否有转场
                        if (transition != null && transition.ContainElement)
                        {
                            //转场右侧
                            end = transition.Left + transition.Width;
                            int outValue = int.Parse((transition.Tag as AddTransitionContent).Out);
                            if (outValue > 0)
                                end = end - TimeConverter.ConvertToDistance(outValue, transition.UnitSize);
                            break;
                        }
                        else if (index + 2 < mPanel.Children.Count)
                        {
                            //没有转场
                            var destMedia = mPanel.Children[index + 2] as MediaItem;
                            if (destMedia != null && destMedia.ContainElement)
                            {
                                // dest Left
                                end = destMedia.Left;
                                break;
                            }
                        }
                    }
                }
            }

            // Earlier text items on the same track then bound the move: the first one that end
            // falls inside, or whose Left lies between end and left, moves end to its right edge.
            var tPanel = VisualHelper.FindVisualParent<TextPanel>(this);
            {
                int index = tPanel.Children.IndexOf(this);
                for (int i = 0; i < index; i++)
                {
                    var textControl = tPanel.Children[i] as TimeLineItemControl;
                    if (textControl != null)
                    {
                        if ((end >= textControl.Left && end <= textControl.Left + textControl.Width)
                            || (end <= textControl.Left && textControl.Left <= left))
                        {
                            end = textControl.Left + textControl.Width;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of GetTextLeftPositon for a rightward move. A media span is hit when end lies
        /// inside it or its Left lies between left and end. end then snaps to the previous
        /// transition's Left plus its In distance or, with no transition there, to the right edge
        /// of the child two places before. Later text items then cap end at their Left.
        /// </summary>
        private void GetTextRightPosition(TimeLinePanel timeLinePanel, double left, ref double end)
        {
            var mPanel = timeLinePanel.GetMediaPanel();
            foreach (var item in mPanel.Children)
            {
                var media = item as MediaItem;
                if (media != null && media.ContainElement && media.IsTextEffect)
                {
                    double mediaLeft = media.Left;
                    double mediaRight = media.Left + media.Width;
                    var index = mPanel.Children.IndexOf(media);
                    if (index > 0)
                    {
                        var transitionLeft = mPanel.Children[index - 1] as TransitionItem;
                        if (transitionLeft != null && transitionLeft.ContainElement)
                        {
                            var outFrame = int.Parse((transitionLeft.Tag as AddTransitionContent).Out);
                            if (outFrame > 0)
                            {
                                mediaLeft -= TimeConverter.ConvertToDistance(outFrame, transitionLeft.UnitSize);
                            }
                        }
                    }
                    if (index + 1 < mPanel.Children.Count)
                    {
                        var transitionRight = mPanel.Children[index + 1] as TransitionItem;
                        if (transitionRight != null && transitionRight.ContainElement)
                        {
                            var inFrame = int.Parse((transitionRight.Tag as AddTransitionContent).In);
                            if (inFrame > 0)
                            {
                                mediaRight += TimeConverter.ConvertToDistance(inFrame, transitionRight.UnitSize);
                            }
                        }
                    }
                    //判断当前片是否在导轨内部
                    if ((end > mediaLeft && end < mediaRight)
                        || (left < mediaLeft && mediaLeft < end))
                    {
                        // When the media is the first child (index 0), no snap is made and the
                        // scan goes on.
                        if (index > 0)
                        {
                            var transition = mPanel.Children[index - 1] as TransitionItem;
                            if (transition != null && transition.ContainElement)
                            {
                                end = transition.Left;
                                int inValue = int.Parse((transition.Tag as AddTransitionContent).In);
                                if (inValue > 0)
                                    end = end + TimeConverter.ConvertToDistance(inValue, transition.UnitSize);
                                break;
                            }
                            else
                            {
                                var destMedia = mPanel.Children[index - 2] as MediaItem;
                                if (destMedia != null && destMedia.ContainElement)
                                {
                                    end = destMedia.Left + destMedia.Width;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            var tPanel = VisualHelper.FindVisualParent<TextPanel>(this);
            int curIndex = tPanel.Children.IndexOf(this);
            // Only text items after this one in the panel are checked; e.g. left 200, end 300 and
            // a later item at Left 280 give end 280.
            for (int i = curIndex + 1; i < tPanel.Children.Count; i++)
            {
                var textControl = tPanel.Children[i] as TimeLineItemControl;
                if (textControl != null)
                {
                    if ((end >= textControl.Left && end <= textControl.Left + textControl.Width)
                        || left <= textControl.Left && textControl.Left <= end)
                    {
                        end = textControl.Left;
                        break;
                    }
                }
            }
        }
    }
}
