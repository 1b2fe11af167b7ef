/*
 * Hosts the timeline's tracks in a vertical WPF StackPanel: a media track, text tracks kept in a
 * nested StackPanel, a background-audio VideoPanel and a final VideoPanel. The play line of the
 * TimeLineTick ruler supplies the current time. User input such as copy, paste, delete,
 * select-all, drops, drag scrolling and rubber-band selection becomes calls on ApiClient.
 * ApiClient reports results back through OnProjectOperEvent, which looks up a handler for each
 * ProjectOperStatus in _dicProjectOperEvent or passes unknown statuses on to OnStoryTimelineEvent.
 * Handlers refresh track start times, move the play line and scroll the enclosing ScrollViewer.
 * Times and pixels are converted through media items' Left, Width and UnitSize with TimeConverter,
 * and the lazily created SelectionService and _editTimeLineItem hold the shared selection state.
 */
using Material.Common;
using MovieMaker.Bridge.Models;
using MovieMaker.Common.Utls;
using MovieMaker.DependencyInjection;
using MovieMaker.GAService.ITF;
using MovieMaker.GAService.Models;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Base;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.Model.RatioModel;
using MovieMaker.StoryTimeline.TimeLine.Helper;
using MovieMaker.StoryTimeline.TimeLine.Interface;
using MovieMaker.StoryTimeline.TimeLine.Media;
using MovieMaker.StoryTimeline.TimeLine.Selector;
using MovieMaker.StoryTimeline.TimeLine.Text;
using MovieMaker.StoryTimeline.TimeLine.Video;
using MovieMaker.UICommon.EnumType;
using MVVMLight.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace MovieMaker.StoryTimeline.TimeLine
{
    /// <summary>
    /// 砖石用到的控件容器
    /// </summary>
    public class TimeLinePanel : StackPanel
    {
        #region Autowire
        /// <summary>
        /// Resolved from the application services in the constructor and left null in design mode,
        /// so the logging in OnDrop and CheckClearElement relies on the panel being built at
        /// runtime.
        /// </summary>
        private ILog m_logger;
        #endregion

        #region Parameter
        /// <summary>
        /// Set on preview left-button down only when the press lands inside a TimeLineItemControl,
        /// and cleared on preview left-button up. While it is true, every preview mouse move calls
        /// DragScroll, so dragging a clip toward an edge scrolls the view.
        /// </summary>
        bool isMouseDown = false;
        /// <summary>
        /// Remembers the single selected item whose edit preview is shown. UpdatePreviewEdit and
        /// SelectedClipContent compare the new first selection with it to decide whether the
        /// preview must change. It is reset to null when more than one item is selected.
        /// </summary>
        private ITimeLineItem _editTimeLineItem = null;
        /// <summary>
        /// Filled once by InitProjectOperEvent during construction. OnProjectOperEvent reads it for
        /// every notification, including operations replayed during a project restore.
        /// </summary>
        private Dictionary<ProjectOperStatus, Action<ProjectOperEntity>> _dicProjectOperEvent = null;
        #endregion
        #region Copy
        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnCopyClip(object sender, RoutedEventArgs e)
        {
            TimeLineItemControl timeLineItem = null;

            // The selection is mapped with "as", so an entry that is not a TimeLineItemControl
            // becomes null. Such an entry still counts toward the single-item check and is skipped
            // by the null test below.
            List<TimeLineItemControl> items =
                SelectionService.CurrentSelection.Select(item => item as TimeLineItemControl).ToList();


            // Copy works on exactly one item. With zero or several selected items the method
            // returns before touching the clipboard or recording behavior.
            if (items.Count != 1) //只有单选支持复制
            {
                return;
            }
            else
            {
                timeLineItem = items.FirstOrDefault();
            }
            if (timeLineItem != null)
            {
                // The object that SetData returns is the one re-keyed below. For a Title its
                // current ID names the cached HTML files that CopyHtml duplicates, and ID then
                // becomes a fresh GUID, so the clipboard title points at its own copies.
                object clipboardCopy = ClipboardHelper.Instance.SetData(timeLineItem.ContentData);
                AddClipContent addClipContent = clipboardCopy as AddClipContent;
                if (addClipContent != null && addClipContent.RawModel._Type == MaterialType.Title)
                {
                    var clipId = StringExtension.GetGUID("");
                    CopyHtml(addClipContent.ID, clipId);
                    addClipContent.ID = clipId;
                }
            }
            // Copy behavior is recorded whenever exactly one entry was selected; the service is
            // optional and skipped when no IGAService was assigned.
            _gAService?.RecordBehavior(new ClipCopy());
        }

        /// <summary>
        /// e.CanExecute is assigned only when exactly one item is selected. Otherwise the early
        /// return leaves it at the value it arrived with, which WPF initialises to false.
        /// </summary>
        public void OnCanCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            bool result = false;

            List<TimeLineItemControl> items =
                SelectionService.CurrentSelection.Select(item => item as TimeLineItemControl).ToList();

            if (items.Count != 1)
            {
                return;
            }
            else
            {
                result = OnCanCopy(items.FirstOrDefault());
            }
            e.CanExecute = result;
        }

        /// <summary>
        /// Copy eligibility rules: a VideoItem needs AudioClipContent whose raw model was found.
        /// Any other TimeLineItemControl needs AddClipContent whose raw model was found, and a
        /// Title with a non-empty TextType is refused.
        /// </summary>
        public bool OnCanCopy(object sender)
        {
            if (!(sender is TimeLineItemControl))
            {
                return false;
            }

            // VideoItem is tested before the general path because its ContentData is
            // AudioClipContent rather than AddClipContent, and the "as" cast below would yield
            // null for it.
            if (sender is VideoItem)
            {
                AudioClipContent audioClipContent = (sender as TimeLineItemControl).ContentData as AudioClipContent;

                if (audioClipContent == null || audioClipContent.ClipData.RawModel.IsNotFound)
                {
                    return false;
                }

                return true;
            }

            AddClipContent itemContent = (sender as TimeLineItemControl).ContentData as AddClipContent;

            if (itemContent == null || itemContent.RawModel.IsNotFound)
            {
                return false;
            }

            bool result = true;
            string textType = itemContent.RawModel.TextType;
            // Titles that carry a TextType cannot be copied, while plain titles and other material
            // types pass with result still true.
            if (itemContent.RawModel._Type == MaterialType.Title && !string.IsNullOrEmpty(textType))
            {
                return false;
            }
            return result;
        }
        #endregion

        #region Paste
        /// <summary>
        /// 判断是否能粘贴
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public void OnCanPaste(object sender, CanExecuteRoutedEventArgs e)
        {
            // A "PasteClip" command parameter uses the stricter text-effect check, which also
            // refuses titles and text when a text effect lies under the play line. Any other
            // parameter, or none, only requires clipboard data.
            if (e.Parameter != null && e.Parameter.ToString() == "PasteClip")
            {
                e.CanExecute = OnCanPasteTextEffect(e.Source);
            }
            else
                e.CanExecute = OnCanPaste(e.Source);
        }

        public bool OnCanPaste(object sender)
        {
            // Paste is enabled purely by clipboard content; the sender argument is not consulted.
            if (ClipboardHelper.Instance.GetData() == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 粘贴
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnPasteClip(object sender, RoutedEventArgs e)
        {
            OnPasteClip(sender);
        }

        public void OnPasteClip(object sender)
        {
            var addClip = ClipboardHelper.Instance.GetData();
            if (addClip == null)
                return;
            // The paste time is the play-line time truncated to an int.
            int startTime = (int)GetPlayLine().StartTime;
            string newMedisId = string.Empty;
            int mediaIndex = -1;
            // GetMaxTime is the FPS-adjusted project length and is 0 for an empty project.
            double maxTotalTime = GetMaxTime();

            // When the play line sits exactly at the end of a non-empty project, the paste moves
            // one unit past it. For example, a max of 300 with the play line at 300 pastes at 301.
            // A play line at 0 on an empty project is left at 0.
            if (startTime == maxTotalTime && startTime != 0)
            {
                startTime++;
            }
            var mediaItems = new List<AddClipContent>();
            if (addClip is AddClipContent clip)
            {
                var materialType = clip.RawModel._Type;
                // On an empty project, titles and text are dropped without any call to ApiClient,
                // while other clip materials still go through.
                if (maxTotalTime == 0)
                {
                    if (materialType == MaterialType.Title || materialType == MaterialType.Text)
                        return;
                }

                // The target media index is one past the media item covering startTime, so a
                // pasted clip follows that item. It stays -1 when no media item covers the time,
                // and BatchPasteClips receives -1 as is.
                MediaItem mediaItem = GetMediaItemByTime(startTime);
                if (mediaItem != null)
                {
                    mediaIndex = mediaItem.GetMediaIndex() + 1;
                }
                mediaItems.Add(clip);
            }

            // An AudioClipContent is sent in the audio list instead. Each list receives at most
            // the one clipboard object, and newMedisId is passed as the empty string.
            var audioClipContents = new List<AudioClipContent>();
            if (addClip is AudioClipContent audioClip)
            {
                audioClipContents.Add(audioClip);
            }
            ApiClient.BatchPasteClips(startTime, mediaItems, audioClipContents, mediaIndex, newMedisId);
        }

        /// <summary>
        /// Used only for the "PasteClip" parameter. It returns false on an empty clipboard, or for
        /// a title or text clip when a text-track item at the play line is a text effect.
        /// </summary>
        private bool OnCanPasteTextEffect(object sender)
        {
            var addClip = ClipboardHelper.Instance.GetData();
            if (addClip == null)
                return false;

            if (addClip is AddClipContent clip)
            {
                var materialType = clip.RawModel._Type;
                if (materialType == MaterialType.Title || materialType == MaterialType.Text)
                {
                    int startTime = (int)GetPlayLine().StartTime;
                    // The single-argument GetTextAndElements uses a zero frame margin and keeps
                    // text effects. It therefore yields the first text or element item per visible
                    // text track whose range holds the truncated play-line time.
                    var hasTextEffect = GetTextAndElements(startTime).Any(s => s.TimeLineItemType == TimeLineItemType.Text && (s as TextItem).IsTextEffect);// 判断当前指针下，是否有文字特效
                    if (hasTextEffect)
                        return false;
                }
            }
            return true;
        }
        #endregion

        #region html copy
        /// <summary>
        /// Duplicates the title's cached "&lt;id&gt;.HTML" and "&lt;id&gt;_fullscreen.HTML" files
        /// under the destination ID. A missing source file is skipped. File.Copy does not overwrite
        /// and throws IOException if the destination exists, which a freshly generated GUID avoids.
        /// </summary>
        private void CopyHtml(string srcClipId, string desClipId)
        {
            // The cache directory is created first, so Path.Combine and File.Exists work on an
            // existing folder.
            if (!Directory.Exists(PathUtils.TempFilesCachPath))
            {
                Directory.CreateDirectory(PathUtils.TempFilesCachPath);
            }
            var htmlPath = Path.Combine(PathUtils.TempFilesCachPath, srcClipId + ".HTML");
            var htmlCopyPath = Path.Combine(PathUtils.TempFilesCachPath, desClipId + ".HTML");
            if (File.Exists(htmlPath))
            {
                File.Copy(htmlPath, htmlCopyPath);
            }
            var htmlFullPath = Path.Combine(PathUtils.TempFilesCachPath, srcClipId + "_fullscreen.HTML");
            var htmlFullCopyPath = Path.Combine(PathUtils.TempFilesCachPath, desClipId + "_fullscreen.HTML");
            if (File.Exists(htmlFullPath))
            {
                File.Copy(htmlFullPath, htmlFullCopyPath);
            }
        }
        #endregion

        #region Dependency
        /// <summary>
        /// 砖石刻度与毫秒的比率单位尺寸
        /// </summary>
        public double UnitSize
        {
            // Backed by UnitSizeProperty, whose default is 50.0. Setting it runs
            // OnUnitSizeValueChanged, which copies the value to the media, text, background and
            // final video panels.
            get { return (double)GetValue(UnitSizeProperty); }
            set { SetValue(UnitSizeProperty, value); }
        }
        /// <summary>
        /// 砖石刻度与毫秒的比率单位尺寸
        /// </summary>
        public static readonly DependencyProperty UnitSizeProperty =
            DependencyProperty.Register("UnitSize", typeof(double), typeof(TimeLinePanel), new PropertyMetadata(50.0, OnUnitSizeValueChanged));
        /// <summary>
        /// 砖石刻度与毫秒的比率单位尺寸 值变化
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnUnitSizeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Reads the value back from the property rather than from e.NewValue and pushes it to
            // every track panel that exists. Missing media, background or video panels are
            // skipped.
            var timeLinePanel = d as TimeLinePanel;
            if (timeLinePanel != null)
            {
                var unitSize = (double)timeLinePanel.GetValue(UnitSizeProperty);
                var mediaPanel = timeLinePanel.GetMediaPanel();
                if (mediaPanel != null)
                {
                    mediaPanel.UnitSize = unitSize;
                }
                List<TextPanel> listTextPanel = timeLinePanel.GetTextPanel();
                foreach (var text in listTextPanel)
                {
                    text.UnitSize = unitSize;
                }
                var backPanel = timeLinePanel.GetBackVideoPanel();
                if (backPanel != null)
                {
                    backPanel.UnitSize = unitSize;
                }
                var videoPanel = timeLinePanel.GetVideoPanel();
                if (videoPanel != null)
                {
                    videoPanel.UnitSize = unitSize;
                }

                // The ruler and the play line are redrawn at the new scale before any scroll
                // position is measured.
                timeLinePanel.TimeLineTick.InvalidateVisual();
                timeLinePanel.TimeLineTick.PlayLine.Refresh();
                var scroll = VisualHelper.FindVisualParent<ScrollViewer>(timeLinePanel);
                if (scroll != null)
                {
                    // UpdateLayout runs first so the panels' new widths are in place. The
                    // play-line time is captured now, before the deferred callback runs.
                    scroll.UpdateLayout();
                    int position = (int)timeLinePanel.GetPlayLine().StartTime;
                    // The callback runs at Background priority so that pending layout of the
                    // rescaled children settles before the play line's position is read. A play
                    // line at time 0 simply scrolls to the left end.
                    scroll.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (position == 0)
                        {
                            scroll.ScrollToLeftEnd();
                            return;
                        }
                        double startPos = scroll.HorizontalOffset;
                        Point offsetPoint = new Point(startPos, 0);
                        Point playLinePoint = timeLinePanel.TimeLineTick.PlayLine.TransformToVisual(scroll).Transform(offsetPoint);
                        //并不在可视区内跳转指定进度
                        if (playLinePoint.X > scroll.ActualWidth + startPos || playLinePoint.X < startPos)
                        {
                            // When the line is outside the visible band, the view jumps so the
                            // play line sits at its left edge.
                            scroll.ScrollToHorizontalOffset(playLinePoint.X);
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }
        /// <summary>
        /// 砖石绘制标尺控件
        /// </summary>
        public TimeLineTick TimeLineTick
        {
            // The ruler control. Its PlayLine is the source of the current time for GetPlayLine,
            // and most methods here dereference that result, so this must be set before they run.
            get { return (TimeLineTick)GetValue(TimeLineTickProperty); }
            set { SetValue(TimeLineTickProperty, value); }
        }
        /// <summary>
        /// 砖石绘制标尺控件
        /// </summary>
        public static readonly DependencyProperty TimeLineTickProperty =
            DependencyProperty.Register("TimeLineTick", typeof(TimeLineTick), typeof(TimeLinePanel), new PropertyMetadata(null));
        /// <summary>
        /// 强制刷新播放头显示
        /// </summary>
        public void RefreshPosition()
        {
            // Redraws the play line without changing its time.
            GetPlayLine().Refresh();
        }
        /// <summary>
        /// 自动滚动
        /// </summary>
        internal void AutoScroll(int position)
        {
            // Keeps the play line visible after a move. Time 0 scrolls to the left end. Otherwise
            // the time is converted to a pixel X with CalcuateLocation in proportional mode.
            var scrollViewer = VisualHelper.FindVisualParent<ScrollViewer>(this);
            if (scrollViewer != null)
            {
                if (position == 0)
                {
                    scrollViewer.ScrollToLeftEnd();
                    return;
                }

                double startPos = scrollViewer.HorizontalOffset;
                double left = 0;
                // left starts at 0 and keeps that value if there is no media panel or no timed
                // media item. In that case a scrolled view jumps back to offset 0.
                CalcuateLocation(position, ref left, true);
                Point point = new Point(left, 0);

                //并不在可视区内跳转指定进度
                if (point.X > scrollViewer.ActualWidth + startPos || point.X < startPos)
                {
                    scrollViewer.ScrollToHorizontalOffset(point.X);
                    return;
                }
                //拖拽跳至下一页
                if (VisualHelper.FindVisualParent<TimeLinePlayItem>(Mouse.DirectlyOver as DependencyObject) != null
                    && Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    Point curPos = Mouse.GetPosition(scrollViewer);
                    if (scrollViewer.ActualWidth < curPos.X || Math.Abs(scrollViewer.ActualWidth - curPos.X) < 20)
                    {
                        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 20);
                    }
                }

            }
        }
        #endregion

        #region Events Handle
        /// <summary>
        /// 处理鼠标按下事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // Only presses that land inside a TimeLineItemControl arm drag scrolling; a press on
            // empty track space does not.
            var itemControl = VisualHelper.FindVisualParent<TimeLineItemControl>(Mouse.DirectlyOver as DependencyObject);
            isMouseDown = itemControl != null;

            // The panel becomes a focus scope, which OnDelete also restores, so that keyboard
            // focus and command routing stay inside it after clicks.
            if (!FocusManager.GetIsFocusScope(this))
            {
                FocusManager.SetIsFocusScope(this, true);
            }
        }

        /// <summary>
        /// 拖拽滚动Scroll
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (isMouseDown)
            {
                DragScroll();
            }
        }

        /// <summary>
        /// 处理鼠标抬起事件，恢复是鼠标按下的状态。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            isMouseDown = false;
        }
        /// <summary>
        /// 鼠标放开
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Every mouse-up, on any button, reports the current selection and the items under the
            // play line to ApiClient.
            base.OnMouseUp(e);
            SelectedClipContent();
        }
        /// <summary>
        /// 设置编辑状态
        /// </summary>
        /// <param name="editTimeLineItem"></param>
        public void SetEditTimeLineItem(ITimeLineItem editTimeLineItem)
        {
            // Lets callers set the remembered edit item directly, which changes whether the next
            // selection report asks for a new edit preview.
            _editTimeLineItem = editTimeLineItem;
        }
        /// <summary>
        /// 更新轨道转场编辑状态
        /// </summary>
        internal void UpdatePreviewEdit(string frame = null)
        {
            //缩放不更新编辑预览
            bool changeEditPreview = true;
            // The default time comes from the play line. A non-empty frame string, such as one
            // sent with the UpdatePreview message, is parsed with Int32.Parse, throws on
            // non-numeric text, and moves the play line before items are gathered.
            double startTime = GetPlayLine().StartTime;
            if (!string.IsNullOrEmpty(frame))
            {
                startTime = Int32.Parse(frame);
                GetPlayLine().StartTime = startTime;
            }

            // The selection, in which text-effect media is swapped for its text control, and the
            // items under the play line are both computed at the updated time.
            List<ITimeLineItem> timeLineSelection = GetSelectionTimeLineItems();
            List<ITimeLineItem> items = GetTimeLineItemByPosition();
            ITimeLineItem editTimeLineItem = timeLineSelection.FirstOrDefault();
            // The preview only stays unchanged when the first selected item is media and is the
            // same object already being edited. For example, clicking the same media clip twice
            // sends false the second time. Selecting text, or a different clip, sends true.
            if (editTimeLineItem != null && editTimeLineItem.TimeLineItemType == TimeLineItemType.Media)
            {
                changeEditPreview = (editTimeLineItem != _editTimeLineItem);
            }

            _editTimeLineItem = editTimeLineItem;
            // A multi-item selection clears the remembered edit item, so the next single selection
            // of any media counts as a change.
            if (timeLineSelection.Count > 1)
            {
                _editTimeLineItem = null;
            }

            ApiClient.UpdatePreviewEdit((int)startTime, timeLineSelection, items, changeEditPreview);
        }

        /// <summary>
        /// 选中的剪辑片段发生改变
        /// </summary>
        /// <param name="historySelectionItems"></param>
        internal void SelectedClipContent(List<ITimeLineItem> historySelectionItems = null)
        {

            // Follows the same steps as UpdatePreviewEdit at the current play-line time but
            // reports through ApiClient.SelectedClipContent. Mouse-up, mouse-leave with the button
            // held, select-all and restore all end here.
            bool changeEditPreview = true;
            double startTime = GetPlayLine().StartTime;
            List<ITimeLineItem> timeLineSelection = GetSelectionTimeLineItems();
            List<ITimeLineItem> items = GetTimeLineItemByPosition();
            ITimeLineItem currentItem = timeLineSelection.FirstOrDefault();
            if (currentItem != null && currentItem.TimeLineItemType == TimeLineItemType.Media)
            {
                changeEditPreview = (currentItem != _editTimeLineItem);
            }

            _editTimeLineItem = currentItem;
            if (timeLineSelection.Count > 1)
            {
                _editTimeLineItem = null;
            }
            ApiClient.SelectedClipContent((int)startTime, timeLineSelection, items, changeEditPreview);
        }

        /// <summary>
        /// Returns false only when both lists hold exactly one item and that item is the same media
        /// item in both. Any other shape, including null lists, returns true.
        /// </summary>
        private bool CheckUpdateProperties(List<ITimeLineItem> timeLineSelectionItems, List<ITimeLineItem> selectionItems)
        {

            if (timeLineSelectionItems != null && timeLineSelectionItems.Count == 1 && selectionItems != null && selectionItems.Count == 1)
            {
                var timeLineItemA = timeLineSelectionItems.FirstOrDefault();
                var timeLineItemB = selectionItems.FirstOrDefault();
                if (timeLineItemA != null && timeLineItemB != null && timeLineItemB.TimeLineItemType == TimeLineItemType.Media && timeLineItemA == timeLineItemB)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 获取选中的
        /// </summary>
        /// <returns></returns>
        private List<ITimeLineItem> GetSelectionTimeLineItems()
        {
            // Builds the selection as ITimeLineItem. A selected media item that is a text effect
            // is replaced by the text-track control whose ParentID equals the media's ID, so
            // callers receive the text item that carries the effect.
            var listsItems = new List<ITimeLineItem>();
            IEnumerable<ITimeLineItem> items = SelectionService.CurrentSelection.OfType<ITimeLineItem>();
            if (items != null && items.Any())
            {
                var listTimeLeneItem = GetTimeLineItemControlOfText();
                // The selection is walked by index with Count and ElementAt on the filtered
                // sequence, keeping the original selection order.
                for (int i = 0; i < items.Count(); i++)
                {
                    ITimeLineItem item = items.ElementAt(i);
                    ITextEffect textEffect = item as ITextEffect;
                    if (item.TimeLineItemType == TimeLineItemType.Media && textEffect != null && textEffect.IsTextEffect)
                    {
                        var mediaControl = item as TimeLineItemControl;
                        var textControl = listTimeLeneItem.FirstOrDefault(t => t.ParentID == mediaControl.ID);
                        listsItems.Add(textControl);
                    }
                    else
                    {
                        listsItems.Add(item);
                    }
                }
            }
            return listsItems;
        }

        /// <summary>
        /// Collects the text-track items whose half-open range holds the truncated play-line time.
        /// For example, an item starting at 100 with duration 50 counts for times 100 to 149. It
        /// also adds the covering media item when that item is a text effect.
        /// </summary>
        private List<ITimeLineItem> GetTimeLineItemByPosition()
        {
            int startTime = (int)GetPlayLine().StartTime;
            var lst = new List<ITimeLineItem>();
            foreach (TimeLineItemControl itemControl in GetTimeLineItemControlOfText())
            {
                if ((int)itemControl.StartTime <= startTime && (int)(itemControl.StartTime + itemControl.Duration) > startTime)
                {
                    lst.Add(itemControl);
                }
            }

            MediaItem mediaItem = GetMediaItemByTime(startTime);

            if (mediaItem != null && mediaItem.IsTextEffect)
            {
                lst.Add(mediaItem);
            }

            return lst;
        }

        /// <summary>
        /// 鼠标离开区域
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving with the left button still pressed reports the selection now, because the
            // button may be released outside the panel where OnMouseUp is not raised.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                SelectedClipContent();
            }
        }

        /// <summary>
        /// 拖拽滚动Scroll
        /// </summary>
        internal void DragScroll()
        {
            // Scrolls 5 px left when the pointer is left of the viewer. It scrolls 5 px right when
            // the pointer is past the right edge or within 5 px of it. Being driven by mouse
            // moves, the scroll speed follows how often move events arrive.
            var scrollViewer = VisualHelper.FindVisualParent<ScrollViewer>(this);
            if (scrollViewer != null)
            {
                Point position = Mouse.GetPosition(scrollViewer);

                if (position.X < 0)
                {
                    scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 5);
                    return;
                }
                if (scrollViewer.ActualWidth < position.X || Math.Abs(scrollViewer.ActualWidth - position.X) < 5)
                {
                    scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 5);
                }
            }
        }
        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);

        }
        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);
        }
        /// <summary>
        /// 处理拖拽素材
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDrop(DragEventArgs e)
        {
            // Accepts only drops onto an empty Border (one with no Child) that carry exactly one
            // MaterialModel of type Title or Text. Every other drop returns after logging, without
            // pausing playback.
            base.OnDrop(e);
            m_logger.Log(LogType.Info, $"drag add material to timelinepanel {e.OriginalSource}");
            var dropedBorder = e.OriginalSource as Border;
            if (dropedBorder == null)
                return;
            if (dropedBorder.Child != null)
            {
                return;
            }
            List<MaterialModel> items = e.Data.GetData(typeof(List<MaterialModel>)) as List<MaterialModel>;
            m_logger.Log(LogType.Info, $"drag add material {items?.Count}");
            if (items == null || items.Count > 1)
                return;

            MaterialModel materialModel = items.FirstOrDefault();
            if (materialModel == null || (materialModel._Type != MaterialType.Title && materialModel._Type != MaterialType.Text))
                return;

            // Playback is paused before the drop point is turned into a time.
            Pause();
            m_logger.Log(LogType.Info, $"drag add material {materialModel.DisplayName} {materialModel._Type}");
            var listTextPanel = GetTextPanel();
            int? trackIndex = null;
            TextPanel panel = null;
            // The drop X is taken relative to the media panel and converted by CalcuateStartTime,
            // which rounds to a whole time.
            var position = e.GetPosition(GetMediaPanel());
            double startTime = 0;
            CalcuateStartTime(position.X, ref startTime);
            int iStartTime = (int)(startTime);
            // Material with a TextType goes to the first entry of GetTextPanel. That list is in
            // reverse visual-search order, so the index sent to ApiClient refers to that order.
            if (!string.IsNullOrEmpty(materialModel.TextType) && listTextPanel.Count > 0)
            {
                var textPanel = listTextPanel.FirstOrDefault();
                m_logger.Log(LogType.Info, $"drag add {materialModel.TextType} material {materialModel.DisplayName} {materialModel._Type}");
                panel = textPanel;
            }
            else
            {
                // Other text or titles are refused when a text-effect media item covers the drop
                // time. Otherwise the first empty text track is chosen, and trackIndex stays null
                // when every track already has children.
                var mediaItem = GetMediaItemByTime(iStartTime);
                if (mediaItem != null && mediaItem.IsTextEffect)
                {
                    m_logger.Log(LogType.Info, $"drag add text,title can't add text material {materialModel.DisplayName} {materialModel._Type}");
                    return;
                }
                foreach (TextPanel textPanel in listTextPanel)
                {
                    if (textPanel.Children.Count == 0)
                    {
                        panel = textPanel;
                        break;
                    }
                }
            }
            if (panel != null)
            {
                trackIndex = listTextPanel.IndexOf(panel);
            }
            // The single-item list is passed through unchanged together with the rounded start
            // time and the optional track index.
            ApiClient.BatchAddMaterial(this, items, null, iStartTime, trackIndex);
        }
        #endregion

        #region Method
        /// <summary>
        /// 指针跳到指定进度
        /// </summary>
        /// <param name="position"></param>
        internal void Seek(int position)
        {
            // Negative positions clamp to 0. The play line is moved, or refreshed if it is already
            // at that time, and the view is scrolled before ApiClient is asked to seek.
            if (position < 0)
                position = 0;
            Console.WriteLine(string.Format("time track send seek : {0}", position));
            TimeLinePlayItem playItem = GetPlayLine();

            if (playItem.StartTime == position)
            {
                playItem.Refresh();
            }
            else
            {
                playItem.StartTime = position;
            }
            AutoScroll(position);

            ApiClient.Seek(position);
        }
        /// <summary>
        /// 暂停       
        /// </summary>
        internal void Pause()
        {
            // Pause is requested through ApiClient with true.
            ApiClient.Pause(true);
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public TimeLinePanel()
        {
            // Nothing is wired in design mode, so the logger, the messenger subscription and the
            // operation table exist only at runtime.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                m_logger = ApplicationServiceExtensions.GetService<ILog>(Application.Current);
                Orientation = Orientation.Vertical;
                // An UpdatePreview message carries a frame string that UpdatePreviewEdit parses
                // and seeks to before reporting.
                MessengerHelper.Register<string>(this, MessageTokenType.UpdatePreview, s =>
                {
                    UpdatePreviewEdit(s);
                });
                // The table is built before ApiClient receives the callback, since
                // OnProjectOperEvent dereferences it on the first notification.
                InitProjectOperEvent();
                ApiClient.SetProjectOperEvent(OnProjectOperEvent);
            }
        }
        /// <summary>
        /// 主界面刷新时间轴事件
        /// </summary>
        public event StoryTimelineDelegate OnStoryTimelineEvent;
        /// <summary>
        /// 工程操作事件
        /// </summary>
        /// <param name="projectOperEntity"></param>
        private void OnProjectOperEvent(ProjectOperEntity projectOperEntity)
        {
            // Each status is handled locally when it is mapped, and otherwise forwarded to
            // OnStoryTimelineEvent subscribers. A mapped status is not forwarded;
            // OnSetSelectionEvent raises the event itself.
            if (_dicProjectOperEvent.TryGetValue(projectOperEntity.Status, out Action<ProjectOperEntity> OnExcute))
            {
                OnExcute.Invoke(projectOperEntity);
            }
            else
            {
                OnStoryTimelineEvent?.Invoke(projectOperEntity);
            }
        }

        private void InitProjectOperEvent()
        {
            // AfterTrackAdd and AfterTrackInsert share one handler. AfterTransitionApply and
            // AfterTransitionDelete are not keys here: they reach UpdateTransitionByApplyAll
            // inside the apply-all entity, and on their own they fall through to the outward
            // event.
            _dicProjectOperEvent = new Dictionary<ProjectOperStatus, Action<ProjectOperEntity>>
            {
                [ProjectOperStatus.AfterCreateProject] = OnAfterCreateProjectEvent,
                [ProjectOperStatus.TrackAdd] = OnTrackAddEvent,
                [ProjectOperStatus.AfterTrackAdd] = OnAfterTrackAddEvent,
                [ProjectOperStatus.AfterTrackInsert] = OnAfterTrackAddEvent,
                [ProjectOperStatus.TrackDelete] = OnTrackDeleteEvent,
                [ProjectOperStatus.AfterAnimationTextOper] = OnAfterAnimationTextOper,
                [ProjectOperStatus.AfterBatchMaterialAdd] = OnAfterBatchMaterialAddEvent,
                [ProjectOperStatus.AfterBatchMaterialDelete] = OnAfterBatchMaterialDeleteEvent,
                [ProjectOperStatus.AfterBatchSplit] = OnAfterBatchSplitEvent,
                [ProjectOperStatus.AfterTransitionApplyAll] = OnAfterTransitionApplyAllEvent,
                [ProjectOperStatus.AfterTransitionEdit] = OnAfterTransitionEditEvent,
                [ProjectOperStatus.AfterApplyAllTransitionEdit] = OnAfterApplyAllTransitionEdit,
                [ProjectOperStatus.UpdateMediaPanel] = OnUpdateMediaPanel,
                [ProjectOperStatus.AfterRestoreProject] = OnAfterRestoreProjectEvent,
                [ProjectOperStatus.CleanStoryTimeline] = OnCleanStoryTimelineEvent,
                [ProjectOperStatus.AfterFullSplit] = OnAfterFullSplitEvent,
                [ProjectOperStatus.AfterMediaEffectApplyAll] = OnAfterMediaEffectApplyAllEvent,
                [ProjectOperStatus.SetSelection] = OnSetSelectionEvent,
                [ProjectOperStatus.AfterChangeAspectRatio] = OnAfterChangeAspectRatioEvent,
                [ProjectOperStatus.FindLostResources] = OnFindLostOnlineResources,
            };
        }

        /// <summary>
        /// 更新素材库
        /// </summary>
        /// <param name="operEntity"></param>
        private void OnUpdateMediaPanel(ProjectOperEntity operEntity)
        {
            var mediaPanel = GetMediaPanel();
            // Dereferences the media panel without a null check, so this status assumes the media
            // track exists.
            mediaPanel.UpdateAllStartTime();
        }

        private void OnAfterChangeAspectRatioEvent(ProjectOperEntity operEntity)
        {
            // Re-broadcasts the entity's AspectRatio on the OnAspectRaitoChanged token.
            MessengerHelper.Send<AspectRatioModel>(MessageTokenType.OnAspectRaitoChanged, operEntity.AspectRatio);
        }

        /// <summary>
        /// 更新找回素材
        /// </summary>
        /// <param name="operEntity"></param>
        private void OnFindLostOnlineResources(ProjectOperEntity operEntity)
        {
            // Tag is cast with "as", so a Tag that is not a List<MaterialModel> is sent as null.
            Messenger.Default.Send(operEntity.Tag as List<MaterialModel>, MessageTokenType.UpdateOnlineResources);
        }
        /// <summary>
        /// 设置选中
        /// </summary>
        /// <param name="medisStatusEntity"></param>
        private void OnSetSelectionEvent(ProjectOperEntity medisStatusEntity)
        {
            // The old selection is snapshot before clearing; Cast throws if an entry is not an
            // ITimeLineItem. Subscribers then receive the entity against an empty selection. The
            // selection report runs only when the entity asks for an edit update.
            var selectedItem = SelectionService.CurrentSelection.Cast<ITimeLineItem>().ToList();//把当前的选中清理掉。

            SelectionService.ClearSelection();
            OnStoryTimelineEvent?.Invoke(medisStatusEntity);
            if (medisStatusEntity.Selection.UpdateSelectionEdit)
            {
                SelectedClipContent(selectedItem);//更新编辑项
            }
        }
        /// <summary>
        /// 更新时间轴起始时间
        /// </summary>	
        public void UpdateAllTrack()
        {
            // Recomputes start times on the media track, the final video panel and each visible
            // text track, then redraws the ruler. The background panel found by GetBackVideoPanel
            // is not included.
            GetMediaPanel()?.UpdateAllStartTime();
            GetVideoPanel()?.UpdateAllStartTime();
            GetTextPanel().ForEach(txtPanel => { txtPanel?.UpdateAllStartTime(); });
            this.TimeLineTick.InvalidateVisual();
        }
        /// <summary>
        /// 还原工程
        /// </summary>
        /// <param name="operEntity"></param>
        private void OnAfterRestoreProjectEvent(ProjectOperEntity operEntity)
        {
            //还原之前设置指针为0
            var playLine = GetPlayLine();
            // The play line goes to 0 before the stored operations are replayed. After replay the
            // selection is reported, the view scrolls to the bottom, and the preview receives 0
            // and the restored total time.
            playLine.StartTime = 0;
            var lstRestoreProject = operEntity.Tag as List<RestoreProjectEntity>;
            RestoreProject(lstRestoreProject);
            SelectedClipContent();
            var scrollViewer = VisualHelper.FindVisualParent<ScrollViewer>(this);
            if (scrollViewer != null)
                scrollViewer.ScrollToBottom();
            SendPlayViewMaxTime(0, operEntity.TotalTime);
        }
        /// <summary>
        /// Replays stored operations in a fixed order. Media and track video are replayed inside
        /// transactions on the media, video and text panels. The media start times are then
        /// recomputed, and only after that are audio, track-video index and track audio replayed.
        /// </summary>
        private void RestoreProject(List<RestoreProjectEntity> lstRestoreProject)
        {
            var mediaPanel = GetMediaPanel(); //素材
            var videoPanel = GetVideoPanel(); //音频
            List<TextPanel> listTextPanel = GetTextPanel(); //文字

            //暂停UI更新
            mediaPanel.BeginTransaction();
            videoPanel.BeginTransaction();
            listTextPanel.ForEach(k => { k.BeginTransaction(); });

            // Find returns the first entry of each RestoreEnum type, so a second entry of the same
            // type is not replayed.
            var restoreProjectEntity = lstRestoreProject.Find(t => t.Type == RestoreEnum.Media);
            if (restoreProjectEntity != null)
            {
                RestoreProjectItem(restoreProjectEntity);
            }
            restoreProjectEntity = lstRestoreProject.Find(t => t.Type == RestoreEnum.TrackVideo);
            if (restoreProjectEntity != null)
            {
                RestoreProjectItem(restoreProjectEntity);
            }

            //reset MediaItem layout
            mediaPanel.EndTransaction();
            videoPanel.EndTransaction();
            listTextPanel.ForEach(k => { k.EndTransaction(); });
            // The media layout is final before audio and index operations are replayed, since
            // those are placed against media positions.
            mediaPanel.UpdateAllStartTime();

            restoreProjectEntity = lstRestoreProject.Find(t => t.Type == RestoreEnum.Audio);
            if (restoreProjectEntity != null)
            {
                RestoreProjectItem(restoreProjectEntity);
            }

            restoreProjectEntity = lstRestoreProject.Find(t => t.Type == RestoreEnum.TrackVideoIndex);
            if (restoreProjectEntity != null)
            {
                RestoreProjectItem(restoreProjectEntity);
            }
            restoreProjectEntity = lstRestoreProject.Find(t => t.Type == RestoreEnum.TrackAudio);
            if (restoreProjectEntity != null)
            {
                RestoreProjectItem(restoreProjectEntity);
            }
            // The final video panel's start times and the ruler are refreshed once at the end
            // rather than after each replayed group.
            videoPanel.UpdateAllStartTime();
            this.TimeLineTick.InvalidateVisual();
        }
        /// <summary>
        /// 还原其中一个项目
        /// </summary>
        /// <param name="projectEntity"></param>
        private void RestoreProjectItem(RestoreProjectEntity projectEntity)
        {
            // Each stored operation goes back through OnProjectOperEvent, so it reaches the same
            // handler, or the outward event, as a live notification would.
            foreach (var projectOperEntity in projectEntity.ProjectOpers)
            {
                OnProjectOperEvent(projectOperEntity);
            }
        }

        private void SendPlayViewMaxTime(int? currentTime, int? totalTime)
        {
            // Nothing is sent unless both values are present. The tuple order is current time,
            // then total time.
            if (currentTime != null && totalTime != null)
            {
                MessengerHelper.Send(MessageTokenType.UpdateProjectPreviewMaxTime, Tuple.Create(currentTime.Value, totalTime.Value));
            }
        }
        /// <summary>
        /// 新建工程
        /// </summary>
        /// <param name="medisStatusEntity"></param>
        private void OnAfterCreateProjectEvent(ProjectOperEntity medisStatusEntity)
        {
            // A new project only resets the play line to 0 and redraws the ruler; the tracks
            // themselves are left as they are.
            GetPlayLine().StartTime = 0;
            this.TimeLineTick.InvalidateVisual();
        }
        /// <summary>
        /// 清空
        /// </summary>
        /// <param name="medisStatusEntity"></param>
        private void OnCleanStoryTimelineEvent(ProjectOperEntity medisStatusEntity)
        {
            Clear();
        }
        /// <summary>
        /// 插入轨道
        /// </summary>
        /// <param name="medisStatusEntity"></param>
        private void OnTrackAddEvent(ProjectOperEntity medisStatusEntity)
        {
            // The new TextPanel is inserted at index 0 of the first nested StackPanel, so added
            // tracks appear at the top. It takes this panel's UnitSize and a paste command wired
            // to the object overloads OnPasteClip and OnCanPaste.
            var firstElement = VisualHelper.FindVisualChild<StackPanel>(this)?.FirstOrDefault();
            AddTrackContent lstTrackContent = medisStatusEntity.TrackContent;
            var textPanel = new TextPanel(this)
            {
                DataContext = lstTrackContent,
                UnitSize = UnitSize,
                PasteCommand = new CommandBase(OnPasteClip, OnCanPaste),
            };
            firstElement?.Children.Insert(0, textPanel);
        }
        /// <summary>
        /// 刷新控制器大小
        /// </summary>
        /// <param name="medisStatusEntity"></param>
        private void OnAfterTrackAddEvent(ProjectOperEntity medisStatusEntity)
        {
            // After a track is added or inserted, listeners are told to resize their controllers,
            // and the edit preview is re-evaluated at the current play line.
            MessengerHelper.Send(TimeLineTokenType.RefreshControllerSize, true);
            UpdatePreviewEdit();
        }
        /// <summary>
        /// 轨道删除
        /// </summary>
        /// <param name="medisStatusEntity"></param>
        private void OnTrackDeleteEvent(ProjectOperEntity medisStatusEntity)
        {
            // The track is looked up by TrackID among visible text panels only, then removed from
            // the nested StackPanel and disposed. When no visible panel matches, nothing happens.
            StackPanel stackPanel = VisualHelper.FindVisualChild<StackPanel>(this)?.FirstOrDefault();
            var lstTrackContent = medisStatusEntity.TrackContent;
            var id = lstTrackContent.ID;
            TextPanel textPanel = GetTextPanel().Find(t => t.TrackID == id);
            if (textPanel != null)
            {
                stackPanel?.Children.Remove(textPanel);
                textPanel.Dispose();
            }

        }
        private void OnAfterAnimationTextOper(ProjectOperEntity medisStatusEntity)
        {
            // SetPlayLine ignores negative seek times, so an entity whose SeekTime is negative
            // leaves the play line where it is.
            SetPlayLine(medisStatusEntity.SeekTime);
        }
        /// <summary>
        /// 添加素材
        /// </summary>
        /// <param name="medisStatusEntity"></param>
        private void OnAfterBatchMaterialAddEvent(ProjectOperEntity medisStatusEntity)
        {
            // Tag must be a boxed bool, because the unboxing cast throws otherwise. When it is
            // true all tracks are re-timed before the play line moves and the preview's maximum
            // time is updated.
            MediaPanel mediaPanel = GetMediaPanel();
            var needUpdateAll = (bool)medisStatusEntity.Tag;
            if (needUpdateAll)
                UpdateAllTrack();
            SetPlayLine(medisStatusEntity.SeekTime);
            SendPlayViewMaxTime(medisStatusEntity.SeekTime, medisStatusEntity.TotalTime);
            //暂停更新刷新素材控制器参数
            if (medisStatusEntity.RefreshProperty == RefreshUIProperty.Update)
            {
                AddClipContent material = medisStatusEntity.ClipContent;
                mediaPanel?.RefreshMedisEditPanelParam(material);
            }
        }
        /// <summary>
        /// 批量删除素材成功
        /// </summary>
        /// <param name="medisStatusEntity"></param>
        private void OnAfterBatchMaterialDeleteEvent(ProjectOperEntity medisStatusEntity)
        {
            // Deleting and splitting both re-time all tracks before moving the play line, so
            // AutoScroll measures positions from the updated layout.
            UpdateAllTrack();
            SetPlayLine(medisStatusEntity.SeekTime);
        }
        /// <summary>
        /// 分割成功
        /// </summary>
        /// <param name="medisStatusEntity"></param>
        private void OnAfterBatchSplitEvent(ProjectOperEntity medisStatusEntity)
        {
            UpdateAllTrack();
            SetPlayLine(medisStatusEntity.SeekTime);
        }

        /// <summary>
        /// 全局应用
        /// </summary>
        /// <param name="operEntity"></param>
        private void OnAfterTransitionApplyAllEvent(ProjectOperEntity operEntity)
        {
            // Tag holds one entity per affected transition. Each one is applied or removed before
            // the tracks are re-timed and the play line is redrawn.
            List<ProjectOperEntity> operEntities = operEntity.Tag as List<ProjectOperEntity>;
            //更新转场并刷新界面
            UpdateTransitionByApplyAll(operEntities);
            UpdateAllTrack();
            GetPlayLine().Refresh();
        }

        /// <summary>
        /// 应用全局转场
        /// </summary>
        /// <param name="notifyModels"></param>
        private void UpdateTransitionByApplyAll(List<ProjectOperEntity> notifyModels)
        {
            // The list of text-track controls is gathered once and handed to the transition
            // helpers for every entity in the loop.
            var mediaPanel = GetMediaPanel();
            var textBlocks = GetTimeLineItemControlOfText();
            foreach (var notifyModel in notifyModels)
            {
                AddTransitionContent content = notifyModel.TransitionContent;

                TransitionItem mediaItem = mediaPanel.FindTransitionItem(content, out int itemIndex);
                if (mediaItem != null)
                {
                    // For an apply, Tag carries the transition file path as a string. Statuses
                    // other than AfterTransitionApply and AfterTransitionDelete are ignored for
                    // that entity.
                    if (notifyModel.Status == ProjectOperStatus.AfterTransitionApply)
                    {
                        string filePath = notifyModel.Tag.ToString();
                        //应用转场
                        mediaPanel.ChangeTransition(itemIndex, mediaItem, content, filePath, textBlocks);
                    }
                    else if (notifyModel.Status == ProjectOperStatus.AfterTransitionDelete)
                    {
                        //删除转场
                        TransitionUtil.ChangedDuration(mediaPanel, mediaItem, textBlocks);
                        // Durations are adjusted before the item leaves the media panel, since
                        // ChangedDuration receives the item while it is still a child.
                        // ContainElement is then set to false, which keeps the item out of
                        // select-all and other ContainElement checks.
                        mediaPanel.Remove(mediaItem);
                        //将containElement设置为false
                        mediaItem.ContainElement = false;
                    }
                }
            }
        }

        private void OnAfterTransitionEditEvent(ProjectOperEntity medisStatusEntity)
        {
            // After one transition is edited, the transition sitting directly after clip A among
            // the media panel children is added to the selection. For example, clip A at index 4
            // means index 5 is checked, and the child is selected only if it is a TransitionItem.
            MediaPanel mediaPanel = GetMediaPanel();
            AddTransitionContent transition = medisStatusEntity.TransitionContent;
            if (transition != null)
            {
                MediaItem clipA = mediaPanel.FindMediaItem(transition.ClipAID);
                MediaItem clipB = mediaPanel.FindMediaItem(transition.ClipBID);
                if (clipA != null && clipB != null)
                {
                    int itemIndex = mediaPanel.Children.IndexOf(clipA);
                    itemIndex++;
                    var item = mediaPanel.Children[itemIndex] as TransitionItem;
                    if (item != null)
                    {
                        SelectionService.AddToSelection(item);
                    }
                }
            }
            UpdateAllTrack();
            SetPlayLine(medisStatusEntity.SeekTime);

        }

        private void OnAfterApplyAllTransitionEdit(ProjectOperEntity projectOperEntity)
        {
            // Tag holds pairs of new and old transition content. They are applied first, then the
            // edited transition is reselected in the same way as OnAfterTransitionEditEvent, and
            // finally the tracks are re-timed and the play line moved.
            var mediaPanel = GetMediaPanel();
            //获取每个转场成功的内容
            var lstTransitions = projectOperEntity.Tag as List<AddTransitionContent[]>;
            //遍历修改转场
            UpdateTransitionByApplyAllEdit(mediaPanel, lstTransitions);

            AddTransitionContent transition = projectOperEntity.TransitionContent;
            if (transition != null)
            {
                MediaItem clipA = mediaPanel.FindMediaItem(transition.ClipAID);
                MediaItem clipB = mediaPanel.FindMediaItem(transition.ClipBID);
                if (clipA != null && clipB != null)
                {
                    int itemIndex = mediaPanel.Children.IndexOf(clipA);
                    itemIndex++;
                    var item = mediaPanel.Children[itemIndex] as TransitionItem;
                    if (item != null)
                    {
                        SelectionService.AddToSelection(item);
                    }
                }
            }

            UpdateAllTrack();
            SetPlayLine(projectOperEntity.SeekTime);
        }

        /// <summary>
        /// Each pair holds the new content at index 0 and the old content at index 1. The old
        /// content is given to ChangedDuration before the item takes the new data, and
        /// AppTransition runs last with the item already updated.
        /// </summary>
        private void UpdateTransitionByApplyAllEdit(MediaPanel mediaPanel, List<AddTransitionContent[]> transitions)
        {
            var lstTextBlock = GetTimeLineItemControlOfText();
            foreach (var transition in transitions)
            {
                var content = transition[0];
                var contentOld = transition[1];
                TransitionItem mediaItem = mediaPanel.FindTransitionItem(content, out int itemIndex);
                if (mediaItem != null)
                {
                    TransitionUtil.ChangedDuration(mediaPanel, mediaItem, lstTextBlock, contentOld);
                    mediaItem.UpdateTransitonData(content);
                    TransitionUtil.AppTransition(mediaPanel, mediaItem, itemIndex, lstTextBlock);
                }
            }
        }

        /// <summary>
        /// 全屏分割
        /// </summary>
        /// <param name="medisStatusEntity"></param>
        private void OnAfterFullSplitEvent(ProjectOperEntity medisStatusEntity)
        {
            // A full split needs the same refresh as a batch split: re-time all tracks, then move
            // the play line.
            UpdateAllTrack();
            SetPlayLine(medisStatusEntity.SeekTime);
        }
        /// <summary>
        /// 指针跳至指定位置
        /// </summary>
        /// <param name="seekFrame"></param>
        private void SetPlayLine(int seekFrame)
        {
            // This is a UI-only move: negative frames are ignored rather than clamped as Seek
            // does, and ApiClient.Seek is not called.
            if (seekFrame < 0)
                return;
            TimeLinePlayItem playItem = GetPlayLine();
            // When the play line is already at that frame it is refreshed rather than reassigned.
            if (playItem.StartTime == seekFrame)
            {
                playItem.Refresh();
            }
            else
            {
                playItem.StartTime = seekFrame;
            }
            AutoScroll(seekFrame);
        }

        /// <summary>
        /// 校色，校音应用全局
        /// </summary>
        /// <param name="medisStatusEntity"></param>
        private void OnAfterMediaEffectApplyAllEvent(ProjectOperEntity medisStatusEntity)
        {
            //更新指针
            GetPlayLine().StartTime = medisStatusEntity.SeekTime;
            //更新素材控制器参数
            AddClipContent material = medisStatusEntity.ClipContent;
            // StartTime was set directly above, so neither AutoScroll nor a refresh runs. Editor
            // parameters are refreshed only when the entity carries clip content.
            if (material != null)
            {
                GetMediaPanel().RefreshMedisEditPanelParam(material);
            }
        }

        #endregion
        #region   Commands
        /// <summary>
        /// 选中所有
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param> 
        public void OnSelectAll(object sender, RoutedEventArgs e)
        {
            // Builds the selection from all text-track children, media children whose
            // ContainElement is true, and every child of the final video panel. EndDragSelection
            // brackets the additions, and the result is then reported through SelectedClipContent.
            List<TextPanel> listTextPanel = GetTextPanel();
            SelectionService.EndDragSelection();
            foreach (var textPanel in listTextPanel)
            {
                foreach (var child in textPanel.Children)
                {
                    SelectionService.AddToSelection(child as ISelectable);
                }
            }
            //mediaPanel
            MediaPanel mediaPanel = GetMediaPanel();
            if (mediaPanel != null)
            {
                foreach (var child in mediaPanel.Children)
                {
                    // The ContainElement filter keeps removed transitions, and other media
                    // children with that flag false, out of the selection.
                    if (child is IContainElement c && c.ContainElement)
                    {
                        SelectionService.AddToSelection(c as ISelectable);
                    }
                }
            }
            //videoPanel
            VideoPanel videoPanel = GetVideoPanel();
            if (videoPanel != null)
            {
                foreach (var child in videoPanel.Children)
                {
                    SelectionService.AddToSelection(child as ISelectable);
                }
            }

            SelectionService.EndDragSelection();
            SelectedClipContent();
        }
        /// <summary>
        /// TimeLine Delete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnCanDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete is disabled for one selected TextItem that is a text effect. For example, a
            // lone text effect gives false while a lone plain text gives true. Any other non-empty
            // selection enables delete.
            if (SelectionService.CurrentSelection.Count == 1)
            {
                var textItem = SelectionService.CurrentSelection[0] as TextItem;
                if (textItem != null)
                {
                    e.CanExecute = !textItem.IsTextEffect;
                }
                else
                    e.CanExecute = SelectionService.CurrentSelection.Count > 0;
            }
            else
                e.CanExecute = SelectionService.CurrentSelection.Count > 0;
        }

        /// <summary>
        /// 删除时间轴对象，并检查界面占位宽度变化恢复指针位置。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnDelete(object sender, RoutedEventArgs e)
        {
            // After deleting, focus moves to the enclosing ScrollViewer and the panel is
            // re-established as a focus scope focused on itself. InvalidateRequerySuggested then
            // re-evaluates every command's CanExecute against the new selection.
            ExecuteDelete();

            ScrollViewer scrollViewer = VisualHelper.FindVisualParent<ScrollViewer>(this);
            Keyboard.ClearFocus();
            Keyboard.Focus(scrollViewer);  //移动到 scrollViewer
            FocusManager.SetIsFocusScope(this, true);
            FocusManager.SetFocusedElement(this, this);
            CommandManager.InvalidateRequerySuggested();
        }
        private void ExecuteDelete()
        {
            // ApiClient deletes the selection, an empty project then resets the play line, and
            // DisposeHelper.Collect runs last.
            ApiClient.MaterialBatchDelete(this);
            CheckClearElement();
            DisposeHelper.Collect();
        }
        /// <summary>
        /// 清理数据
        /// </summary>
        private void CheckClearElement()
        {
            double maxTime = GetMaxTime();
            m_logger.Log(LogType.Info, $"track max time {maxTime}");
            // A project length of 0 after deletion seeks to 0, which also scrolls the view to the
            // left end.
            if (maxTime == 0)
            {
                Seek(0);
            }
        }

        #endregion
        #region to Parent TG
        /// <summary>
        /// 查找主轨道
        /// </summary>
        /// <returns></returns>
        internal MediaPanel GetMediaPanel()
        {
            // Scans the direct children for the first Border whose Child is a MediaPanel and
            // returns null when there is none. The scan repeats on every call.
            MediaPanel mediaPanel = null;
            for (int i = 0, iCount = Children.Count; i < iCount; i++)
            {
                var border = Children[i] as Border;
                if (border != null)
                {
                    var media = border.Child as MediaPanel;
                    if (media != null)
                    {
                        mediaPanel = media;
                        break;
                    }
                }

            }
            return mediaPanel;
        }
        /// <summary>
        /// 查找文字轨道
        /// </summary>
        /// <returns></returns>
        internal List<TextPanel> GetTextPanel()
        {
            var acceptElements = new List<TextPanel>();
            // Collects every TextPanel in the visual tree, keeps the visible ones and reverses the
            // order. For example, a search order A, B, C returns C, B, A. Indexes taken from this
            // list, as in OnDrop, follow the reversed order.
            List<TextPanel> elements = VisualHelper.FindVisualChild<TextPanel>(this);
            for (int i = elements.Count - 1; i >= 0; i--)
            {
                TextPanel element = elements[i];
                if (element.IsVisible)
                    acceptElements.Add(element);
            }
            return acceptElements;
        }
        /// <summary>
        /// 智能添加文字轨道
        /// </summary>
        internal TextPanel AutoAddTextPanel()
        {
            TextPanel textPanel = null;
            var firstElement = VisualHelper.FindVisualChild<StackPanel>(this)?.FirstOrDefault();

            // A new, bare TextPanel is inserted at the top only while the container holds fewer
            // than MAX_TEXT_TRACK children. At the limit it returns null, and callers must handle
            // that.
            if (firstElement.Children.Count < TrackUtil.MAX_TEXT_TRACK)
            {
                textPanel = new TextPanel();
                firstElement?.Children.Insert(0, textPanel);
                MessengerHelper.Send(TimeLineTokenType.RefreshControllerSize, true);
            }
            return textPanel;
        }
        /// <summary>
        /// 添加文字轨道
        /// </summary>
        /// <param name="control"></param>
        internal void AddTextPanel(int index, FrameworkElement control)
        {
            var firstElement = VisualHelper.FindVisualChild<StackPanel>(this)?.FirstOrDefault();
            // Inserts at the given index only while under MAX_TEXT_TRACK. At the limit the control
            // is dropped without notice.
            if (firstElement.Children.Count < TrackUtil.MAX_TEXT_TRACK)
            {
                firstElement?.Children.Insert(index, control);
            }
        }
        /// <summary>
        /// 删除文字轨道
        /// </summary>
        /// <param name="control"></param>
        internal void DeleteTextPanel(FrameworkElement control)
        {
            // Removes the control from the text-track container and returns when the container is
            // missing. The control is not disposed here.
            var firstElement = VisualHelper.FindVisualChild<StackPanel>(this)?.FirstOrDefault();
            if (firstElement == null)
                return;
            firstElement.Children.Remove(control);
        }
        /// <summary>
        /// 删除文字轨道
        /// </summary>
        /// <param name="textPanel"></param>
        internal void DeleteTextPanel(TextPanel textPanel)
        {
            // Unlike OnTrackDeleteEvent, the removed panel is not disposed. Disposal, if needed,
            // is left to the caller.
            var firstElement = VisualHelper.FindVisualChild<StackPanel>(this)?.FirstOrDefault();
            if (textPanel != null)
            {
                firstElement?.Children.Remove(textPanel);
            }
        }

        #endregion

        #region 定位
        /// <summary>
        /// 查找每个滑块
        /// </summary>
        /// <returns></returns>
        internal List<TimeLineItemPanel> GetAllTimeLineItemPanel()
        {
            // Returns every TimeLineItemPanel found in the visual tree below this panel.
            return VisualHelper.FindVisualChild<TimeLineItemPanel>(this);
        }
        /// <summary>
        /// 获取轨道索引
        /// </summary>
        /// <param name="itemPanelList"></param>
        /// <param name="itemPanel"></param>
        /// <returns></returns>
        internal int GetPanelIndex(List<TimeLineItemPanel> itemPanelList, TimeLineItemPanel itemPanel)
        {
            // Index of the panel in the given list, or -1 when it is absent.
            return itemPanelList.IndexOf(itemPanel);
        }
        /// <summary>
        /// 获取媒体关联
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        internal List<TimeLineItemControl> GetMediaReleation(Guid ID)
        {
            // Collects the items on visible text tracks and on the background audio panel whose
            // ParentID matches the given ID. These are the clips tied to that parent item.
            var acceptElements = new List<TimeLineItemControl>();
            List<TextPanel> listTextPanel = GetTextPanel();
            foreach (var textPanel in listTextPanel)
                foreach (var control in textPanel.Children)
                {
                    if (control is TimeLineItemControl src && src.ParentID == ID)
                    {
                        acceptElements.Add(src);
                    }
                }
            var backPanel = GetBackVideoPanel();
            foreach (var control in backPanel.Children)
            {
                if (control is TimeLineItemControl src && src.ParentID == ID)
                {
                    acceptElements.Add(src);
                }
            }
            return acceptElements;
        }
        /// <summary>
        /// 获取所有 文字特效，文字panel中的TimeLineItem
        /// </summary>
        /// <returns></returns>
        internal IList<TimeLineItemControl> GetTimeLineItemControlOfText()
        {
            // Returns every TimeLineItemControl on the visible text tracks, ordered by
            // GetTextPanel's reversed track order and then by child order.
            var itemPanelList = new List<TimeLineItemControl>();
            var textPanelList = GetTextPanel();
            if (textPanelList.Count > 0)
                foreach (var textPanel in textPanelList)
                    foreach (var control in textPanel.Children)
                    {
                        if (control is TimeLineItemControl src)
                        {
                            itemPanelList.Add(src);
                        }
                    }
            return itemPanelList;
        }
        /// <summary>
        /// 获取播放指针
        /// </summary>
        /// <returns></returns>
        internal TimeLinePlayItem GetPlayLine()
        {
            // Returns null when no ruler is set; most callers dereference the result directly.
            return TimeLineTick?.PlayLine;
        }
        /// <summary>
        /// 获取背景声容器
        /// </summary>
        /// <returns></returns>
        internal VideoPanel GetBackVideoPanel()
        {
            // The background track is the first Border child whose VideoPanel has IsShowBorder set
            // to false. It returns null when there is none.
            VideoPanel panel = null;
            for (int i = 0; i < Children.Count; i++)
            {
                var border = Children[i] as Border;
                if (border != null)
                {
                    //背景轨道
                    var videoPanel = border.Child as VideoPanel;
                    if (videoPanel != null && !videoPanel.IsShowBorder)
                    {
                        panel = videoPanel;
                        break;
                    }
                }
            }
            return panel;
        }
        /// <summary>
        /// 获取配音容器
        /// </summary>
        /// <returns></returns>
        internal VideoPanel GetVideoPanel()
        {
            // The video panel is whatever the last Border child holds. It returns null if that
            // child is not a VideoPanel.
            var lastBorder = Children.OfType<Border>()?.LastOrDefault();
            if (lastBorder != null)
            {
                return lastBorder.Child as VideoPanel;
            }
            return null;
        }
        /// <summary>
        /// 重新计算位置
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="left"></param>
        internal void CalcuateLocation(double startTime, ref double left, bool isBackFps = false)
        {
            // Converts a time to a pixel X on the media track. Times strictly after the end of the
            // last timed media item map to that item's right edge. Otherwise the first timed
            // control whose truncated half-open range holds the time is used, and no match gives
            // 0.
            var mediaPanel = GetMediaPanel();
            if (mediaPanel != null)
            {
                var lastMediaItem = mediaPanel.Children.OfType<MediaItem>()?.LastOrDefault(t => t.ContainTime);//最后一个素材
                if (lastMediaItem != null)
                {
                    double endTime = lastMediaItem.StartTime + lastMediaItem.Duration;//结束时间
                    double endWidth = lastMediaItem.Left;
                    if (startTime > endTime)
                    {
                        left = endWidth + lastMediaItem.Width;
                        return;
                    }
                    // Controls without ContainTime are skipped. When there is no media panel or no
                    // timed media item, left keeps the caller's value.
                    var mediaItems = mediaPanel.Children.OfType<TimeLineItemControl>().Where(t => t.ContainTime);
                    if (mediaItems.Count() > 0)
                    {
                        var lastItem = mediaItems.FirstOrDefault(t => startTime >= (int)t.StartTime && startTime < (int)(t.StartTime + t.Duration));
                        if (lastItem != null)
                        {
                            double leftLast = lastItem.Left;
                            double rarioValue = 0;
                            if (!isBackFps)
                            {
                                // In direct mode the offset into the item is converted with
                                // TimeConverter at the item's own UnitSize.
                                rarioValue = TimeConverter.ConvertToDistance(startTime - lastItem.StartTime, lastItem.UnitSize);
                            }
                            else
                            {
                                // In proportional mode the offset is scaled over Width with
                                // duration minus one as the denominator. For example, Left 200,
                                // Width 100, start 0, duration 101 and time 50 give 50/100 × 100 =
                                // 50, so left is 250, and the item's last frame lands on its right
                                // edge.
                                rarioValue = lastItem.Width * ((startTime - lastItem.StartTime) / (lastItem.Duration - (isBackFps ? 1 : 0)));
                            }
                            left = leftLast + rarioValue;
                        }
                        else
                        {
                            left = 0;
                        }

                    }
                }
            }
        }
        /// <summary>
        /// 重新计算时间
        /// </summary>
        /// <param name="left"></param>
        /// <param name="startTime"></param>
        internal void CalcuateTime(ref double left, ref double startTime)
        {
            // Converts a pixel X back to a time and snaps the X to match. Past the timed content,
            // the result is clamped to one unit before GetMaxTime. Over a timed media item, the
            // offset is truncated to whole time units.
            double realLeft = left;
            var mediaPanel = GetMediaPanel();
            if (mediaPanel != null)
            {
                var lastMediaItem = mediaPanel.Children.OfType<MediaItem>()?.LastOrDefault(t => t.ContainTime);
                if (lastMediaItem != null)
                {
                    double endWidth = lastMediaItem.Left + lastMediaItem.Width;
                    // The end X is measured from the last timed media item's Left plus the
                    // distance of the project's remaining length. It is based on GetMaxTime rather
                    // than on that item's own Width.
                    double maxTime = GetMaxTime() - lastMediaItem.StartTime;
                    double maxWidth = TimeConverter.ConvertToDistance(maxTime, lastMediaItem.UnitSize);
                    endWidth = lastMediaItem.Left + maxWidth;
                    if (realLeft > endWidth)
                    {
                        startTime = lastMediaItem.StartTime + lastMediaItem.Duration - 1;
                        realLeft = lastMediaItem.Left + lastMediaItem.Width;

                        // After clamping, the time is GetMaxTime() minus 1 and the X is the end
                        // position computed above. For example, a max time of 500 gives 499.
                        startTime = lastMediaItem.StartTime + maxTime - 1;
                        realLeft = lastMediaItem.Left + maxWidth;
                    }
                    else if (mediaPanel.Children.Count > 0)
                    {
                        var firstMediaItem = mediaPanel.Children.OfType<TimeLineItemControl>().FirstOrDefault(t =>
                        {
                            return realLeft >= t.Left && realLeft < t.Left + t.Width;
                        });
                        if (firstMediaItem != null)
                        {
                            if (firstMediaItem is IContainElement && firstMediaItem.ContainTime)
                            {
                                double sTime = firstMediaItem.StartTime;
                                // The offset is truncated to an int before the X is recomputed, so
                                // the returned left falls on a whole time unit inside the item.
                                var offsetTime = (int)TimeConverter.ConvertFromDistance(left - firstMediaItem.Left, firstMediaItem.UnitSize);
                                startTime = sTime + offsetTime;
                                realLeft = firstMediaItem.Left + TimeConverter.ConvertToDistance(offsetTime, firstMediaItem.UnitSize);
                            }
                            else
                            {
                                //获取到文字特效
                                int index = mediaPanel.Children.IndexOf(firstMediaItem);
                                // A control that is not a timed container, such as a text-effect
                                // media item or a transition, snaps to the last unit and right
                                // edge of the child just before it, provided that child is a
                                // MediaItem.
                                var mediaItem = (mediaPanel.Children[index - 1]) as MediaItem;
                                if (mediaItem != null)
                                {
                                    realLeft = mediaItem.Left + mediaItem.Width;
                                    startTime = mediaItem.StartTime + mediaItem.Duration - 1;
                                }

                            }

                        }
                    }
                }
            }
            // When nothing on the media track lies under the X, startTime is left as passed in and
            // left is returned unchanged.
            left = realLeft;
        }
        /// <summary>
        /// 获取总时间
        /// </summary>
        /// <returns></returns>
        internal double GetMaxTime()
        {
            // Positive totals are adjusted by TimeConverter.GetFPSLength. Zero or negative totals
            // are returned as ApiClient reports them.
            var totalTime = ApiClient.GetProjectTotalTime();
            if (totalTime > 0)
                totalTime = TimeConverter.GetFPSLength(totalTime);
            return totalTime;
        }
        /// <summary>
        /// 开始播放时间
        /// </summary>
        /// <param name="left"></param>
        /// <param name="startTime"></param>
        internal void CalcuateStartTime(double left, ref double startTime)
        {
            // Picks the first media-track child whose closed span from Left to Left plus Width
            // holds the X, and falls back to the last child. The X offset from that child is
            // converted to a time. Every child is read as a TimeLineItemControl.
            var mediaPanel = GetMediaPanel();
            var mediaCount = mediaPanel.Children.Count;
            TimeLineItemControl mediaItem = null;
            for (int i = 0; i < mediaCount; i++)
            {
                var item = mediaPanel.Children[i] as TimeLineItemControl;
                if (left >= item.Left && left <= item.Left + item.Width)
                {
                    mediaItem = item;
                    break;
                }
            }
            if (mediaItem == null && mediaCount > 0)
            {
                // With the last-child fallback, an X beyond the track end produces a time past
                // that child's end, by the distance beyond its Left.
                mediaItem = mediaPanel.Children[mediaCount - 1] as TimeLineItemControl;
            }
            if (mediaItem != null)
            {
                double time = TimeConverter.ConvertFromDistance(left - mediaItem.Left, mediaItem.UnitSize);
                startTime = mediaItem.StartTime + time;
            }
            // The "#0" format rounds to the nearest whole number before parsing. For example,
            // 123.6 becomes 124. With no children the caller's value is only rounded.
            startTime = int.Parse(startTime.ToString("#0"));
        }

        /// <summary>
        /// Returns the pixel width that the span from startTime to startTime plus duration covers
        /// on the media track, including transitions it crosses. It returns 0 when no item holds
        /// startTime.
        /// </summary>
        internal double CalcuateWidth(double startTime, double duration)
        {
            var mediaPanel = GetMediaPanel();
            var mediaCount = mediaPanel.Children.Count;
            int beginIndex = -1;
            int endIndex = -1;
            for (int i = 0; i < mediaCount; i++)
            {
                var mediaItem = mediaPanel.Children[i] as TimeLineItemControl;
                // The scan stops at the first media item without ContainTime, so items after it
                // are not considered for either index.
                if (mediaItem.TimeLineItemType == TimeLineItemType.Media && !(mediaItem as MediaItem).ContainTime)
                {
                    break;
                }

                // Later matches overwrite earlier ones, so for overlapping ranges the begin and
                // end indexes point to the last child covering each time.
                if (startTime >= mediaItem.StartTime && startTime < mediaItem.StartTime + mediaItem.Duration)
                {
                    beginIndex = i;
                }
                if (startTime + duration > mediaItem.StartTime && (startTime + duration) <= mediaItem.StartTime + mediaItem.Duration)
                {
                    endIndex = i;
                }
            }
            if (beginIndex == -1)
            {
                return 0;
            }
            if (endIndex == -1)
            {
                // When the span's end is not covered, the width runs to the last timed media item.
                MediaItem lastMedia = mediaPanel.Children.OfType<MediaItem>()?.LastOrDefault(t => t.ContainTime);
                endIndex = mediaPanel.Children.IndexOf(lastMedia);
            }
            double width = 0;
            for (int i = beginIndex; i <= endIndex; i++)
            {
                var mediaItem = mediaPanel.Children[i] as TimeLineItemControl;
                if (mediaItem.ContainTime)
                {
                    // Only the first item loses the part before startTime, and any item ending
                    // after the span loses its tail. For example, one item spanning 0 to 100 and a
                    // span of 20 to 60 give Width − d(20) − d(40), where d is TimeConverter's
                    // distance at the item's UnitSize.
                    double left = TimeConverter.ConvertToDistance(i == beginIndex ? startTime - mediaItem.StartTime : 0, mediaItem.UnitSize);
                    width += mediaItem.Width - left;

                    if ((startTime + duration) < (mediaItem.StartTime + mediaItem.Duration))
                    {
                        width -= TimeConverter.ConvertToDistance(mediaItem.StartTime + mediaItem.Duration - startTime - duration, mediaItem.UnitSize);
                    }
                }
                else if (mediaItem.TimeLineItemType == TimeLineItemType.Transition)
                {
                    // Transitions inside the span add their full width, with no head or tail
                    // trimming.
                    width += mediaItem.Width;
                }
            }
            return width;
        }
        #endregion
        #region Get TimeLine Items
        /// <summary>
        /// 判断是否拥有了
        /// </summary>
        /// <param name="item"></param>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        private bool ContainOfTimeLineItem(TimeLineItemControl item, double currentTime, int minFPS)
        {
            // The item's range is narrowed by minFPS at both ends. For example, start 100,
            // duration 50 and minFPS 2 match times from 102 up to, but not including, 148.
            double itemStartPos = item.StartTime;
            double itemEndPos = item.StartTime + item.Duration;
            return currentTime >= (itemStartPos + minFPS) && currentTime < (itemEndPos - minFPS);
        }
        /// <summary>
        /// 获取文字和元素(媒体)
        /// </summary>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        private List<TimeLineItemControl> GetTextAndElements(double currentTime, int minFPS)
        {
            // For each visible text track, takes the first item whose narrowed range holds the
            // time. It keeps the item only if it is an element or non-effect text and its
            // AddClipContent raw model was found, so there is at most one item per track.
            var list = new List<TimeLineItemControl>();
            List<TextPanel> listTextPanel = GetTextPanel();
            foreach (var textPanel in listTextPanel)
            {
                var listItemControl = textPanel.Children.OfType<TimeLineItemControl>();
                if (listItemControl != null && listItemControl.Count() > 0)
                {
                    TimeLineItemControl item = listItemControl.FirstOrDefault(t =>
                    {
                        return ContainOfTimeLineItem(t, currentTime, minFPS);
                    });
                    if (item != null && ((item.TimeLineItemType == TimeLineItemType.Text && !(item as TextItem).IsTextEffect)
                        || item.TimeLineItemType == TimeLineItemType.Element))
                    {
                        var addClipContent = item.ContentData as AddClipContent;
                        if (!addClipContent.RawModel.IsNotFound)
                        {
                            list.Add(item);
                        }
                    }
                }
            }

            return list;
        }
        /// <summary>
        /// 获取文字
        /// </summary>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        private List<TimeLineItemControl> GetTextAndElements(double currentTime)
        {
            // Same per-track search as the overload above, but with no frame margin and with text
            // effects included. The paste checks use it to detect an effect under the play line.
            var list = new List<TimeLineItemControl>();
            List<TextPanel> listTextPanel = GetTextPanel();
            foreach (var textPanel in listTextPanel)
            {
                var listItemControl = textPanel.Children.OfType<TimeLineItemControl>();
                if (listItemControl != null && listItemControl.Count() > 0)
                {
                    TimeLineItemControl item = listItemControl.FirstOrDefault(t =>
                    {
                        return ContainOfTimeLineItem(t, currentTime, 0);
                    });
                    if (item != null && (item.TimeLineItemType == TimeLineItemType.Text
                        || item.TimeLineItemType == TimeLineItemType.Element))
                    {
                        var addClipContent = item.ContentData as AddClipContent;
                        if (!addClipContent.RawModel.IsNotFound)
                        {
                            list.Add(item);
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// 获取背景音乐列表
        /// </summary>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        private List<TimeLineItemControl> GetBackAudioItems(double currentTime, int minPFS)
        {
            // Returns at most one item: the first background-track item whose narrowed range holds
            // the time.
            var list = new List<TimeLineItemControl>();
            var videoPanel = GetBackVideoPanel();
            if (videoPanel != null)
            {
                var listItemControl = videoPanel.Children.OfType<TimeLineItemControl>();
                if (listItemControl != null && listItemControl.Count() > 0)
                {
                    TimeLineItemControl item = listItemControl.FirstOrDefault(t =>
                    {
                        return ContainOfTimeLineItem(t, currentTime, minPFS);
                    });
                    if (item != null)
                    {
                        list.Add(item);
                    }
                }
            }

            return list;
        }
        /// <summary>
        /// 获取配音或者原音
        /// </summary>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        private List<TimeLineItemControl> GetAudioItems(double currentTime, int minFPS)
        {
            var list = new List<TimeLineItemControl>();
            VideoPanel videoPanel = GetVideoPanel();
            if (videoPanel != null)
            {
                var listItemControl = videoPanel.Children.OfType<TimeLineItemControl>();
                if (listItemControl != null && listItemControl.Count() > 0)
                {
                    // Items whose DataContext is not a VideoViewModel are skipped. Each remaining
                    // item's margin comes from its playback speed.
                    foreach (TimeLineItemControl item in listItemControl)
                    {
                        VideoViewModel itemViewModel = item.DataContext as VideoViewModel;
                        if (itemViewModel != null)
                        {
                            double updateSpeed = 1;
                            if (!string.IsNullOrEmpty(itemViewModel.SpeedValue))
                                updateSpeed = SpeedUtil.GetUpdateSpeed(itemViewModel.SpeedValue);
                            int applySpeedMinFps = SpeedUtil.GetApplySpeedMinFPS(updateSpeed, minFPS);
                            // The speed-adjusted margin is never allowed below minFPS, so a fast
                            // clip does not get a narrower margin than the base one.
                            if (applySpeedMinFps < minFPS)
                                applySpeedMinFps = minFPS;
                            if (ContainOfTimeLineItem(item, currentTime, applySpeedMinFps))
                            {
                                var audioClipContent = item.ContentData as AudioClipContent;
                                // The first matching item ends the search. A missing raw model
                                // ends it with nothing added, so the result holds at most one
                                // item.
                                if (audioClipContent.ClipData.RawModel.IsNotFound)
                                    break;
                                list.Add(item);
                                break;
                            }
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// 获取媒体
        /// </summary>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        private List<TimeLineItemControl> GetMediaItems(double currentTime, int minFPS)
        {
            //时间轴起始时间由时间轴调用
            var list = new List<TimeLineItemControl>();
            MediaPanel mediaPanel = GetMediaPanel();
            if (mediaPanel != null)
            {
                // Nothing is returned once the time reaches the end of the last media item with
                // ContainElement set.
                var lastMediaItem = mediaPanel.Children.OfType<MediaItem>()?.LastOrDefault(t => t.ContainElement);
                if (lastMediaItem != null)
                {
                    double endTime = lastMediaItem.StartTime + lastMediaItem.Duration;//结束时间
                    if (currentTime < endTime)
                    {
                        var mediaItems = mediaPanel.Children.OfType<IContainElement>().Where(t => t.ContainElement);
                        if (mediaItems.Count() > 0)
                        {
                            foreach (TimeLineItemControl item in mediaItems)
                            {
                                // Only media that is not a text effect is matched, and its
                                // DataContext is read as MediaItemViewModule. Unlike
                                // GetAudioItems, the speed-adjusted margin here has no minFPS
                                // floor.
                                if (item.TimeLineItemType == TimeLineItemType.Media && !(item as MediaItem).IsTextEffect)
                                {
                                    var itemViewModel = item.DataContext as MediaItemViewModule;
                                    double updateSpeed = 1;
                                    if (!string.IsNullOrEmpty(itemViewModel.SpeedValue))
                                        updateSpeed = SpeedUtil.GetUpdateSpeed(itemViewModel.SpeedValue);
                                    int applySpeedMinFps = SpeedUtil.GetApplySpeedMinFPS(updateSpeed, minFPS);
                                    if (ContainOfTimeLineItem(item, currentTime, applySpeedMinFps))
                                    {
                                        var addClipContent = item.ContentData as AddClipContent;
                                        // The first matching media item ends the loop. A missing
                                        // raw model ends it without adding anything, so at most
                                        // one media item is returned.
                                        if (addClipContent.RawModel.IsNotFound)
                                            break;
                                        list.Add(item);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// 获取时间轴项
        /// </summary>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        internal List<TimeLineItemControl> GetTimeLineItem(double currentTime)
        {
            // Gathers everything active at a time using the TimeConverter frame margin. The list
            // order is text and elements, then background audio, then the final video panel's
            // audio, then media.
            int minFPS = TimeConverter.GetMinFPS();
            var timelineItems = new List<TimeLineItemControl>();
            //文字+元素
            List<TimeLineItemControl> textTimelineItems = GetTextAndElements(currentTime, minFPS);
            //背景音乐
            List<TimeLineItemControl> backaudioTimelineItems = GetBackAudioItems(currentTime, minFPS);
            //音频配音或者原音
            List<TimeLineItemControl> audioTimelineItems = GetAudioItems(currentTime, minFPS);
            //媒体
            List<TimeLineItemControl> mediaTimelineItems = GetMediaItems(currentTime, minFPS);

            timelineItems.AddRange(textTimelineItems);
            timelineItems.AddRange(backaudioTimelineItems);
            timelineItems.AddRange(audioTimelineItems);
            timelineItems.AddRange(mediaTimelineItems);
            return timelineItems;
        }
        #endregion
        #region other
        /// <summary>
        /// Clear
        /// </summary>
        internal void Clear()
        {
            // Clears the selection, empties the final video panel, then disposes each visible text
            // track before removing every child of the text container. The background and media
            // panels are then cleared, and listeners are told to resize their controllers.
            SelectionService.ClearSelection();
            VideoPanel videoPanel = GetVideoPanel();
            videoPanel.Clear();
            List<TextPanel> listTextPanel = GetTextPanel();
            foreach (var item in listTextPanel)
            {
                item.Dispose();
            }
            var firstElement = VisualHelper.FindVisualChild<StackPanel>(this)?.FirstOrDefault();
            if (firstElement != null)
                firstElement.Children.Clear();

            VideoPanel backVideoPanel = GetBackVideoPanel();
            backVideoPanel.Clear();

            MediaPanel mediaPanel = GetMediaPanel();
            mediaPanel.Clear();
            MessengerHelper.Send(TimeLineTokenType.RefreshControllerSize, true);
        }
        /// <summary>
        /// 地位素材库
        /// </summary>
        /// <param name="time"></param>
        internal MediaItem GetMediaItemByTime(int time)
        {
            // Finds the media item shown at a time. A media item with ContainTime whose truncated
            // range holds the time wins directly; a media item without ContainTime is passed over
            // and the scan continues.
            MediaItem mediaItem = null;
            MediaPanel mediaPanel = GetMediaPanel();
            for (int i = 0, iCount = mediaPanel.Children.Count; i < iCount; i++)
            {
                var item = mediaPanel.Children[i] as TimeLineItemControl;
                if (item != null)
                {
                    double startTime = item.StartTime;
                    double endTime = (int)(startTime + item.Duration);
                    if (time >= (int)startTime && time < endTime)
                    {
                        if (item.TimeLineItemType == TimeLineItemType.Media)
                        {
                            var media = item as MediaItem;
                            if (media != null && media.ContainTime)
                            {
                                mediaItem = media;
                                break;
                            }
                        }
                        else
                        {
                            var transition = item as TransitionItem;
                            if (transition != null && transition.ContainElement)
                            {
                                var transContent = transition.Tag as AddTransitionContent;
                                if (transContent != null)
                                {
                                    // In and Out are parsed with int.Parse and throw on
                                    // non-numeric text. A time within the transition's first In
                                    // units returns the child before it, and a later time returns
                                    // the child after it. For example, a transition starting at
                                    // 200 with In 10 maps 205 to the previous media and 212 to the
                                    // next.
                                    int transitionOffsetIn = int.Parse(transContent.In);
                                    int transitionOffsetOut = int.Parse(transContent.Out);
                                    if (time >= startTime && time < (startTime + transitionOffsetIn))
                                    {
                                        mediaItem = mediaPanel.Children[i - 1] as MediaItem;
                                        break;
                                    }
                                    else
                                    {
                                        mediaItem = mediaPanel.Children[i + 1] as MediaItem;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return mediaItem;
        }

        #endregion


        #region rubber band selection
        /// <summary>
        /// 对象选择服务
        /// </summary>
        internal SelectionService SelectionService
        {
            // Created on first access and bound to this panel, so every command and mouse handler
            // here shares one selection instance.
            get
            {
                if (selectionService == null)
                {
                    selectionService = new SelectionService(this);
                }
                return selectionService;
            }
        }
        /// <summary>
        /// 起始框选点
        /// </summary>
        private Point? rubberbandSelectionStartPoint = null;


        private SelectionService selectionService;
        /// <summary>
        /// Optional behavior-recording service set from outside; OnCopyClip skips recording when it
        /// is null.
        /// </summary>
        public IGAService GAService { get => _gAService; set => _gAService = value; }
        private IGAService _gAService;

        /// <summary>
        /// 鼠标按下，框选
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            TimeLineItemControl item = e.Source as TimeLineItemControl;
            IContainElement container = item as IContainElement;
            // A rubber-band drag starts when the press is not on a timeline item, or is on a
            // container item whose ContainElement is false.
            if (item == null || ((container != null) && !container.ContainElement))
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    rubberbandSelectionStartPoint = e.GetPosition(this);
                    // Without Ctrl or Shift the existing selection is cleared first. Focus moves
                    // to the panel, and marking the event handled stops it from routing further.
                    if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0)
                    {
                        SelectionService.ClearSelection();
                    }
                    this.Focus();
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// 鼠标移动框选范围
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Releasing the left button cancels the band. While a start point exists, every move
            // replaces the previous adorner with a new SelectorAdorner anchored at that point.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                this.rubberbandSelectionStartPoint = null;
            }
            if (rubberbandSelectionStartPoint.HasValue)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null)
                {
                    ClearAdorner();
                    SelectorAdorner adorner = new SelectorAdorner(this, rubberbandSelectionStartPoint);
                    if (adorner != null)
                    {
                        layer.Add(adorner);
                    }
                }
            }
            // Every mouse move over the panel is marked handled, whether or not a band is being
            // drawn.
            e.Handled = true;
        }
        /// <summary>
        /// 清除选择框
        /// </summary>
        public void ClearAdorner()
        {
            // Removes every adorner the layer holds for this panel. Any exception raised while
            // doing so is caught and ignored.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer != null)
            {
                try
                {
                    Adorner[] playerAdorners = layer.GetAdorners(this);
                    if (playerAdorners != null && playerAdorners.Length > 0)
                    {
                        foreach (Adorner adorner in playerAdorners)
                        {
                            layer.Remove(adorner);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Override Measure  解决矩阵滚动后playLine显示不全问题
        /// </summary>
        /// <param name="constraint"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // Children are measured with infinite width and height so each reports its full
            // content size. The desired width is the widest child and the desired height is the
            // sum of the children's heights, whatever constraint the parent offers.
            Size size = new Size(double.PositiveInfinity, double.PositiveInfinity);
            Size desireSize = new Size();
            foreach (UIElement child in InternalChildren)
            {
                if (child != null)
                {
                    child.Measure(size);
                    SetMaxSize(ref desireSize, child, constraint);
                }
            }
            return desireSize;
        }
        private void SetMaxSize(ref Size size, UIElement ele, Size available)
        {
            // Canvas attached offsets are NaN when unset. Left and Top add to the child's size.
            // Right and Bottom replace it with the available size minus the offset when that size
            // is finite; for example, an available width of 800 with Right 50 gives 750.
            double left = Canvas.GetLeft(ele);
            double top = Canvas.GetTop(ele);
            double right = Canvas.GetRight(ele);
            double bottom = Canvas.GetBottom(ele);
            double eleWidth = ele.DesiredSize.Width;
            double eleHeight = ele.DesiredSize.Height;
            if (!double.IsNaN(left))
            {
                eleWidth += left;
            }
            if (!double.IsNaN(top))
            {
                eleHeight += top;
            }
            if (!double.IsNaN(right))
            {
                if (!double.IsPositiveInfinity(available.Width))
                {
                    eleWidth = available.Width - right;
                }
            }
            if (!double.IsNaN(bottom))
            {
                if (!double.IsPositiveInfinity(available.Height))
                {
                    eleHeight = available.Height - bottom;
                }
            }
            // Width keeps the largest child width while height accumulates, matching the vertical
            // stacking of the tracks.
            size.Width = Math.Max(size.Width, eleWidth);
            size.Height += eleHeight;//子元素自上而下排列，高度累加
        }
        #endregion
        #region 事件
        /// <summary>
        /// 主页面刷新数据代理
        /// </summary>
        /// <param name="medisStatusEntity"></param>
        public delegate void StoryTimelineDelegate(ProjectOperEntity medisStatusEntity);
        #endregion
    }


}
