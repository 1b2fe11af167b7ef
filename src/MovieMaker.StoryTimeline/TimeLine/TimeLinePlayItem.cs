/*
 * Draws the play head that sits on a TimeLineTick and keeps it in step with the preview player in
 * both directions. Player progress callbacks set StartTime on the UI thread, and the property
 * callback then defers CalcuatePlayLine. CalcuatePlayLine asks the timeline panel for the matching
 * x position, then recomputes which items can be split at that time and broadcasts the selection
 * and tool settings. Dragging goes the other way through Move, which converts a position to a time
 * and seeks the player. The seek is tagged with this control's source name, so the progress report
 * it causes is ignored. The Split command splits the items captured at the last paused position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MovieMaker.Bridge;
using MovieMaker.Bridge.Models;
using MovieMaker.DependencyInjection;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.UICommon.EnumType;

namespace MovieMaker.StoryTimeline.TimeLine
{
    public class TimeLinePlayItem : ContentControl
    {
        private readonly ILog m_logger;
        private readonly IUserOperateData m_userOperateData;
        /// <summary>
        /// Template part named SplitCanvas, moved vertically by SetSplitOffset; srcTop records its
        /// top margin as the template defined it.
        /// </summary>
        private Canvas splitCanvas;
        private double srcTop;
        /// <summary>
        /// Cache for the parent tick, filled lazily by the TimeLineTick property.
        /// </summary>
        private TimeLineTick _timeLineTick;

        /// <summary>
        /// Play position on the timeline. Player callbacks set it from the current frame number,
        /// and Move passes it back to the player truncated to int.
        /// </summary>
        public double StartTime
        {
            get { return (double)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        private static void OnStartTimeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeLinePlayItem playItem = d as TimeLinePlayItem;
            if (playItem != null)
            {
                double startTime = (double)playItem.GetValue(StartTimeProperty);
                // Repositioning is queued on the dispatcher rather than done inside the property
                // change, using the value captured when the change happened.
                playItem.Dispatcher.BeginInvoke(new Action(() =>
                {
                    playItem.CalcuatePlayLine(startTime);
                }));
            }
        }

        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(double), typeof(TimeLinePlayItem),
                new PropertyMetadata(0.0, OnStartTimeValueChanged));

        public double OffsetX
        {
            get { return (double)GetValue(OffsetXProperty); }
            set { SetValue(OffsetXProperty, value); }
        }

        /// <summary>
        /// The setter adds OffsetX but the getter returns the raw canvas left, so setting 100 with
        /// an OffsetX of 5 reads back 105.
        /// </summary>
        public double Left
        {
            get { return Canvas.GetLeft(this); }
            private set
            {
                Canvas.SetLeft(this, value + OffsetX);
            }
        }

        /// <summary>
        /// Total frame count from the most recent player progress report.
        /// </summary>
        int _totalFrame;
        public int TotalFrame { get { return _totalFrame; } }

        public static readonly DependencyProperty OffsetXProperty =
           DependencyProperty.Register("OffsetX", typeof(double), typeof(TimeLinePlayItem),
               new PropertyMetadata(0.0));


        public bool IsSplit
        {
            get { return (bool)GetValue(IsSplitProperty); }
            set { SetValue(IsSplitProperty, value); }
        }
        public static readonly DependencyProperty IsSplitProperty =
            DependencyProperty.Register("IsSplit", typeof(bool), typeof(TimeLinePlayItem), new PropertyMetadata(false));

        public bool IsPause
        {
            get { return isPause; }
            set
            {
                isPause = value;
            }
        }

        /// <summary>
        /// Starts as paused and is updated from player status; while it is false, no split
        /// candidates are computed.
        /// </summary>
        private bool isPause = true;

        /// <summary>
        /// Outside the designer, resolves the logger and user data, binds Split here and on the
        /// main window, and subscribes to player events. The main-window binding also supplies
        /// OnCanSplit, which controls when the command is enabled. Each instance adds its own
        /// binding to the main window.
        /// </summary>
        public TimeLinePlayItem()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                m_logger = Application.Current.GetService<ILog>();
                m_userOperateData = Application.Current.GetService<IUserOperateData>();
                this.CommandBindings.Add(new CommandBinding(TimeLineCommands.Split, OnSplit));
                Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(TimeLineCommands.Split, OnSplit, OnCanSplit));
                AddPreviewPlayerEvent(); //视频播放器事件
            }
        }

        /// <summary>
        /// Items under the play head and the time they were found at. SetIsSplit captures both
        /// while paused, and OnSplit uses them.
        /// </summary>
        private List<TimeLineItemControl> SplitItems;
        private double splitTime;

        /// <summary>
        /// Returns the direct visual parent as a TimeLineTick. A null result leaves the cache
        /// empty, so the lookup repeats until the control is inside a tick.
        /// </summary>
        private TimeLineTick TimeLineTick
        {
            get
            {
                if (_timeLineTick == null)
                {
                    _timeLineTick = VisualTreeHelper.GetParent(this) as TimeLineTick;
                }
                return _timeLineTick;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            splitCanvas = Template.FindName("SplitCanvas", this) as Canvas;
            if (splitCanvas != null)
            {
                srcTop = splitCanvas.Margin.Top;
            }
        }

        /// <summary>
        /// 添加视频播放器回调事件
        /// </summary>
        private void AddPreviewPlayerEvent()
        {
            // Registers both callbacks with the preview player under the same source name that
            // OnPlayProgressChanged checks and Move passes to Seek.
            Entry.Instance.CallApi(new RequestEntity()
            {
                Path = "Preview.AddMainPreviewEvent",
                Data = new AddPreviewEvent()
                {
                    Source = "TimeLinePlayItem",
                    ProgressChanged = OnPlayProgressChanged,
                    StatusChange = OnStatusChange
                }
            });
        }

        /// <summary>
        /// 当播放器进度改变时
        /// </summary>
        /// <param name="progressInfo"></param>
        private void OnPlayProgressChanged(PlayProgressInfo progressInfo)
        {
            // Skips progress tagged with the source name that Move passes to Seek, so a seek made
            // by dragging does not move the head again.
            if (progressInfo.Source == "TimeLinePlayItem")
                return;
            int seekTime = progressInfo.CurrentFrameNo;
            _totalFrame = progressInfo.TotalFrameNo;
            // StartTime is a dependency property and must be set on the UI thread, so callbacks
            // from other threads are marshalled with a blocking Invoke.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                //播放器进度给时间轴
                this.StartTime = seekTime;
                this.TimeLineTick?.TimeLinePanel.AutoScroll(seekTime);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    //播放器进度给时间轴
                    this.StartTime = seekTime;
                    this.TimeLineTick?.TimeLinePanel.AutoScroll(seekTime);
                });
            }
        }

        /// <summary>
        /// 当播放状态改变时
        /// </summary>
        /// <param name="playStatus"></param>
        private void OnStatusChange(PlayStatus playStatus)
        {
            // Any status other than Playing counts as paused.
            isPause = playStatus != PlayStatus.Playing;
        }

        /// <summary>
        /// 偏移播放指针的偏移
        /// </summary>
        /// <param name="offset"></param>
        public void SetSplitOffset(double offset)
        {
            // Replaces the whole margin, so only the top offset is kept. Does nothing before the
            // template has been applied.
            if (splitCanvas != null)
            {
                splitCanvas.Margin = new Thickness(0, offset, 0, 0);
            }
        }

        private void OnCanSplit(object sender, CanExecuteRoutedEventArgs e)
        {
            // Split is enabled only while paused, with IsSplit set and at least one captured item.
            e.CanExecute = isPause && IsSplit && SplitItems != null && SplitItems.Count() > 0;
        }

        private void BatchSplit(int splitTime)
        {
            // Looks up the parent directly instead of through the cached property. The panel is
            // null if the parent is not a tick.
            var timeLinePanel = (VisualTreeHelper.GetParent(this) as TimeLineTick)?.TimeLinePanel;
            ApiClient.BatchSplit(timeLinePanel, SplitItems, splitTime);
        }

        private void OnSplit(object sender, ExecutedRoutedEventArgs e)
        {
            var timer = Stopwatch.StartNew();

            // Splits at splitTime, captured by the last SetIsSplit while paused, not at the
            // current StartTime. The time is truncated to int before splitting.
            double startTime = splitTime;
            var tickControl = VisualTreeHelper.GetParent(this) as TimeLineTick;
            if (tickControl != null && SplitItems != null)
            {
                // IsSplit is recomputed from the captured items, so an empty list skips the split.
                IsSplit = SplitItems?.Count > 0;
                if (IsSplit)
                {
                    BatchSplit((int)startTime);
                }
                // Focus returns to the timeline panel after the command runs.
                tickControl.TimeLinePanel?.Focus();
            }

            timer.Stop();
            // The elapsed time is logged whether or not a split happened.
            m_logger.Log(LogType.PerformanceTest, $"execute split time:{timer.ElapsedMilliseconds}ms");
        }

        /// <summary>
        /// 向素材框发送当前素材信息
        /// </summary>
        internal void SendToolMessage()
        {
            // Takes the timeline items in the current selection of the parent tick's panel.
            List<ITimeLineItem> currentItems = TimeLineTick?.TimeLinePanel?.SelectionService.CurrentSelection.OfType<ITimeLineItem>().ToList();
            //获取当前是否可以处理变速，如果是视频或者是音频不是音乐素材
            ITimeLineItem currentSpeedItem = GetSpeedItem(currentItems);
            //传递分割素材
            MessengerHelper.Send(TimeLineTokenType.SelectedTimeLineItem, currentItems.Count > 1 ? null : currentItems.FirstOrDefault());
            //传递素材信息
            MessengerHelper.Send(TimeLineTokenType.SetManagerToolSetting, Tuple.Create(currentSpeedItem, IsSplit));
        }

        /// <summary>
        /// 刷新分割工具
        /// </summary>
        /// <param name="startTime"></param>
        private void RefreshSplitTool(double startTime)
        {
            // SetIsSplit must update IsSplit first, because SendToolMessage includes it in the
            // tool settings.
            SetIsSplit(startTime);

            SendToolMessage();
        }

        /// <summary>
        /// Only while paused does it look up the items under startTime and remember the time. While
        /// playing, IsSplit is cleared, but the previously captured items and time stay. At time 0
        /// splitting is disabled even when an item lies under the head.
        /// </summary>
        private void SetIsSplit(double startTime)
        {
            // 播放状态可以切分
            TimeLineTick tick = TimeLineTick;
            if (isPause)
            {
                SplitItems = tick.TimeLinePanel.GetTimeLineItem(startTime);

                IsSplit = SplitItems != null && SplitItems.Count() > 0;

                splitTime = startTime;
            }
            else
            {
                IsSplit = false;
            }

            if (startTime == 0 && IsSplit)
            {
                IsSplit = false;
            }

        }

        /// <summary>
        /// Returns the single selected item that supports speed control, or null when several items
        /// or none qualify. A video item qualifies when its clip is found, is in the video category
        /// and has no text type. A music item qualifies when its audio clip is found and is of
        /// music type.
        /// </summary>
        private ITimeLineItem GetSpeedItem(List<ITimeLineItem> itemList)
        {
            ITimeLineItem speedItem = null;
            if (itemList.Count > 1)
            {
                return speedItem;
            }

            foreach (var item in itemList)
            {
                switch (item.TimeLineItemType)
                {
                    case TimeLineItemType.Video:
                        //只是视频素材显示速度控制图标
                        //不是字符类型的素材
                        if (item.ContentData is AddClipContent clipContent &&
                            !clipContent.RawModel.IsNotFound && clipContent.RawModel.Category == MediaType.Videos && string.IsNullOrEmpty(clipContent.RawModel.TextType))
                        {
                            speedItem = item;
                        }
                        break;
                    case TimeLineItemType.Music:
                        //只有音频素材显示速度控制图标
                        if (item.ContentData is AudioClipContent audioClipContent)
                        {
                            if (!audioClipContent.ClipData.RawModel.IsNotFound &&
                                audioClipContent.ClipData.RawModel._Type == MaterialType.Music)
                            {
                                speedItem = item;
                            }
                        }
                        break;
                }

                if (speedItem != null) break;
            }

            return speedItem;
        }

        /// <summary>
        /// Leaves the head in place while the left button is held over a play item, so player
        /// progress does not overwrite a drag in progress. Otherwise it gets the x position for
        /// startTime from the timeline panel, forces the tick to relayout and queues the split tool
        /// refresh.
        /// </summary>
        internal void CalcuatePlayLine(double startTime)
        {
            //播放器进度给进度条位置
            DependencyObject directlyOver = Mouse.DirectlyOver as DependencyObject;

            if (directlyOver != null)
            {
                var playItem = directlyOver.FindVisualParent<TimeLinePlayItem>();

                if (playItem!=null && Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    return;
                }
            }
            TimeLineTick tick = TimeLineTick;
            if (tick != null)
            {
                double left = 0;
                tick.TimeLinePanel.CalcuateLocation(startTime, ref left, true);
                Left = left;
                // Invalidating and updating layout at once makes the tick show the new head
                // position immediately.
                tick.InvalidateMeasure();
                tick.UpdateLayout();

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    RefreshSplitTool(startTime);
                }));
            }
        }

        /// <summary>
        /// Repositions the head for the current StartTime through the same path as a player update.
        /// </summary>
        internal void Refresh()
        {
            CalcuatePlayLine(StartTime);
        }

        /// <summary>
        /// Places the head at x position left by finding the media item whose span [Left, Left +
        /// Width) contains it. The new time is that item's StartTime plus the distance into the
        /// item, converted with the item's UnitSize. For example, an item at Left 100 with
        /// StartTime 3000 and left 150 gives 3000 plus the time for 50 units of distance. Outside
        /// every item nothing changes, and the player is not seeked.
        /// </summary>
        internal void UpdateLocation(double left)
        {
            var timeLineItem = TimeLineTick.TimeLinePanel.GetMediaPanel().Children.OfType<TimeLineItemControl>().FirstOrDefault(t => left >= Canvas.GetLeft(t) && left < Canvas.GetLeft(t) + t.Width);
            if (timeLineItem != null)
            {
                double offsetTime = TimeConverter.ConvertFromDistance(left - Canvas.GetLeft(timeLineItem), timeLineItem.UnitSize);
                this.SetValue(StartTimeProperty, timeLineItem.StartTime + offsetTime);
                this.Left = left;
            }
        }

        /// <summary>
        /// 移动播放进度
        /// </summary>
        /// <param name="left"></param>
        /// <param name="isUpdate">是否刷新时间点</param>
        /// <returns>返回移动后的start time</returns>
        internal double Move(double left, bool isUpdate = true)
        {
            // If there is no parent tick, the old StartTime is returned unchanged.
            double currentStartTime = StartTime;
            TimeLineTick tick = TimeLineTick;
            if (tick != null)
            {
                double toLeft = left;
                var newStartTime = StartTime;
                // CalcuateTime can adjust both the position and the time through the ref
                // arguments.
                tick.TimeLinePanel.CalcuateTime(ref toLeft, ref newStartTime);
                Console.WriteLine($">> Left：{toLeft}   StartTime：{newStartTime}");
                if (newStartTime == 0) //起始时间点是0，播放进度回到包裹范围内
                    toLeft = 0;
                Left = toLeft;
                StartTime = newStartTime;
                currentStartTime = newStartTime;
                // Scrolls so the new time stays in view and refreshes the split state after the
                // current dispatch. When isUpdate is false the player is not seeked, so the head
                // moves without changing playback.
                tick.TimeLinePanel.AutoScroll((int)newStartTime);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    RefreshSplitTool(newStartTime);
                }));
                //同步给播放器
                if (isUpdate)
                    ApiClient.Seek((int)currentStartTime, "TimeLinePlayItem");
            }

            return currentStartTime;
        }

        /// <summary>
        /// Asks the timeline panel to seek to the current StartTime, truncated to int.
        /// </summary>
        internal void UpdatePlayLine()
        {
            TimeLineTick tick = TimeLineTick;
            if (tick != null)
            {
                tick.TimeLinePanel.Seek((int)StartTime);
            }
        }
    }
}
