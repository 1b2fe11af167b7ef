/*
 * Shows one clip on the media track of the story timeline as a WPF control, with dependency
 * properties for its effect and state flags. CreateMediaItem builds an item from an
 * AddClipContent, which stays in Tag and is read by most later methods to work out ticks,
 * thumbnails and audio. Loading, width changes and toggling reverse all lead to
 * GetBackgroundImage, which asks the BackgroundImageTask singleton for thumbnails; these come back
 * through InitThumbImage and UpdateImageAction on the dispatcher. User edits such as trimming,
 * deleting effects, muting and dropping materials are passed to ApiClient rather than changed
 * locally. OnRender keeps the first empty slot in the parent panel marked DefaultFirst, and drops
 * are accepted only on that slot or on occupied clips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MovieMaker.Bll.Services;
using MovieMaker.Bll.UndoRedo;
using MovieMaker.Common.Base;
using MovieMaker.Communication;
using MovieMaker.DependencyInjection;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.StoryTimeline.TimeLine.Cache;
using MovieMaker.StoryTimeline.TimeLine.DragDrop;
using MovieMaker.StoryTimeline.TimeLine.Helper;
using MovieMaker.StoryTimeline.TimeLine.Interface;
using MovieMaker.StoryTimeline.TimeLine.Text;
using MovieMaker.StoryTimeline.TimeLine.Unitity;

namespace MovieMaker.StoryTimeline.TimeLine.Media
{
    /// <summary>
    /// 媒体元素视图模型
    /// </summary>
    [TemplatePart(Name = "PART_DragThumb", Type = typeof(DragThumbBase))]
    [TemplatePart(Name = "PART_ResizeDecorator", Type = typeof(System.Windows.Controls.Control))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(System.Windows.Controls.ContentPresenter))]
    public class MediaItem : TimeLineItemControl, IContainElement, IEffect, IBackgroundVideo, ITextEffect, IPanAndZoomEffect, IReverseEffect
    {
        /// <summary>
        /// Set to true after the first thumbnail request in MediaItem_Loaded and reset on unload.
        /// CalculateWidth refreshes thumbnails only while it is true, so width changes before the
        /// first load start no thumbnail work.
        /// </summary>
        private bool isInitAddThumb;
        private IUserOperateData m_userOperateData = null;
        private IProjectManager m_projectManager = null;
        /// <summary>
        /// Read once from DataContext in the constructor. If DataContext is replaced later, this
        /// field still refers to the earlier view model.
        /// </summary>
        private MediaItemViewModule viewModule;
        /// <summary>
        /// 绑定数据
        /// </summary>
        public IList<string> ImagePathList
        {
            get { return (IList<string>)GetValue(ImagePathListProperty); }
            set { SetValue(ImagePathListProperty, value); }
        }

        public static readonly DependencyProperty ImagePathListProperty =
            DependencyProperty.Register("ImagePathList", typeof(IList<string>), typeof(MediaItem), new PropertyMetadata(new List<string>(), OnImagePathValueChanged));

        /// <summary>
        /// Reads the current value back through GetValue. A non-empty list marks the item as
        /// holding an element, but an empty or null list never sets ContainElement back to false.
        /// </summary>
        private static void OnImagePathValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MediaItem mediaItem)
            {
                var listValue = (IList<string>)mediaItem.GetValue(ImagePathListProperty);
                if (listValue != null && listValue.Count > 0)
                {
                    mediaItem.SetValue(ContainElementProperty, true);
                }
            }
        }

        /// <summary>
        /// 是否是转场
        /// </summary>
        public bool ApplyEffect
        {
            get { return (bool)GetValue(ApplyEffectProperty); }
            set { SetValue(ApplyEffectProperty, value); }
        }

        public static readonly DependencyProperty ApplyEffectProperty = DependencyProperty.Register("ApplyEffect", typeof(bool), typeof(MediaItem), new PropertyMetadata(false));

        /// <summary>
        /// 是否添加了视觉特效
        /// </summary>
        public bool ApplyVisualEffect
        {
            get { return (bool)GetValue(ApplyVisualEffectProperty); }
            set { SetValue(ApplyVisualEffectProperty, value); }
        }

        public static readonly DependencyProperty ApplyVisualEffectProperty =
    DependencyProperty.Register("ApplyVisualEffect", typeof(bool), typeof(MediaItem), new PropertyMetadata(false));

        /// <summary>
        /// 是否添加画面缩放效果
        /// </summary>
        public bool ApplyPanAndZoomEffect
        {
            get { return (bool)GetValue(ApplyPanAndZoomEffectProperty); }
            set { SetValue(ApplyPanAndZoomEffectProperty, value); }
        }

        public static readonly DependencyProperty ApplyPanAndZoomEffectProperty =
    DependencyProperty.Register("ApplyPanAndZoomEffect", typeof(bool), typeof(MediaItem), new PropertyMetadata(false));

        /// <summary>
        /// 是否添加倒放特效
        /// </summary>
        public bool ApplyReverseEffect
        {
            get { return (bool)GetValue(ApplyReverseEffectProperty); }
            set { SetValue(ApplyReverseEffectProperty, value); }
        }

        public static readonly DependencyProperty ApplyReverseEffectProperty = DependencyProperty.Register("ApplyReverseEffect", typeof(bool), typeof(MediaItem), new PropertyMetadata(false, OnApplyReverseEffectValueChanged));

        /// <summary>
        /// Reversing changes which source frames GetBackgroundImage reads, so the thumbnails are
        /// requested again at the current width.
        /// </summary>
        private static void OnApplyReverseEffectValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MediaItem mediaItem)
            {
                mediaItem.GetBackgroundImage(mediaItem.Width);
            }
        }

        /// <summary>
        /// 是否包含元素
        /// </summary>
        public bool ContainElement
        {
            get { return (bool)GetValue(ContainElementProperty); }
            set { SetValue(ContainElementProperty, value); }
        }

        public static readonly DependencyProperty ContainElementProperty = DependencyProperty.Register("ContainElement", typeof(bool), typeof(MediaItem), new PropertyMetadata(false, OnContainElementValueChanged));

        /// <summary>
        /// CalculateWidth returns 0 for an empty slot, and the guard below skips that value. So the
        /// width is only recalculated when the item gains an element, not when it loses one.
        /// </summary>
        private static void OnContainElementValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MediaItem mediaItem)
            {//当元素可删除的状态下，根据开始tick,结束tick，和开始位置重新调整宽高.解决删除元素和添加转场无法刷新问题.
                var value = mediaItem.CalculateWidth();
                if (value > 0)
                {
                    mediaItem.Width = value;
                }
            }
        }

        /// <summary>
        /// 是否会元素排列顺序第一个
        /// </summary>
        public bool DefaultFirst
        {
            get { return (bool)GetValue(DefaultFirstProperty); }
            set { SetValue(DefaultFirstProperty, value); }
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        public static readonly DependencyProperty DefaultFirstProperty =
            DependencyProperty.Register("DefaultFirst", typeof(bool), typeof(MediaItem), new PropertyMetadata(false));

        /// <summary>
        /// 是否从视频轨道分离而来
        /// </summary>
        public bool SeparationVideo
        {
            get { return (bool)GetValue(SeparationVideoProperty); }
            set { SetValue(SeparationVideoProperty, value); }
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        public static readonly DependencyProperty SeparationVideoProperty =
            DependencyProperty.Register("SeparationVideo", typeof(bool), typeof(MediaItem), new PropertyMetadata(false));

        /// <summary>
        /// 视频图片路径
        /// </summary>
        public string VideoImagePath
        {
            get { return (string)GetValue(VideoImagePathProperty); }
            set { SetValue(VideoImagePathProperty, value); }
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        public static readonly DependencyProperty VideoImagePathProperty =
            DependencyProperty.Register("VideoImagePath", typeof(string), typeof(MediaItem), new PropertyMetadata(string.Empty));

        /// <summary>
        /// 是否关闭声音
        /// </summary>
        public bool IsCloseAudio
        {
            get { return (bool)GetValue(IsCloseAudioProperty); }
            set { SetValue(IsCloseAudioProperty, value); }
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        public static readonly DependencyProperty IsCloseAudioProperty =
            DependencyProperty.Register("IsCloseAudio", typeof(bool), typeof(MediaItem), new PropertyMetadata(false));

        /// <summary>
        /// 是否是文本特效
        /// </summary>
        public bool IsTextEffect
        {
            get { return (bool)GetValue(IsTextEffectProperty); }
            set { SetValue(IsTextEffectProperty, value); }
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        public static readonly DependencyProperty IsTextEffectProperty = DependencyProperty.Register("IsTextEffect", typeof(bool), typeof(MediaItem), new PropertyMetadata(false));

        /// <summary>
        /// 是否是标题特效
        /// </summary>
        public bool IsTitleEffect
        {
            get { return (bool)GetValue(IsTitleEffectProperty); }
            set { SetValue(IsTitleEffectProperty, value); }
        }


        /// <summary>
        /// 绑定数据
        /// </summary>
        public static readonly DependencyProperty IsTitleEffectProperty = DependencyProperty.Register("IsTitleEffect", typeof(bool), typeof(MediaItem), new PropertyMetadata(false));


        /// <summary>
        /// ViewModule类型
        /// </summary>
        protected override Type VMType
        {
            get { return typeof(MediaItemViewModule); }
        }

        /// <summary>
        /// 构建元素视图
        /// </summary>
        public MediaItem() : base(TimeLineItemType.Video)
        {
            m_userOperateData = Application.Current.GetService<IUserOperateData>();
            m_projectManager = Application.Current.GetService<IProjectManager>();
            CommandBindings.Add(new CommandBinding(TimeLineCommands.EffectProperties, EffectProperties));
            CommandBindings.Add(new CommandBinding(TimeLineCommands.DeleteEffect, DeleteEffect));
            CommandBindings.Add(new CommandBinding(TimeLineCommands.Audio, AudioClick));
            CommandBindings.Add(new CommandBinding(TimeLineCommands.Separate, OnSeparation, OnCanSeparate));
            CommandBindings.Add(new CommandBinding(TimeLineCommands.DeletePanAndZoomEffect, DeletePanAndZoomEffect));
            CommandBindings.Add(new CommandBinding(TimeLineCommands.DeleteVisualEffect, DeleteVisualEffect));
            Loaded += MediaItem_Loaded;
            Unloaded += MediaItem_Unloaded;
            viewModule = DataContext as MediaItemViewModule;
        }

        /// <summary>
        /// The ticks are refreshed before the toggle because the toggle's change callback
        /// regenerates thumbnails from StartTick and EndTick.
        /// </summary>
        internal void UpdateUIReverse()
        {
            RefreshStartEndTick();
            ApplyReverseEffect = !ApplyReverseEffect;
        }
       

        /// <summary>
        /// In and Out are frame numbers stored as strings and parsed directly, so non-numeric text
        /// throws. Ticks, Maximum and Duration are filled from them, and the effect flags are read
        /// from EffectIds and Resource.
        /// </summary>
        internal static MediaItem CreateMediaItem(AddClipContent in_stClipContent, double unitSize, bool separationVideo=false)
        {
            var rawModel = in_stClipContent.RawModel;
            MediaItem result = new MediaItem();
            result.SeparationVideo = separationVideo;
            result.UnitSize = unitSize;
            result.Tag = in_stClipContent;
            result.Title = rawModel.DisplayName;
            result.StartTick = int.Parse(in_stClipContent.In);
            result.ContainElement = true;
            
            MediaItemViewModule mediaItemVM = result.DataContext as MediaItemViewModule;
            if (mediaItemVM != null)
            {
                mediaItemVM.IsPicture = rawModel.Category == MediaType.Pictures;
                if (File.Exists(in_stClipContent.RawModel.ThumImagePath))
                {
                    mediaItemVM.DefaultImage = ImageSourceHelper.GetThumbImage(in_stClipContent.RawModel.ThumImagePath);
                }

                if (!mediaItemVM.IsPicture && in_stClipContent.MltService == "timewarp")
                {
                    mediaItemVM.SpeedValue = SpeedUtil.GetSpeedParam(in_stClipContent.Resource);
                    mediaItemVM.SourceSpeed = SpeedUtil.GetSpeedValue(in_stClipContent.Resource);
                    result.ApplyReverseEffect = SpeedUtil.GetIsReverse(in_stClipContent.Resource);
                }
            }

            if (rawModel.Category == MediaType.Pictures)
            { 
                // The range is inclusive. For example, In "0" and Out "99" give a duration of 100
                // and an EndTick of StartTick + 100.
                var duration = double.Parse(in_stClipContent.Out) - double.Parse(in_stClipContent.In) + 1;
                // Picture clips can be stretched up to 750 ticks past StartTick whatever their
                // current duration, while other clips are capped at their own length.
                result.Maximum = 750 + result.StartTick;
                result.EndTick = result.StartTick + duration;
                result.Duration = duration;
            }
            else
            {
                var duration = double.Parse(in_stClipContent.Out) - double.Parse(in_stClipContent.In) + 1;
                result.Maximum = result.StartTick + duration;
                result.EndTick = result.StartTick + duration;
                result.Duration = duration;
                // Audio is shown as closed when the clip type is Reference.
                result.IsCloseAudio = in_stClipContent.Type == ClipType.Reference.ToString();
            }
            result.IsTextEffect = rawModel._Type == MaterialType.Text;
            result.IsTitleEffect = rawModel.Category == "Title";
            result.ApplyEffect = in_stClipContent.EffectIds.FirstOrDefault(t => t.RawModel._Type == MaterialType.FadeTransition) != null;
            result.ApplyVisualEffect = in_stClipContent.EffectIds.Any(e => e.RawModel._Type == MaterialType.VisualFilter);
            result.ApplyPanAndZoomEffect= in_stClipContent.EffectIds.FirstOrDefault(t => t.RawModel._Type == MaterialType.Rolling) != null;
            // This assignment runs after the timewarp branch above and overrides it. The reverse
            // flag comes only from a leading "-" in Resource.
            result.ApplyReverseEffect = in_stClipContent.Resource.StartsWith("-");
            return result;
        }

        /// <summary>
        /// A speed of 1 clears the label, and any other speed shows it with an X, for example 2
        /// becomes "2X". Ticks are refreshed before the optional reverse toggle for the same reason
        /// as in UpdateUIReverse.
        /// </summary>
        internal void UpdateVMSpeedValue(double speed,bool reverse=false)
        {
            var mediaItemVM = DataContext as MediaItemViewModule;
            if (mediaItemVM != null)
            {
                mediaItemVM.SpeedValue = speed==1? string.Empty : $"{speed}X";
                mediaItemVM.SourceSpeed = speed;
            }
            RefreshStartEndTick();
            if (reverse)
            {
                ApplyReverseEffect = !ApplyReverseEffect;
            }
        }

        /// <summary>
        /// Drops the pending thumbnail work and the audio cache entry for this clip's ID. The flag
        /// is cleared so that the next Loaded requests thumbnails again.
        /// </summary>
        private void MediaItem_Unloaded(object sender, RoutedEventArgs e)
        {
            AddClipContent clipContent = Tag as AddClipContent;
            if (clipContent != null)
            {
                //移出画面背景缓存
                SingletonBase<BackgroundImageTask>.Instance.Remove(clipContent);
                AudioCache.Instance.Remove(clipContent.ID);
            }
            isInitAddThumb = false;
        }

        /// <summary>
        /// 元素加载立即生成音频缓存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MediaItem_Loaded(object sender, RoutedEventArgs e)
        {
            AddClipContent clipContent = Tag as AddClipContent;
            if (viewModule != null && !viewModule.IsPicture && clipContent != null
                && !IsTextEffect && ContainElement)
            {
                if (SeparationVideo)
                {//视频可能包含音频
                    GetAudioImage();
                }

                if (!isInitAddThumb)
                {
                    GetBackgroundImage(Width);
                    isInitAddThumb = true;
                }
            }

        }

        /// <summary>
        /// VideoImagePath is set to a non-empty marker by GetAudioImage once audio is found. So
        /// separation needs detected audio, an item not already separated, and an item that is not
        /// text.
        /// </summary>
        private void OnCanSeparate(object sender, CanExecuteRoutedEventArgs e)
        {
            //未分离壳点
            //视频可能分离出音频
            e.CanExecute = !string.IsNullOrEmpty(VideoImagePath) && !SeparationVideo && !IsTextEffect;
        }

        private void OnSeparation(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void EffectProperties(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void DeleteEffect(object sender, ExecutedRoutedEventArgs e)
        {
            ApiClient.MedisEffectDelete(this);
        }

        private void DeletePanAndZoomEffect(object sender, ExecutedRoutedEventArgs e)
        {
            ApiClient.MedisMotionDelete(this);
        }

        private void AudioClick(object sender, ExecutedRoutedEventArgs e)
        {
            ApiClient.ChangeMesiaMute(this, !IsCloseAudio);
        }

        private void DeleteVisualEffect(object sender, ExecutedRoutedEventArgs e)
        {
            ApiClient.MedisVisualEffectDelete(this);
        }


        /// <summary>
        /// Empty slots get width 0. Occupied ones get the base width with a minimum of 1px.
        /// </summary>
        protected override double CalculateWidth()
        {
            double result = 0;
            if (ContainElement)
            {//一个元素不显示，其实那么就只显示后面的一个转场
                result = base.CalculateWidth();
                result = Math.Max(result, 1);//设置区域压入片头小于1px。可能没有显示
                // While loaded and bounded, each width change also rebuilds the audio image for
                // non-separated items and the thumbnails at the new width. Thumbnails are rebuilt
                // only after the first load has set isInitAddThumb.
                if (result > 0 && Maximum != double.MaxValue && IsLoaded)
                {
                    if (!SeparationVideo)
                    {//视频文件可能包含音频
                        GetAudioImage();
                    }
                    if (isInitAddThumb)
                    {
                        GetBackgroundImage(result);
                    }
                }
            }
            return result < 0 ? 0 : result;
        }

        /// <summary>
        /// Start callback for BackgroundImageTask. It clears the current thumbnails synchronously
        /// on the UI thread; the list argument is not read.
        /// </summary>
        private void InitThumbImage(List<ThumbImage> fpsList)
        {
            Dispatcher.Invoke(() =>
            {
                viewModule.ModuleCollection.Clear();
            });
        }

        /// <summary>
        /// Update callback. Because of the break, at most the first image of each batch is added to
        /// ModuleCollection.
        /// </summary>
        private void UpdateImageAction(List<ThumbImage> imageList)
        {
            Dispatcher.Invoke(() =>
            {
                foreach (var imageItem in imageList)
                {

                    viewModule.ModuleCollection.Add(new MediaItemImageViewModel
                    {
                        FPS = imageItem.FPS,
                        Image = imageItem.ThumbFile,
                    });
                    break;
                }
            });

        }

        /// <summary>
        /// 重新计算和刷新元素开始和结束tick
        /// </summary>
        internal void RefreshStartEndTick()
        {
            AddClipContent clipContent = Tag as AddClipContent;
            int preFrameValue = 0, rightValue = 0;
            if (Parent != null)
            {
                TransitionUtil.GetTransitionFrame(this, ref preFrameValue, ref rightValue);
            }
            // Transition overlaps shrink the visible range, and they are looked up only when the
            // item has a parent. Example: In 10, Out 109 and transitions of 5 frames on each side
            // give StartTick 15, EndTick 105 and Duration 90. With no transitions the result is
            // 10, 110 and 100. Tag must hold an AddClipContent.
            StartTick = int.Parse(clipContent.In) + preFrameValue;
            EndTick = int.Parse(clipContent.Out) - rightValue + 1;
            Duration = EndTick - StartTick;
        }

        internal void GetBackgroundImage(double width)
        {
            AddClipContent clipContent = Tag as AddClipContent;
            if (clipContent == null || IsTextEffect)
            {
                return;
            }
            // The speed factor comes from the view model's SpeedValue label. Ticks are multiplied
            // by it to get source frames, so StartTick 10, EndTick 110 at factor 2 give 20 to 220
            // and a mediaDuration of 200.
            var speedValue= SpeedUtil.GetUpdateSpeed((DataContext as MediaItemViewModule).SpeedValue);
            double startTick = StartTick;
            double endTick = EndTick;
            var startValue = startTick * speedValue;
            var endValue=  endTick * speedValue;
            double mediaDuration = endValue - startValue;
            //设置剪辑初始输出区间和剪辑宽度 
            var clipWidth = Math.Max(TimeConverter.ConvertToDistance(Duration, UnitSize), 1);
            if (mediaDuration > 0 && ContainElement)
            {
                if (ApplyReverseEffect)
                {
                    // A reversed clip reads the mirrored source range. With a source length of
                    // 1000 frames and endValue 220, reading starts at frame 780.
                    startValue = GetSourceLength(clipContent.RawModel.Duration, clipContent.RawModel.Fps) - endValue;
                }
                // The range is already scaled by the speed factor, and the speed argument passed
                // is the constant 1.
                RefreshBackgroundImage(clipContent, (int)startValue, (int)mediaDuration, clipWidth, 1, ApplyReverseEffect);
            }
        }

        private void RefreshBackgroundImage(AddClipContent clipContent, int startTick, int duration, double width, double speed, bool reverse)
        {
            // Skipped for empty slots and for sources flagged as not found.
            if (ContainElement && !clipContent.RawModel.IsNotFound)
            {
                SingletonBase<BackgroundImageTask>.Instance.GenerateBackgroundImage(clipContent, InitThumbImage, UpdateImageAction, startTick, duration, width, speed, reverse);
            }
        }

        /// <summary>
        /// Expects "h:m:s:f" with four numeric fields and throws otherwise. It returns total
        /// frames; for example "00:01:02:05" at 25 fps gives 62 × 25 + 5 = 1555.
        /// </summary>
        private double GetSourceLength(string duration, double fps)
        {
            var nums = duration.Split(':');
            var hours = int.Parse(nums[0]);
            var minutes = int.Parse(nums[1]);
            var seconds = int.Parse(nums[2]);
            var frame = int.Parse(nums[3]);

            return (TimeSpan.FromHours(hours).TotalSeconds + TimeSpan.FromMinutes(minutes).TotalSeconds + seconds) * fps + frame;
        }

        /// <summary>
        /// 根据音频图片计算出宽度
        /// </summary>
        private void GetAudioImage()
        {
            var containAudio = false;
            if (!IsTextEffect)
            {
                AddClipContent clipContent = Tag as AddClipContent;
                if (clipContent != null)
                {
                    containAudio = MediaInfoHelper.ContainAudio(clipContent.RawModel);
                }

                // The string "true" acts only as a non-empty marker, which OnCanSeparate checks.
                // The waveform itself is drawn by MediaUnitity.
                if (containAudio)
                {
                    VideoImagePath = "true";
                    MediaUnitity.GetAudioImage(this);
                }
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            //动画片段入口的时候，转场不显示，把片段1的转为默认.同时有元素的片段不再是默认.
            var panel = VisualTreeHelper.GetParent(this) as System.Windows.Controls.Panel;
            if (panel != null)
            {
                //第一个片段.
                var item = panel.Children.OfType<MediaItem>().FirstOrDefault(t => t.DefaultFirst);
                if (item != null)
                {
                    item.DefaultFirst = false;
                }
                //默认第一个无元素的片段
                item = panel.Children.OfType<MediaItem>().FirstOrDefault(t => !t.ContainElement);
                if (item != null)
                {
                    item.DefaultFirst = true;
                }
            }
        }
        #region rowEnent

        /// <summary>
        /// Adds every unselected item in any track whose ParentID equals this clip's ID, so
        /// attached items are selected together with the clip.
        /// </summary>
        protected override void SelectedReleation(TimeLinePanel timeLinePanel)
        {
            var panels = timeLinePanel.Children.OfType<System.Windows.Controls.Border>();
            if (panels != null)
            {
                foreach (var panel in panels)
                {
                    TimeLineItemPanel items = panel.Child as TimeLineItemPanel;
                    if (items != null && items.Children.Count > 0)
                    {
                        foreach (TimeLineItemControl itemControl in items.Children)
                        {
                            if (itemControl.ParentID == ID && !itemControl.IsSelected)
                            {
                                timeLinePanel.SelectionService.AddToSelection(itemControl);
                            }
                        }
                    }
                }
            }
        }

        protected override List<IExecuteCommand> Trim(TimeLinePanel design, HorizontalAlignment alignment, double changed)
        {
            //兼容动画内容与wcf差异           
            int left = 0;
            int right = 0;
            // The drag change is converted by GetChangedTime. Only one side is non-zero: the right
            // handle trims the end, and any other alignment trims the start.
            changed = GetChangedTime(alignment, changed);
            if (alignment == HorizontalAlignment.Right)
            {
                right = (int)changed;
            }
            else
            {
                left = (int)changed;
            }

            ApiClient.TrimMedia(this, left, right);

            // Returns null, so the caller gets no commands here. The trim goes through
            // ApiClient.TrimMedia instead.
            return null;
        }

        /// <summary>
        /// Video relations are ignored, and background-video relations add whatever
        /// GetBackVideoReleation returns, which here is always an empty list. The result is never
        /// null.
        /// </summary>
        public List<IExecuteCommand> TrimReleation(TimeLinePanel design, HorizontalAlignment alignment, double changed, ref CommandModel updateModel)
        {
            //更新相关的item
            List<IExecuteCommand> result = new List<IExecuteCommand>();
            var releationItems = design.GetMediaReleation(ID);
            if (releationItems != null)
            {
                foreach (var releationItem in releationItems)
                {
                    switch (releationItem.TimeLineItemType)
                    {
                        case TimeLineItemType.Video:
                            break;
                        case TimeLineItemType.BackgroundVideo:
                            var bgCommands = GetBackVideoReleation(design, alignment, changed, releationItem, ref updateModel);
                            if (bgCommands != null)
                            {
                                result.AddRange(bgCommands);
                            }
                            break;
                    }
                }
            }
            return result;
        }

        private List<IExecuteCommand> GetBackVideoReleation(TimeLinePanel design, HorizontalAlignment alignment, double changed, TimeLineItemControl itemControl, ref CommandModel updateModel)
        {
            //背景音频必然大于媒体。不需要调整背景
            return new List<IExecuteCommand>();
        }

        /// <summary>
        /// 更新关联转场的项
        /// </summary>
        /// <param name="id"></param>
        internal override void UpdateReleationItemID(Guid id)
        {
            // The neighbouring children may be transitions. The one just before this clip takes
            // the id as its RightParentID, and the one just after takes it as its LeftParentID.
            // Neighbours of any other type are left unchanged.
            var panel = VisualTreeHelper.GetParent(this) as MediaPanel;
            var index = panel.Children.IndexOf(this);
            if (index > 0)
            {
                var transitionItem = panel.Children[index - 1] as TransitionItem;
                if (transitionItem != null)
                {
                    transitionItem.RightParentID = id;
                }
            }
            if (index < panel.Children.Count - 1)
            {
                var transitionItem = panel.Children[index + 1] as TransitionItem;
                if (transitionItem != null)
                {
                    transitionItem.LeftParentID = id;
                }
            }
        }


        /// <summary>
        /// 获取背景元素
        /// </summary>
        /// <param name="itemsList"></param>
        /// <returns></returns>
        internal override List<IExecuteCommand> UpdateReleationItem(IList<TimeLineItemControl> itemsList, HorizontalAlignment alignment, double changed)
        {
            VisualHelper.FindVisualParent<MediaPanel>(this).GetTimeLinePanel();
            // Returns null when the list is null or no item has this clip as parent. Otherwise it
            // returns an empty command list.
            var releationItems = itemsList?.Where(t => t.ParentID == ID);
            if (releationItems == null || releationItems.Count() == 0)
            {
                return null;
            }

            List<IExecuteCommand> result = new List<IExecuteCommand>();
            return result;
        }
        #endregion

        /// <summary>
        /// Empty slots cannot be selected.
        /// </summary>
        internal override bool CanSelected()
        {
            return ContainElement;
        }

        #region others
        /// <summary>
        /// Accepts a dragged List&lt;MaterialModel&gt;. It rejects the drop when there is no
        /// MediaPanel ancestor, when the slot is empty and not DefaultFirst, or when the list is
        /// empty.
        /// </summary>
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);
            m_logger.Log(LogFactory.LogType.Debug, "execute mediaitem previewdrop event.");
            var stlist = e.Data.GetData(typeof(List<MaterialModel>)) as List<MaterialModel>;
            m_logger.Log(LogFactory.LogType.Debug, $"drag add material to clip element {stlist?.Count}.");
            if (stlist != null)
            {
                var media = VisualHelper.FindVisualParent<MediaPanel>(this);
                if (media == null)
                {
                    m_logger.Log(LogFactory.LogType.Error, "not find current clip element mediapanel.");
                    return;
                }
                if (!ContainElement && !DefaultFirst)
                {
                    m_logger.Log(LogFactory.LogType.Error, $"current clip element {ContainElement} {DefaultFirst}.");
                    return;
                }
                TimeLinePanel timeLinePanel = media.GetTimeLinePanel();
                if (stlist.Count == 0)
                {
                    m_logger.Log(LogFactory.LogType.Error, "drag material is empty.");
                    return;
                }
                // Playback is paused before the batch add. The insert position is the panel child
                // index halved, so child 4 gives position 2. Focus then moves to the media panel,
                // and the event is marked handled.
                timeLinePanel.Pause();
                int? index = media?.Children.IndexOf(this);
                ApiClient.BatchAddMaterial(timeLinePanel, stlist, index / 2);
                Keyboard.ClearFocus();
                Keyboard.Focus(media);
                FocusManager.SetIsFocusScope(media, true);
                FocusManager.SetFocusedElement(media, media);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns 0 without a MediaPanel ancestor. Otherwise it halves the child index in the same
        /// way as the drop handler.
        /// </summary>
        public int GetMediaIndex()
        {
            var media = VisualHelper.FindVisualParent<MediaPanel>(this);
            if (media == null)
            {
                return 0;
            }

            return media.Children.IndexOf(this) / 2;
        }

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);
        }

        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);
        }

        protected override void OnTrimAfter(RoutedEventArgs e)
        {
            base.OnTrimAfter(e);
        }

        #endregion
        /// <summary>
        /// Text clips are always editable, and other clips only when they hold an element.
        /// </summary>
        protected override void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            if (IsTextEffect)
            {
                e.CanExecute = IsTextEffect;
            }
            else
            {
                e.CanExecute = ContainElement;
            }
        }

        protected override void Edit(object sender, ExecutedRoutedEventArgs e)
        {
            base.Edit(sender, e);
        }


        /// <summary>
        /// 获取文本ID
        /// </summary>
        /// <returns></returns>
        public string GetTextEffectID()
        {
            string id = string.Empty;
            if (IsTextEffect)
            {
                var panel = VisualHelper.FindVisualParent<TimeLineItemPanel>(this).GetTimeLinePanel();
                foreach (TextPanel textPanel in panel.GetTextPanel())
                {
                    var textItem = textPanel.Children.OfType<TimeLineItemControl>().FirstOrDefault(t => t.ParentID == ID) as TextItem;
                    if (textItem != null)
                    {
                        id = (textItem.Tag as AddFilterContent).ID;
                        break;
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// An occupied clip returns its own StartTime. An empty slot returns the last frame of the
        /// last occupied clip, for example StartTime 100 and Duration 50 give 149. It returns 0
        /// when no clip is occupied.
        /// </summary>
        protected override int GetCurrentTick(TimeLineItemPanel parentPanel)
        {
            int result = 0;
            if (ContainElement)
            {
                result = (int)this.StartTime;
            }
            else
            {
                var lastItem = parentPanel.Children.OfType<MediaItem>().LastOrDefault(t => t.ContainElement);
                if (lastItem != null)
                {
                    result = (int)(lastItem.StartTime + lastItem.Duration) - 1;
                }
            }
            return result;
        }
    }
}
