/*
 * A timeline track panel that holds text and frame-animation clip controls, both in Children and
 * in a dictionary keyed by clip ID. When it is built with a TimeLinePanel, it subscribes to that
 * panel's story-timeline events. It handles each project operation through a status-to-handler
 * map, but only when the event's clip belongs to this track; SetSelection and
 * AfterTextAnimationMove are handled before that track check. Handlers create, remove or
 * reposition controls and move the play line to the event's seek time. Item positions are derived
 * from media items through ParentID and Offset. Dropped text or frame-animation materials are
 * turned into a time at the mouse X and added through ApiClient.BatchAddMaterial, and Dispose
 * removes the event subscription.
 */
namespace MovieMaker.StoryTimeline.TimeLine.Text {
    using MovieMaker.Bll.UndoRedo;
    using MovieMaker.Bridge.Models;
    using MovieMaker.StoryTimeline.TimeLine.Interface;
    using MovieMaker.DependencyInjection;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MovieMaker.Models;
    using MovieMaker.Models.JsonModels;
    using MovieMaker.UICommon;
    using MovieMaker.Infrastructure.Helpers;
    using MovieMaker.StoryTimeline.TimeLine.Media;
    using MovieMaker.LogFactory;
    using MovieMaker.LogFactory.ITF;
    using MovieMaker.Infrastructure.Interfaces;
    using MessageTokenType = MovieMaker.Models.Model.EnumType.MessageTokenType;
    using TimeLineItemType = MovieMaker.Models.Model.EnumType.TimeLineItemType;
    using ResizeEditPropertiesModel = MovieMaker.Models.Model.PropertyEditModel.ResizeEditPropertiesModel;

    /// <summary>
    /// 字幕轨道
    /// </summary>
    public class TextPanel : TimeLineItemPanel, IMoveReleation, IDisposable
    {
        private ICommand _pasteCommand;
        private ILog m_logger;
        /// <summary>
        /// Maps each handled ProjectOperStatus to its handler; statuses with no entry are ignored
        /// by SetStoryTimelineEvent.
        /// </summary>
        private Dictionary<ProjectOperStatus, Action<ProjectOperEntity>> _dicProjectOperEvent;
        /// <summary>
        /// Returns the ID of an AddTrackContent DataContext, otherwise an empty string, in which
        /// case GetTrackID builds a positional ID instead.
        /// </summary>
        public string TrackID
        {
            get
            {
                if (DataContext is Models.JsonModels.AddTrackContent trackCont)
                {
                    return trackCont.ID;
                }
                return string.Empty;
            }
        }

        public ICommand PasteCommand
        {
            get => _pasteCommand;
            set => _pasteCommand = value;
        }

        private TimeLinePanel _timeLinePanel;
        /// <summary>
        /// Clip ID to control lookup, kept in step with Children by CreateNewItem,
        /// RemoveTextAnimationItem and Clear.
        /// </summary>
        private Dictionary<string, TimeLineItemControl> _dicTextAnimation;

