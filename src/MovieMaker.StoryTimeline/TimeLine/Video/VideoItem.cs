/*
 * Wraps one audio clip on the timeline as a draggable, resizable control, even though the type is
 * named for video and passes TimeLineItemType.Music to its base. Most methods expect Tag to hold
 * an AudioClipContent: CreateAudioItem builds the control from the clip's JSON fields, and
 * UpdateControl later re-syncs position and length from the same fields. PlaceOnCanvas sizes the
 * control from StartTime and Duration and asks AudioCache for a waveform image, which comes back
 * through the dispatcher into the VideoViewModel. Trims are sent straight to ApiClient, and
 * unloading drops the clip's cache entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MovieMaker.Bll.UndoRedo;
using MovieMaker.Common.Utls;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.StoryTimeline.TimeLine.Cache;
using System.Windows.Media;
using MovieMaker.DependencyInjection;
using MovieMaker.StoryTimeline.TimeLine.Media;
using System.Windows.Input;

namespace MovieMaker.StoryTimeline.TimeLine.Video
{
    /// <summary>
    /// Track item control element.
    /// </summary>
    [TemplatePart(Name = "PART_DragThumb", Type = typeof(DragDrop.DragThumbBase))]
    [TemplatePart(Name = "PART_ResizeDecorator", Type = typeof(Control))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    public class VideoItem : TimeLineItemControl
    {
        /// <summary>
        /// Resolved from the application's services in the constructor; it stays null in design
        /// mode because the constructor returns before that line.
        /// </summary>
        private IUserOperateData m_userOperateData;

        /// <summary>
        /// Defaults to false; CreateAudioItem and UpdateControl set it from SpeedUtil.GetIsReverse
        /// on the clip's Resource.
        /// </summary>
        public static readonly DependencyProperty ApplyReverseEffectProperty =
            DependencyProperty.Register(nameof(ApplyReverseEffect), typeof(bool), typeof(VideoItem), new PropertyMetadata(false));

        public bool ApplyReverseEffect
        {
            get { return (bool)GetValue(ApplyReverseEffectProperty); }
            set { SetValue(ApplyReverseEffectProperty, value); }
        }

        /// <summary>
        /// CreateAudioItem casts DataContext to VideoViewModel right after construction and uses
        /// it, so the base must have set such a view model by then.
        /// </summary>
        protected override Type VMType => typeof(VideoViewModel);

        /// <summary>
        /// Initializes a new instance of <see cref="VideoItem"/> class.
        /// </summary>
        public VideoItem() : base(TimeLineItemType.Music)
        {
            // Hooked before the design-mode check, so the handler is attached in the designer too.
            Unloaded += VideoItem_Unloaded;
            if (DesignerProperties.GetIsInDesignMode(this)) { return; }
            m_userOperateData = Application.Current.GetService<IUserOperateData>();

        }

        /// <summary>
        /// Requires ClipData.In, Out and BlankLength to hold integer text; int.Parse throws
        /// FormatException otherwise.
        /// </summary>
        internal static VideoItem CreateAudioItem(AudioClipContent content)
        {
            var materialModel = content.ClipData.RawModel;
            var videoItem = new VideoItem();
            videoItem.Tag = content;
            videoItem.ApplyReverseEffect = SpeedUtil.GetIsReverse(content.ClipData.Resource);
            videoItem.Title = content.ClipData.RawModel.DisplayName;
            // Frames left after the in point, e.g. FpsLength 500 and In 100 give 400.
            videoItem.Maximum = content.ClipData.RawModel.FpsLength - content.ClipData.RawModel.In;
            // Counts both ends as included, e.g. Out 250 and In 100 give 151.
            videoItem.EndTick = int.Parse(content.ClipData.Out) - int.Parse(content.ClipData.In) + 1;
            videoItem.StartTime = int.Parse(content.ClipData.BlankLength);//毫秒
            videoItem.Duration = content.ClipData.Duration;
            // If DataContext is not a VideoViewModel, "as" yields null and the next line throws.
            var viewModel = videoItem.DataContext as VideoViewModel;

            viewModel.SpeedValue = SpeedUtil.GetSpeedParam(content.ClipData.Resource);

            // Missing media keeps the thumbnail and replaces the DisplayName set above with a
            // placeholder title.
            if (materialModel.IsNotFound)
            {
                viewModel.ImagePath = materialModel.ThumImagePath;
                videoItem.Title = "media not found";
            }
            else
            {
                // The bar file is only an initial image; GetImage replaces it with the cached
                // waveform once that is ready.
                viewModel.ImagePath = materialModel.BarFile;
            }

            return videoItem;
        }

        /// <summary>
        /// 根据json片段更新控件状态
        /// </summary>
        /// <param name="timeLinePanel"></param>
        internal void UpdateControl(TimeLinePanel timeLinePanel)
        {
            // Re-reads the clip after its JSON data has changed; Tag must hold an
            // AudioClipContent.
            var content = this.Tag as AudioClipContent;

            this.StartTime = content.ClipData.BeginTime;
            this.Duration = content.ClipData.Duration;

            int inValue = int.Parse(content.ClipData.In);
            int outValue = int.Parse(content.ClipData.Out);
            this.StartTick = inValue;

            // With In 100 and Out 250, EndTick is 100 + GetFPSLength(150), so the next line sets
            // Duration to GetFPSLength(150), replacing the value taken from ClipData.Duration
            // above.
            this.EndTick = inValue + TimeConverter.GetFPSLength(outValue - inValue);

            Duration = EndTick - StartTick;

            //更新倍速片段起始时间是否倒播
            ApplyReverseEffect = SpeedUtil.GetIsReverse(content.ClipData.Resource);

            // The panel turns StartTime into an x position through the ref argument; PlaceOnCanvas
            // must run afterwards because the width depends on the new StartTime and Duration.
            double left = this.Left;
            timeLinePanel.CalcuateLocation(StartTime, ref left, false);
            this.Left = left;
            PlaceOnCanvas();

        }

        //更新倍速参数
        internal void UpdateSpeedParam()
        {
            // Refreshes the speed shown on the item from the clip's Resource.
            var content = Tag as AudioClipContent;

            var speedValue = SpeedUtil.GetSpeedValue(content.ClipData.Resource);

            var speedParam = SpeedUtil.GetSpeedParam(content.ClipData.Resource);

            if (DataContext is VideoViewModel viewModel)
            {
                // At exactly 1.0 the label is cleared, so normal speed shows nothing; any other
                // value shows the speed parameter text.
                viewModel.SpeedValue = (speedValue == 1.0) ? string.Empty : speedParam;
                viewModel.SourceSpeed = speedValue;
            }
        }

        /// <summary>
        /// Once the control leaves the tree, its waveform entry is removed from the shared cache,
        /// keyed by clip ID.
        /// </summary>
        private void VideoItem_Unloaded(object sender, RoutedEventArgs e)
        {
            var content = this.Tag as AudioClipContent;
            if (content != null)
            {
                AudioCache.Instance.Remove(content.ClipData.ID);
            }
        }

        /// <summary>
        /// A width of zero or less leaves the current Width and image untouched.
        /// </summary>
        internal override void PlaceOnCanvas()
        {
            var wid = CalculateWidth();
            if (wid > 0)
            {
                this.Width = wid;
                GetImage(wid);
            }
        }

        /// <summary>
        /// Builds the waveform for the clip's source range and sets it as the view model's image.
        /// </summary>
        private void GetImage(double width)
        {
            var content = this.Tag as AudioClipContent;
            var clip = content.ClipData;
            MaterialModel material = clip.RawModel;

            var color = Application.Current.FindResource("VideoBrush") as SolidColorBrush;

            int start = int.Parse(clip.In);
            int end = int.Parse(clip.Out);

            // A system material whose preview file is missing is redirected to the music app
            // folder under the same file name; this changes the shared material model itself.
            if (!File.Exists(material.PreviewPath) && material.IsSystem)
            {
                material.PreviewPath = Path.Combine(PathUtils.MusicAppPath, Path.GetFileName(material.PreviewPath));
            }
            int FrameStart, FrameEnd;
            // The In/Out range and the clip's speed value go to SpeedUtil.GetWithoutSpeed, and its
            // outputs are the frame range sent to the cache.
            SpeedUtil.GetWithoutSpeed(SpeedUtil.GetSpeedValue(clip.Resource), start, end, out FrameStart, out FrameEnd);

            if (!(this.Tag as AudioClipContent).ClipData.RawModel.IsNotFound)
            {
                AudioCache.Instance.GetAudioImage(clip.ID, material.ID, material.PreviewPath, FrameStart, FrameEnd, color, (string img) =>
                {
                    // The cache callback is marshalled to the UI dispatcher at Background
                    // priority; the null check covers a DataContext that is no longer a
                    // VideoViewModel.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var viewModel = this.DataContext as VideoViewModel;
                        if (viewModel != null)
                        {
                            viewModel.ImagePath = img;
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                });
            }
        }

        /// <summary>
        /// 根据时间位置计算轨道控件的宽取值.
        /// </summary>
        /// <remarks>
        /// 时间位置-控件的left属性值.
        /// 时间长度-控件的width属性值.
        /// </remarks>
        protected override double CalculateWidth()
        {
            // Before the control is inside a TimeLineItemPanel there is no panel to convert time
            // to pixels, so the base width is used.
            var visualParent = this.FindVisualParent<TimeLineItemPanel>();
            if (visualParent != null)
            {
                return visualParent.GetTimeLinePanel().CalcuateWidth(this.StartTime, this.Duration);
            }
            return base.CalculateWidth();
        }

        /// <summary>
        /// 先定义配音片段间移动，将拖拽处左边距计算宽度（未计算后续影响）
        /// </summary>
        /// <returns></returns>
        private double CalcuateVideoItem()
        {
            TimeLineItemPanel itemPanel = VisualTreeHelper.GetParent(this) as TimeLineItemPanel;
            if (itemPanel == null) return base.CalculateWidth();
            TimeLinePanel panel = itemPanel.GetTimeLinePanel();
            if (panel != null)
            {
                MediaPanel mediaPanel = panel.GetMediaPanel();
                if (mediaPanel != null)
                {
                    double cutLeft = Left;
                    var mchildren = mediaPanel.Children.OfType<TimeLineItemControl>();

                    MediaItem minMediaItem = null;
                    MediaItem maxMediaItem = null;
                    //当要移动的配音片段大于背景音片段，且左边距中间部分有背景音时获取大出去的宽度长度
                    double minExWidth = 0;

                    // Count() runs the OfType query once, and the loop below runs it again.
                    if (mchildren.Count() > 0)
                    {
                        foreach (TimeLineItemControl mcl in mchildren)
                        {
                            //背景音片段
                            if (mcl.TimeLineItemType == TimeLineItemType.Video)
                            {
                                if (StartTime > mcl.StartTime && StartTime <= (mcl.StartTime + mcl.Duration))
                                {
                                    minMediaItem = mcl as MediaItem;
                                }

                                if ((StartTime + Duration) > mcl.StartTime
                                        && ((StartTime + Duration) <= (mcl.StartTime + mcl.Duration)))
                                {
                                    maxMediaItem = mcl as MediaItem;
                                    // Stops at the first item containing the end, so a start item
                                    // found after it is never seen.
                                    break;
                                }
                                continue;
                            }

                            double gl = Canvas.GetLeft(mcl);
                            if (cutLeft >= gl && cutLeft <= gl + mcl.Width)
                            {
                                minExWidth = mcl.Width - (cutLeft - gl);
                            }
                        }

                        if (minMediaItem != null && maxMediaItem != null)
                        {
                            int pindex = mediaPanel.Children.IndexOf(minMediaItem);
                            int mindex = mediaPanel.Children.IndexOf(maxMediaItem);

                            if (pindex == mindex)//片段左边跨度在一个背景音内时
                            {
                                return TimeConverter.ConvertToDistance(Duration, UnitSize) + minExWidth;
                            }
                            else
                            {
                                // Remaining part of the first item, e.g. Duration 1000 with
                                // StartTime 600 past its start leaves the distance for 400.
                                double pw = TimeConverter.ConvertToDistance(minMediaItem.Duration, UnitSize)
                                    - TimeConverter.ConvertToDistance(StartTime - minMediaItem.StartTime, UnitSize);

                                double mw = TimeConverter.ConvertToDistance((StartTime + Duration) - maxMediaItem.StartTime,
                                    UnitSize);

                                double width = pw + mw;
                                for (int i = pindex + 1; i < mindex; i++)
                                {
                                    // Transitions add their drawn width; other children add the
                                    // distance for their Duration.
                                    if ((mediaPanel.Children[i] as TimeLineItemControl).TimeLineItemType == TimeLineItemType.Transition)
                                    {
                                        width += (mediaPanel.Children[i] as TimeLineItemControl).Width;
                                    }
                                    else
                                    {
                                        width += TimeConverter.ConvertToDistance((mediaPanel.Children[i] as TimeLineItemControl).Duration, UnitSize);
                                    }
                                }
                                return width + minExWidth;
                            }
                        }
                    }
                }
            }
            return base.CalculateWidth();
        }

        protected override void ReCalcuateStartTime()
        {
            // Turns the current Left back into a StartTime, using the old StartTime as the
            // starting value passed by ref.
            TimeLinePanel panel = (VisualTreeHelper.GetParent(this) as TimeLineItemPanel).GetTimeLinePanel();
            if (panel != null)
            {
                double startTime = this.StartTime;//计算开始时间
                panel.CalcuateStartTime(this.Left, ref startTime);
                this.StartTime = startTime;
            }
        }

        private void AudioTrim(HorizontalAlignment alignment, double changed)
        {
            // Nothing is sent when Tag is not an AudioClipContent or when the edge did not move.
            if (!(this.Tag is AudioClipContent) || changed == 0) return;
            changed = GetChangedTime(alignment, changed);

            int inTrim = 0;
            int outTrim = 0;

            // A left-edge drag becomes the in trim and a right-edge drag the out trim, both cut to
            // int; any other alignment sends zero for both.
            if (alignment == HorizontalAlignment.Left)
            {
                inTrim = (int)changed;
            }
            else if (alignment == HorizontalAlignment.Right)
            {
                outTrim = (int)changed;
            }

            ApiClient.AudioTrim(this, inTrim, outTrim);
        }

        /// <summary>
        /// 配音裁切
        /// </summary>
        /// <param name="design"></param>
        /// <param name="alignment"></param>
        /// <param name="changed"></param>
        protected override List<IExecuteCommand> Trim(TimeLinePanel design, HorizontalAlignment alignment, double changed)
        {
            // The trim is applied directly through AudioTrim, so the list goes back empty and the
            // caller receives no commands for it.
            List<IExecuteCommand> commands = new List<IExecuteCommand>();

            AudioTrim(alignment, changed);

            return commands;
        }

        /// <summary>
        /// Empty body, so this item does nothing when the base calls this step.
        /// </summary>
        protected override void CalcuateBackItemStartTime()
        {
        }

        protected override void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            // Editing is always allowed for this item.
            e.CanExecute = true;
        }

        /// <summary>
        /// Edits this instance.
        /// </summary>
        protected override void Edit(object sender, ExecutedRoutedEventArgs e)
        {
            base.Edit(sender, e);
        }

        /// <summary>
        /// Returns how far in time the dragged edge moved, or 0 when there is no TimeLinePanel
        /// ancestor.
        /// </summary>
        protected override int CalculateTime(HorizontalAlignment alignment, double changed)
        {
            double left = 0;
            if (alignment == HorizontalAlignment.Right)
            {
                // For the right edge, the new pixel position is the old right edge plus the drag.
                left = this.Left + Width + changed;

            }
            else
            {
                left = this.Left + changed;
            }

            TimeLinePanel panel = this.FindVisualParent<TimeLinePanel>();
            int time = 0;
            if (panel != null)
            {
                double start = 0;
                panel.CalcuateStartTime(left, ref start);

                if (alignment == HorizontalAlignment.Right)
                {
                    // Measured against the current end, e.g. StartTime 1000, Duration 2000 and a
                    // new edge time of 3500 give 500; a rightward drag that computes a negative
                    // value is clamped to 0.
                    time = (int)(start - (this.StartTime + this.Duration));
                    if (changed >= 0 && time < 0)
                        time = 0;
                }
                else
                {
                    time = (int)(start - this.StartTime);
                }
            }
            return time;
        }
    }
}