        public TextPanel()
        {
            // In design mode the logger and dictionary stay null.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            m_logger = Application.Current.GetService<ILog>();

            _dicTextAnimation = new Dictionary<string, TimeLineItemControl>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the dictionary exists before events can
        /// arrive.
        /// </summary>
        public TextPanel(TimeLinePanel timeLinePanel) : this()
        {
            _timeLinePanel = timeLinePanel;
            InitProjectOperEvent();
            _timeLinePanel.OnStoryTimelineEvent += SetStoryTimelineEvent;
            // The menu is built on Loaded, so a PasteCommand assigned after construction is picked
            // up.
            Loaded += TextPanel_Loaded;
        }

        private void TextPanel_Loaded(object sender, RoutedEventArgs e)
        {
            InitMenum();
        }

        private void InitProjectOperEvent()
        {
            _dicProjectOperEvent = new Dictionary<ProjectOperStatus, Action<ProjectOperEntity>>
            {
                //添加文本
                { ProjectOperStatus.AddTextAnimation, OnTextAnimationAdd },
                //添加文本
                { ProjectOperStatus.AddText, OnTextAnimationAdd },
                //删除文本动画
                {ProjectOperStatus.DeleteTextAnimation,OnAnimationDeleteEvent },
                {ProjectOperStatus.DeleteText,OnTextDeleteEvent },
                //修改文本持续时间
                {ProjectOperStatus.UpdateTextAnimationDuration, OnUpdateTextAnimationBeginEndTimeEvent},
                //文本动画在时间线上修剪位置
                { ProjectOperStatus.AfterTextAnimationTrim,OnAfterTextAnimationTrimEvent},
                { ProjectOperStatus.AfterEditAnimation,OnAfterEditAnimationEvent},
                { ProjectOperStatus.AfterEditText,OnAfterEditTextEvent},
                //拖动/修改文本动画到其他轨道
                { ProjectOperStatus.AlterTextAnimationTrack ,OnAlterTextAnimationTrackEvent},
                { ProjectOperStatus.AfterAudioSplit ,OnAfterAudioSplitEvent},
            };
        }

        internal override void Clear()
        {
            // Both collections are cleared together so the lookup never points at a removed
            // control.
            _dicTextAnimation.Clear();
            Children.Clear();
        }

        private void InitMenum()
        {
            // The menu is built once, and only when a paste command is available; after that
            // ContextMenu is non-null and later loads return early.
            if (PasteCommand == null || ContextMenu != null)
            {
                return;
            }

            var menu = new System.Windows.Controls.ContextMenu();
            var item = new MenuItem();
            menu.Items.Add(item);
            item.Header = "Paste";
            item.Command = PasteCommand;
            // The panel itself is passed as the parameter, so the command knows which track to
            // paste into.
            item.CommandParameter = this;
            item.CommandTarget = this;
            menu.Width = 240;
            item.InputGestureText = "Ctrl+V";
            ContextMenu = menu;
        }

        private void SetStoryTimelineEvent(ProjectOperEntity projectOperEntity)
        {
            // Selection is applied before the null-ClipContent check, since a selection event may
            // carry no clip.
            if (projectOperEntity.Status == ProjectOperStatus.SetSelection)
            {
                OnSetSelectionEvent(projectOperEntity);
            }

            if (projectOperEntity.ClipContent == null)
            {
                return;
            }
            string trackID = projectOperEntity.ClipContent.TrackID;

            // Moves are handled before the track filter because a move affects both the source and
            // the destination track.
            if (projectOperEntity.Status == ProjectOperStatus.AfterTextAnimationMove)
            {
                OnAfterTextAnimationMoveEvent(projectOperEntity);
            }

            // Every other handled status applies only to the panel whose track ID matches the
            // clip's TrackID.
            if (trackID != GetTrackID())
            {
                return;
            }

            if (_dicProjectOperEvent.TryGetValue(projectOperEntity.Status, out var action))
            {
                action(projectOperEntity);
            }
        }

        private void OnTextAnimationAdd(ProjectOperEntity projectOperEntity)
        {
            CreateNewItem(projectOperEntity.ClipContent);
        }

        private void OnAnimationDeleteEvent(ProjectOperEntity medisStatusEntity)
        {
            RemoveTextAnimationItem(medisStatusEntity.ClipContent.ID);
        }

        private void OnUpdateTextAnimationBeginEndTimeEvent(ProjectOperEntity medisStatusEntity)
        {
            TimeLineItemControl itemControl = null;
            if (!_dicTextAnimation.TryGetValue(medisStatusEntity.ClipContent.ID, out itemControl))
            {
                return;
            }
            var timeLinePanel = _timeLinePanel;

            // Only AnimationItem and TextItem controls are repositioned; other control types are
            // left as they are.
            if (itemControl is AnimationItem)
            {
                (itemControl as AnimationItem).RefreshLocation(timeLinePanel);
            }
            else if (itemControl is TextItem)
            {
                (itemControl as TextItem).RefreshLocation(timeLinePanel);
            }
        }

        private void OnAfterTextAnimationTrimEvent(ProjectOperEntity medisStatusEntity)
        {
            TimeLineItemControl itemControl = null;
            if (!_dicTextAnimation.TryGetValue(medisStatusEntity.ClipContent.ID, out itemControl))
            {
                return;
            }
            var timeLinePanel = _timeLinePanel;
            if (itemControl is AnimationItem)
            {
                (itemControl as AnimationItem).RefreshLocation(timeLinePanel);
            }
            else if (itemControl is TextItem)
            {
                (itemControl as TextItem).RefreshLocation(timeLinePanel);
            }
            // After repositioning, the play line is moved to the trim's seek time; a negative seek
            // time leaves it unchanged.
            this.SetPlayLine(medisStatusEntity.SeekTime);

        }

        private void OnAfterTextAnimationMoveEvent(ProjectOperEntity medisStatusEntity)
        {
            TimeLineItemControl itemControl = null;
            var timeLinePanel = _timeLinePanel;

            var currTrackID = GetTrackID();
            var content = medisStatusEntity.ClipContent;
            // Tag is compared with the track IDs as the track the clip came from, while
            // content.TrackID is where it now lives. For a move from Track1 to Track2, the Track2
            // panel creates a control, the Track1 panel removes its own, and other panels do
            // nothing.
            var conTrackID = medisStatusEntity.Tag.ToString();
            if (currTrackID == content.TrackID)
            {
                if (conTrackID != currTrackID)
                {
                    // The clip is new to this track, so a control is created and registered.
                    itemControl = CreateNewItem(content);
                }
                else
                {
                    // Same-track move: the existing control is only repositioned.
                    if (_dicTextAnimation.TryGetValue(content.ID, out itemControl))
                    {
                        if (itemControl is AnimationItem)
                        {
                            (itemControl as AnimationItem).RefreshLocation(timeLinePanel);
                        }
                        else if (itemControl is TextItem)
                        {
                            (itemControl as TextItem).RefreshLocation(timeLinePanel);
                        }
                    }
                }
            }
            else
            {
                if (conTrackID == currTrackID)
                {
                    // This panel is the source track, so the control is removed from the panel
                    // whose TrackID equals conTrackID.
                    RemoveOtherTrackItem(conTrackID, content.ID);
                }
            }
        }

        private void OnTextDeleteEvent(ProjectOperEntity medisStatusEntity)
        {
            RemoveTextAnimationItem(medisStatusEntity.ClipContent.ID);
        }

        private void OnAfterEditAnimationEvent(ProjectOperEntity medisStatusEntity)
        {
            var id = medisStatusEntity.ClipContent.ID;
            TimeLineItemControl itemControl = null;
            if (!_dicTextAnimation.TryGetValue(id, out itemControl))
            {
                return;
            }
            // A resize model in Tag is forwarded as a text data change and positions are
            // refreshed; any other Tag only moves the play line.
            if (medisStatusEntity.Tag is ResizeEditPropertiesModel model)
            {
                MessengerHelper.Send(MessageTokenType.TextDataChange, model);
                _timeLinePanel.RefreshPosition();
            }
            else
            {
                this.SetPlayLine(medisStatusEntity.SeekTime);
            }
        }

        private void OnAfterEditTextEvent(ProjectOperEntity medisStatusEntity)
        {
            var id = medisStatusEntity.ClipContent.ID;
            TimeLineItemControl itemControl = null;
            if (!_dicTextAnimation.TryGetValue(id, out itemControl))
            {
                return;
            }
            // Any non-null Tag triggers a position refresh; a null Tag moves the play line
            // instead.
            if (medisStatusEntity.Tag != null)
            {
                _timeLinePanel.RefreshPosition();
            }
            else
            {
                this.SetPlayLine(medisStatusEntity.SeekTime);
            }
        }


        private void OnAlterTextAnimationTrackEvent(ProjectOperEntity medisStatusEntity)
        {
            var content = medisStatusEntity.ClipContent;
            CreateNewItem(content);
        }

        private void OnSetSelectionEvent(ProjectOperEntity medisStatusEntity)
        {
            var currTrackID = GetTrackID();
            var timeLinePanel = _timeLinePanel;
            // Adds this track's clips to the current selection without clearing it first, so the
            // result is additive. Each addition broadcasts unless a drag selection is in progress.
            foreach (var clip in medisStatusEntity.Selection.TextAnimationClips)
            {
                if (clip.TrackID == currTrackID)
                {
                    TimeLineItemControl itemControl = null;
                    if (_dicTextAnimation.TryGetValue(clip.ID, out itemControl))
                    {
                        timeLinePanel.SelectionService.AddToSelection(itemControl);
                    }
                }
            }
        }

        private void OnAfterAudioSplitEvent(ProjectOperEntity medisStatusEntity)
        {
            this.SetPlayLine(medisStatusEntity.SeekTime);
        }

        private void SetPlayLine(int seekTime)
        {
            // A negative seek time means the event carries no seek, so the play line stays where
            // it is.
            if (seekTime < 0)
            {
                return;
            }
            var timeLinePanel = _timeLinePanel;
            var playLine = timeLinePanel.GetPlayLine();
            // When the play line already sits at seekTime, it is refreshed instead of being
            // assigned the same value.
            if (playLine.StartTime == seekTime)
            {
                playLine.Refresh();
            }
            else
            {
                playLine.StartTime = seekTime;
            }
            // Scrolls the timeline toward seekTime.
            timeLinePanel.AutoScroll(seekTime);
        }

        private TimeLineItemControl RemoveOtherTrackItem(string trackId, string clipID)
        {
            // Looks up the panel by its TrackID property, not by the positional ID GetTrackID may
            // produce.
            var textPanel = _timeLinePanel.GetTextPanel().Find(t => t.TrackID == trackId);
            var itemControl = textPanel?.GetTextAnimationItem(clipID);
            if (itemControl != null)
            {
                textPanel?.RemoveTextAnimationItem(clipID);
            }
            // Returns the removed control, or null when no such track or clip is found.
            return itemControl;
        }

        internal void RemoveTextAnimationItem(string clipID)
        {
            TimeLineItemControl itemControl = null;
            // An unknown clip ID is a no-op.
            if (!_dicTextAnimation.TryGetValue(clipID, out itemControl))
            {
                return;
            }
            _dicTextAnimation.Remove(clipID);
            Remove(itemControl);
        }

        private TimeLineItemControl CreateNewItem(AddClipContent clipContent)
        {
            TimeLineItemControl itemControl = null;
            var timeLinePanel = _timeLinePanel;
            // Only frame animations and text create controls; any other material type returns null
            // and is not recorded.
            if (clipContent.RawModel._Type == MaterialType.FrameAnimation)
            {
                var animationItem = AnimationItem.CreateControl(clipContent, UnitSize);
                // Inserting at the index for BeginTime keeps Children in time order before the
                // item is positioned.
                var index = GetIndexByTime(clipContent.BeginTime);
                InsertItem(index, animationItem);
                animationItem.RefreshLocation(timeLinePanel);
                itemControl = animationItem;
            }
            else if (clipContent.RawModel._Type == MaterialType.AddText)
            {
                var textItem = TextItem.CreateTextControl(clipContent, UnitSize);
                var index = GetIndexByTime(clipContent.BeginTime);
                InsertItem(index, textItem);
                textItem.RefreshLocation(timeLinePanel);
                itemControl = textItem;
            }
            if (itemControl != null)
            {
                // The indexer overwrites any control already stored under the same clip ID.
                _dicTextAnimation[clipContent.ID] = itemControl;
            }
            return itemControl;
        }

        internal TimeLineItemControl GetTextAnimationItem(string clipID)
        {
            TimeLineItemControl itemControl = null;
            _dicTextAnimation.TryGetValue(clipID, out itemControl);
            return itemControl;
        }

        private string GetTrackID()
        {
            // Falls back to "Track" plus this panel's 1-based position among the text panels, e.g.
            // the third panel gives "Track3"; it returns "" when there is no timeline panel or
            // panel list.
            if (string.IsNullOrEmpty(TrackID))
            {
                var timeLinePanel = _timeLinePanel;
                if (timeLinePanel == null)
                {
                    return "";
                }

                var textPanels = timeLinePanel.GetTextPanel();
                if (textPanels == null)
                {
                    return "";
                }
                var index = textPanels.IndexOf(this) + 1;
                return $"Track{index}";
            }
            return TrackID;
        }

        internal override void AddItem(TimeLineItemControl itemControl)
        {
            // The item is anchored to its parent media item; if no media item has that ID, nothing
            // is added.
            var mediaItem = _timeLinePanel.GetMediaPanel().GetMediaItemByID(itemControl.ParentID);
            if (mediaItem != null)
            {
                var mediaLeft = Canvas.GetLeft(mediaItem);
                itemControl.UnitSize = this.UnitSize;
                itemControl.Left = mediaLeft;
                // Inserts after the child whose Left is nearest below the media item's left edge,
                // so Children stays ordered by position.
                var index = GetItemPanelIndex(mediaLeft);
                Children.Insert(index, itemControl);
                itemControl.PlaceOnCanvas();
            }
        }

        internal override void UpdateBackTimeLineItem(TimeLineItemControl itemControl)
        {
            // Skipped while a transaction is open.
            if (transaction)
            {
                return;
            }
            var mediaPanel = _timeLinePanel.GetMediaPanel();
            // Only items after itemControl are re-anchored.
            var itemIndex = Children.IndexOf(itemControl) + 1;
            for (var i = itemIndex; i < Children.Count; i++)
            {
                if (Children[i] is TimeLineItemControl item)
                {
                    var mediaItem = mediaPanel.GetMediaItemByID(item.ParentID);
                    if (mediaItem != null)
                    {
                        var left = mediaItem.Left;
                        // Text-effect items with a positive StartTick are reset to StartTick 0 and
                        // Offset 0, which snaps them to their media item's start.
                        if (item.TimeLineItemType == TimeLineItemType.Text && ((item as TextItem).IsTextEffect) && item.StartTick > 0)
                        {
                            item.StartTick = 0;
                            item.Offset = 0;
                        }
                        // New start is the media start plus Offset, e.g. media StartTime 5000 and
                        // Offset 1200 give 6200; Left moves by that Offset converted to distance
                        // at the current UnitSize.
                        var startTime = mediaItem.StartTime + item.Offset;
                        item.SetValue(TimeLineItemControl.StartTimeProperty, startTime);
                        var moveDistance = TimeConverter.ConvertToDistance(item.Offset, UnitSize);
                        item.Left = left + moveDistance;
                    }
                }
            }
        }

        internal override void UpdateAllStartTime()
        {
            if (transaction)
            {
                return;
            }
            var timeLinePanel = _timeLinePanel;
            for (var i = 0; i < Children.Count; i++)
            {
                // Children that are not TimeLineItemControl become null and are skipped by
                // RefreshTextAnimationLocation.
                var itemControl = Children[i] as TimeLineItemControl;
                RefreshTextAnimationLocation(timeLinePanel, itemControl);
            }
        }

        private void RefreshTextAnimationLocation(TimeLinePanel in_timeLinePanel, TimeLineItemControl in_itemControl)
        {
            var item = in_itemControl;
            if (item == null)
            {
                return;
            }
            var content = item.Tag as AddClipContent;
            // The item is re-parented to whichever media item covers the clip's BeginTime; if none
            // does, the item is left untouched.
            var mediaItem = in_timeLinePanel.GetMediaItemByTime(content.BeginTime);
            if (mediaItem == null)
            {
                return;
            }
            item.StartTime = content.BeginTime;
            item.Duration = content.Duration;
            item.ParentID = mediaItem.ID;

            var startTickOff = content.BeginTime - mediaItem.StartTime;
            // With BeginTime 7000 and a media item starting at 5000, Offset becomes 2000.
            item.Offset = (int)Math.Max(item.StartTime - mediaItem.StartTime, (startTickOff));

            var left = item.Left;
            // Converts the start time to a horizontal position, starting from the item's current
            // Left.
            in_timeLinePanel.CalcuateLocation(item.StartTime, ref left, false);
            item.Left = left;
            item.PlaceOnCanvas();
        }

        /// <summary>
        /// Appends this track's text and animation controls to the caller's lists; other item types
        /// are ignored.
        /// </summary>
        public void RefreshItemControl(MediaPanel mediaPanel, ref List<TimeLineItemControl> textItemsList, ref List<TimeLineItemControl> aniItemsList)
        {
            for (var i = 0; i < Children.Count; i++)
            {
                if (Children[i] is TimeLineItemControl item)
                {
                    if (item.TimeLineItemType == TimeLineItemType.Text)
                    {
                        textItemsList.Add(item);
                    }
                    else if (item.TimeLineItemType == TimeLineItemType.Animation)
                    {
                        aniItemsList.Add(item);
                    }
                }
            }
        }

        public void MoveItem(MediaItem mItem)
        {
            var timeLinePanel = _timeLinePanel;
            // Only items parented to the moved media item are processed.
            var children = Children.OfType<TimeLineItemControl>().Where(t => t.ParentID == mItem.ID).ToList();
            for (int i = 0; i < children.Count(); i++)
            {
                var item = children.ElementAt(i);
                if (item == null)
                {
                    continue;
                }
                if (item.ParentID != mItem.ID)
                {
                    continue;
                }

                var content = item.Tag as AddClipContent;
                // The clip's BlankLength is parsed as the new start time, so a non-numeric value
                // throws here.
                var time = int.Parse(content.BlankLength);
                item.SetValue(TimeLineItemControl.StartTimeProperty, (double)time);

                // The item is removed and reinserted at the index for its new time, which keeps
                // Children in time order.
                Remove(item);
                var index = GetIndexByTime(time);
                InsertItem(index, item);
                var left = item.Left;
                timeLinePanel.CalcuateLocation(item.StartTime, ref left, false);
                item.Left = left;
                item.PlaceOnCanvas();
            }
        }


        /// <summary>
        /// Returns the index after the child whose Left is closest below left, or 0 if none is left
        /// of it. For child Lefts 10, 50, 30 and left 40, the distances are 30 and 10, so the
        /// result is 3.
        /// </summary>
        public int GetItemPanelIndex(double left)
        {
            int index = 0;
            double minLeft = double.MaxValue;
            for (int i = 0; i < Children.Count; i++)
            {
                var itemLeft = (Children[i] as TimeLineItemControl).Left;
                if (itemLeft < left)
                {
                    var recLeft = left - itemLeft;
                    if (recLeft < minLeft)
                    {
                        minLeft = recLeft;
                        index = i + 1;
                    }
                }
            }
            return index;
        }

        internal override void InsertItem(int index, TimeLineItemControl itemControl)
        {
            var count = Children.Count;
            // An index past the end is clamped so the item is appended, e.g. count 4 and index 7
            // insert at 4.
            if (index > count)
            {
                index = count;
            }
            Children.Insert(index, itemControl);
        }

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);
        }

        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);
            AddDrag(e);
            e.Handled = true;
        }

        /// <summary>
        /// 拖拽增加素材
        /// </summary>
        public void AddDrag(DragEventArgs e, IExecuteCommand addTrackCommand = null)
        {
            m_logger.Log(LogType.Info, "drag add material to textpanel", null);
            var materialModelList = e.Data.GetData(typeof(List<MaterialModel>)) as List<MaterialModel>;
            m_logger.Log(LogType.Info, $"drag add material {materialModelList?.Count} to textpanel", null);
            if (materialModelList != null)
            {
                // Drops that contain no text or frame-animation materials are ignored.
                var list = materialModelList.Where(k => k._Type == MaterialType.AddText || k._Type == MaterialType.FrameAnimation).ToList();
                if (list == null || list.Count == 0)
                    return;
                var userOperate = Application.Current.GetService<IUserOperateData>();

                var relativeMousePosition = e.GetPosition(this);
                var timeLinePanel = _timeLinePanel;
                timeLinePanel?.Pause();
                double time = 0;
                // The mouse X relative to this panel is converted to a timeline time, which is
                // truncated to whole units.
                timeLinePanel.CalcuateStartTime(relativeMousePosition.X, ref time);
                var seekTime = (int)time;
                // The track is passed as this panel's position among the text panels.
                var trackIndex = timeLinePanel.GetTextPanel().IndexOf(this);
                ApiClient.BatchAddMaterial(timeLinePanel, list, null, seekTime, trackIndex);

                // Keyboard focus moves to the timeline panel after the drop so that keyboard input
                // goes there.
                Keyboard.ClearFocus();
                Keyboard.Focus(timeLinePanel);
                FocusManager.SetIsFocusScope(timeLinePanel, true);
                FocusManager.SetFocusedElement(timeLinePanel, timeLinePanel);
            }
        }
        public void Dispose()
        {
            if (_timeLinePanel != null)
            {
                // Unsubscribing stops this panel from receiving further story-timeline events.
                _timeLinePanel.OnStoryTimelineEvent -= SetStoryTimelineEvent;
            }
        }
    }
}
