/*
 * Shows audio clips as timeline item controls in one of two layouts chosen by IsShowBorder. When
 * true, each item's Left comes from its own StartTime, and music can be dropped onto the panel.
 * When false, each item is bound through ParentID to a MediaItem in the media panel and placed at
 * an offset from it. The instance named videoPanel listens to the timeline's project-operation
 * events and routes them by status to handlers that add, remove, refresh or select controls, found
 * by clip ID in _dicAudioItem. Follow-up handlers then refresh either all tracks or just this
 * panel's positions, and move the play line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MovieMaker.Bll.UndoRedo;
using MovieMaker.Bridge.Models;
using MovieMaker.Communication;
using MovieMaker.DependencyInjection;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.StoryTimeline.TimeLine.Interface;
using MovieMaker.StoryTimeline.TimeLine.Media;
using MovieMaker.UICommon.EnumType;

namespace MovieMaker.StoryTimeline.TimeLine.Video
{
    public class VideoPanel : TimeLineItemPanel, IMoveReleation
    {
        /// <summary>
        /// Selects the layout mode used throughout the panel; it defaults to false, the mode where
        /// items follow their parent MediaItem.
        /// </summary>
        public static readonly DependencyProperty IsShowBorderProperty =
           DependencyProperty.Register(nameof(IsShowBorder), typeof(Boolean), typeof(VideoPanel), new PropertyMetadata(false));

        public bool IsShowBorder
        {
            get { return (bool)GetValue(IsShowBorderProperty); }
            set { SetValue(IsShowBorderProperty, value); }
        }

        /// <summary>
        /// Maps an audio clip's ClipData.ID to the control created for it; handlers look items up
        /// here and ignore IDs that are not present.
        /// </summary>
        private Dictionary<string, VideoItem> _dicAudioItem = new Dictionary<string, VideoItem>();

        private ICommand _pasteCommand;

        public ICommand PasteCommand
        {
            get { return _pasteCommand; }
        }

        private ILog m_logger;

        public VideoPanel()
        {
            // In the designer the logger stays null and no event hookup happens.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            m_logger = Application.Current.GetService<ILog>();
            Loaded += (sender, e) =>
            {
                // Only the panel named videoPanel builds the event table and subscribes, so
                // SetStoryTimelineEvent only ever runs on that instance.
                if (Name == "videoPanel")
                {
                    TimeLinePanel timelinePanel = GetTimeLinePanel();
                    InitProjectOperEvent();
                    timelinePanel.OnStoryTimelineEvent += SetStoryTimelineEvent;
                }
            };
        }

        private Dictionary<ProjectOperStatus, Action<ProjectOperEntity>> _dicProjectOperEvent;

        private void InitProjectOperEvent()
        {
            _dicProjectOperEvent = new Dictionary<ProjectOperStatus, Action<ProjectOperEntity>>();
            _dicProjectOperEvent[ProjectOperStatus.AudioAddedEvent] = OnAudioAddeEvent;
            _dicProjectOperEvent[ProjectOperStatus.AudioDeleteEvent] = OnAudioDeleteEvent;
            _dicProjectOperEvent[ProjectOperStatus.AudioTrimEvent] = OnAudioTrimEvent;
            _dicProjectOperEvent[ProjectOperStatus.AudioAfterTrimEvent] = OnAfterAudioTrimEvent;
            _dicProjectOperEvent[ProjectOperStatus.AudioMovedEvent] = OnAudioMoveEvent;
            _dicProjectOperEvent[ProjectOperStatus.AudioAfterMovedEvent] = OnAfterAudioMoveEvent;
            _dicProjectOperEvent[ProjectOperStatus.AudioEditEvent] = OnAudioEditEvent;
            _dicProjectOperEvent[ProjectOperStatus.AudioAfterEditedEvent] = OnAfterAudioEditEvent;
            _dicProjectOperEvent[ProjectOperStatus.AudioSpeedEvent] = OnAudioSpeedEvent;
            _dicProjectOperEvent[ProjectOperStatus.AudioAfterSpeedEvent] = OnAfterAudioSpeedEvent;
            _dicProjectOperEvent[ProjectOperStatus.SetSelectionEvent] = OnSetSelectionEvent;
        }

        private void SetStoryTimelineEvent(ProjectOperEntity projectOperEntity)
        {
            Action<ProjectOperEntity> action;
            // Statuses without an entry in the table are ignored.
            if (_dicProjectOperEvent.TryGetValue(projectOperEntity.Status, out action))
            {
                action(projectOperEntity);
            }
        }

        private void OnAudioAddeEvent(ProjectOperEntity medisStatusEntity)
        {
            AudioClipContent audio = medisStatusEntity.AudioClipContent;

            VideoItem audioItem = VideoItem.CreateAudioItem(audio);
            // A repeated ID replaces the map entry. InsertItem then places the control at the
            // clip's Index and recomputes all positions.
            _dicAudioItem[audio.ClipData.ID] = audioItem;
            InsertItem(audio.ClipData.Index, audioItem);
        }


        private void OnAudioDeleteEvent(ProjectOperEntity medisStatusEntity)
        {
            AudioClipContent audio = medisStatusEntity.AudioClipContent;
            VideoItem item;
            if (_dicAudioItem.TryGetValue(audio.ClipData.ID, out item))
            {
                // Remove only detaches the control from Children, so the map entry is dropped here
                // separately.
                Remove(item);
                _dicAudioItem.Remove(audio.ClipData.ID);
            }
        }

        private void OnAudioTrimEvent(ProjectOperEntity medisStatusEntity)
        {
            AudioClipContent audio = medisStatusEntity.AudioClipContent;
            VideoItem item = null;
            if (_dicAudioItem.TryGetValue(audio.ClipData.ID, out item))
            {
                TimeLinePanel timelinePanel = GetTimeLinePanel();
                item.UpdateControl(timelinePanel);
            }
        }



        private void OnAfterAudioTrimEvent(ProjectOperEntity medisStatusEntity)
        {
            // Tag selects the scope of the follow-up, as in the move and speed follow-ups: true
            // refreshes every track on the timeline, while false only recomputes this panel's
            // start times and positions.
            if (medisStatusEntity.Tag)
            {
                GetTimeLinePanel().UpdateAllTrack();
            }
            else
            {
                UpdateAllStartTime();
            }
            UpdatePlayLine(medisStatusEntity.SeekTime);
        }

        private void OnAudioMoveEvent(ProjectOperEntity medisStatusEntity)
        {
            AudioClipContent audioClip = medisStatusEntity.AudioClipContent;
            VideoItem item = null;
            if (_dicAudioItem.TryGetValue(audioClip.ClipData.ID, out item))
            {
                TimeLinePanel timelinePanel = GetTimeLinePanel();
                item.UpdateControl(timelinePanel);
            }
        }

        private void OnAfterAudioMoveEvent(ProjectOperEntity medisStatusEntity)
        {
            if (medisStatusEntity.Tag)
            {
                GetTimeLinePanel().UpdateAllTrack();
            }
            else
            {
                UpdateAllStartTime();
            }
            UpdatePlayLine(medisStatusEntity.SeekTime);
        }


        private void OnAudioEditEvent(ProjectOperEntity medisStatusEntity)
        {
            UpdateAllStartTime();
        }

        private void OnAfterAudioEditEvent(ProjectOperEntity medisStatusEntity)
        {
            AudioClipContent audioClip = medisStatusEntity.AudioClipContent;
            TimeLinePanel timelinePanel = GetTimeLinePanel();
            VideoItem tempItem = null;
            if (_dicAudioItem.TryGetValue(audioClip.ClipData.ID, out tempItem))
            {
                timelinePanel.SelectionService.AddToSelection(tempItem);
            }
            UpdatePlayLine(medisStatusEntity.SeekTime);
            // The token is a MessageTokenType cast to TimeLineTokenType; the speed handler sends
            // the same AudioClipAfterTrim token.
            MessengerHelper.Send((TimeLineTokenType)MessageTokenType.AudioClipAfterTrim, audioClip);
        }

        private void OnAudioSpeedEvent(ProjectOperEntity medisStatusEntity)
        {
            AudioClipContent audio = medisStatusEntity.AudioClipContent;
            TimeLinePanel timelinePanel = GetTimeLinePanel();

            VideoItem item = null;
            if (_dicAudioItem.TryGetValue(audio.ClipData.ID, out item))
            {
                item.UpdateControl(timelinePanel);
                item.UpdateSpeedParam();
            }
            MessengerHelper.Send((TimeLineTokenType)MessageTokenType.AudioClipAfterTrim, audio);
        }

        private void OnAfterAudioSpeedEvent(ProjectOperEntity medisStatusEntity)
        {
            if (medisStatusEntity.Tag)
            {
                GetTimeLinePanel().UpdateAllTrack();
                // The seek and total time are sent on only after a whole-timeline refresh.
                // SendPlayViewMaxTime drops the message when either value is null.
                SendPlayViewMaxTime(medisStatusEntity.SeekTime, medisStatusEntity.TotalTime);
            }
            else
            {
                UpdateAllStartTime();

            }
            UpdatePlayLine(medisStatusEntity.SeekTime);
        }

        private void OnSetSelectionEvent(ProjectOperEntity medisStatusEntity)
        {
            var timelinePanel = GetTimeLinePanel();

            // Matching items are added to the current selection; clips without a control in this
            // panel are skipped.
            foreach (var selection in medisStatusEntity.Selection.AudioClips)
            {
                VideoItem item = null;
                if (_dicAudioItem.TryGetValue(selection.ClipData.ID, out item))
                {
                    timelinePanel.SelectionService.AddToSelection(item);
                }
            }
        }

        private void UpdatePlayLine(int seekTime)
        {
            // A negative seek time means the play line stays where it is.
            if (seekTime < 0)
                return;
            TimeLinePanel timelinePanel = GetTimeLinePanel();
            TimeLinePlayItem playline = timelinePanel.GetPlayLine();
            // When the play line is already at seekTime it is refreshed rather than reassigned. In
            // both cases the timeline is then asked to scroll to that time.
            if (playline.StartTime == seekTime)
                playline.Refresh();
            else
                playline.StartTime = seekTime;
            timelinePanel.AutoScroll(seekTime);
        }

        private void SendPlayViewMaxTime(int? currentTime, int? totalTime)
        {
            if (currentTime.HasValue && totalTime.HasValue)
            {
                MessengerHelper.Send(MessageTokenType.SpeedMakeUpVisibilityAdjust, new Tuple<int, int>(currentTime.Value, totalTime.Value));
            }
        }


        internal void AddPasteCommand(ICommand pasteCommand)
        {
            _pasteCommand = pasteCommand;
            // Builds a one-item context menu bound to the command, with this panel as parameter
            // and target, replacing any previous ContextMenu.
            ContextMenu menu = new ContextMenu();
            MenuItem item = new MenuItem();
            menu.Items.Add(item);
            item.Header = "Paste";
            item.Command = _pasteCommand;
            item.CommandParameter = this;
            item.CommandTarget = this;
            menu.Width = 240;
            item.InputGestureText = "Ctrl+V";
            ContextMenu = menu;
        }

        internal override void AddItem(TimeLineItemControl itemControl)
        {
            if (itemControl is MediaVideoItem)
            {
                MediaVideoItem medisVideo = itemControl as MediaVideoItem;
                TimeLinePanel timelinePanel = GetTimeLinePanel();

                // The parent clip is found by ParentID in the media panel; when it is missing, the
                // control is not added at all.
                MediaItem mediaItem = timelinePanel.GetMediaPanel().GetMediaItemByID(itemControl.ParentID);
                if (mediaItem != null)
                {
                    double left = mediaItem.Left;
                    medisVideo.Left = left;
                    // Position and all timing fields are copied from the parent MediaItem before
                    // the control is put on the canvas.
                    medisVideo.UnitSize = UnitSize;
                    medisVideo.StartTime = mediaItem.StartTime;
                    medisVideo.Maximum = mediaItem.Maximum;
                    medisVideo.StartTick = mediaItem.StartTick;
                    medisVideo.EndTick = mediaItem.EndTick;
                    medisVideo.Duration = mediaItem.Duration;
                    // Bordered mode appends. Otherwise the control is inserted after the nearest
                    // item to its left, so Children stays ordered by Left.
                    if (IsShowBorder)
                        Children.Add(medisVideo);
                    else
                    {
                        //! 找出Left前一个Item的index
                        int index = GetItemPanelIndex(left);
                        Children.Insert(index, itemControl);
                    }

                    medisVideo.PlaceOnCanvas();
                }
            }
            else
            {
                base.AddItem(itemControl);
            }
        }

        internal override void Remove(TimeLineItemControl itemControl)
        {
            Children.Remove(itemControl);
        }

        internal override void Clear()
        {
            int count = Children.Count;
            List<string> lstDeletedAudio = new List<string>();
            // Walks backwards so each RemoveAt leaves the indices still to be visited unchanged.
            for (int i = count - 1; i >= 0; i--)
            {
                MediaItem item = (Children[i] as MediaItem);
                if (null != item && item.ContainElement)
                {
                    lstDeletedAudio.Add((item.Tag as AudioClipContent).ClipData.RawModel.ID);
                }
                Children.RemoveAt(i);
            }
        }

        internal override void UpdateBackTimeLineItem(TimeLineItemControl itemControl)
        {
            if (itemControl is MediaVideoItem)
            {
                MediaVideoItem medisVideo = itemControl as MediaVideoItem;
                TimeLinePanel timelinePanel = GetTimeLinePanel();
                MediaPanel mediaPanel = timelinePanel.GetMediaPanel();
                // Only the children after this item are recalculated. Each must be a
                // TimeLineItemControl whose Tag is a SeparationAudioClipContent.
                int i = this.Children.IndexOf(medisVideo) + 1;
                for (; i < Children.Count; i++)
                {
                    var child = Children[i] as TimeLineItemControl;
                    MediaItem mediaItem = mediaPanel.GetMediaItemByID(child.ParentID);
                    if (mediaItem != null)
                    {
                        double left = mediaItem.Left;

                        var audio = (child.Tag as SeparationAudioClipContent);
                        // BlankLength must parse as a number, since double.Parse throws on any
                        // other text.
                        double blankLength = double.Parse(audio.ClipData.BlankLength);

                        // The offset into the parent is ClipIn plus StartTick. For a parent at
                        // StartTime 5000 with ClipIn 1000 and StartTick 500, StartTime becomes
                        // 6500, and Left is the parent's Left plus the distance for 1500 at this
                        // UnitSize.
                        double startTick = audio.ClipIn + child.StartTick;
                        child.StartTime = mediaItem.StartTime + startTick;
                        double dis = TimeConverter.ConvertToDistance(startTick, this.UnitSize);
                        child.Left = left + dis;
                    }
                }
            }
            else
            {
                IEnumerable<MediaItem> allMediaItem = GetTimeLinePanel().GetMediaPanel().Children.OfType<MediaItem>();
                int index = this.Children.IndexOf(itemControl);
                // In this branch only the immediately following child, which must be a VideoItem,
                // has its Left recomputed from its StartTime.
                if (index + 1 < this.Children.Count)
                {
                    VideoItem nextItem = this.Children[index + 1] as VideoItem;
                    double left = nextItem.Left;
                    GetTimeLinePanel().CalcuateLocation(nextItem.StartTime, ref left);
                    nextItem.Left = left;
                }
            }
        }

        internal void UpdateItems()
        {
            TimeLinePanel timelinePanel = GetTimeLinePanel();
            for (int i = 0; i < Children.Count; i++)
            {
                VideoItem item = this.Children[i] as VideoItem;
                if (item != null)
                {
                    // left is seeded with the current Left and passed by ref, so whatever
                    // CalcuateLocation writes into it becomes the new Left.
                    double left = item.Left;
                    //! 根据StartTime取得Left值
                    timelinePanel.CalcuateLocation(item.StartTime, ref left);
                    item.Left = left;
                    item.PlaceOnCanvas();
                }
            }

        }

        internal override void UpdateAllStartTime()
        {
            // While the inherited transaction flag is set, recalculation is skipped entirely.
            if (transaction)
                return;
            // Bordered mode derives each Left from the item's own StartTime. The other mode
            // applies the parent-offset formula from UpdateBackTimeLineItem to every child,
            // leaving children whose parent is missing untouched.
            if (IsShowBorder)
            {
                for (int i = 0; i < this.Children.Count; i++)
                {
                    TimeLineItemControl child = this.Children[i] as TimeLineItemControl;
                    double left = child.Left;
                    //! 根据StartTime取得Left值
                    GetTimeLinePanel().CalcuateLocation(child.StartTime, ref left);
                    child.Left = left;
                    child.PlaceOnCanvas();
                }
            }
            else
            {
                for (int i = 0; i < this.Children.Count; i++)
                {
                    var child = Children[i] as TimeLineItemControl;
                    TimeLinePanel timelinePanel = GetTimeLinePanel();
                    MediaPanel mediaPanel = timelinePanel.GetMediaPanel();
                    MediaItem mediaItem = mediaPanel.GetMediaItemByID(child.ParentID);
                    if (mediaItem != null)
                    {
                        double left = mediaItem.Left;

                        var audio = (child.Tag as SeparationAudioClipContent);
                        double blankLength = double.Parse(audio.ClipData.BlankLength);

                        double startTick = audio.ClipIn + child.StartTick;

                        child.StartTime = mediaItem.StartTime + startTick;
                        double dis = TimeConverter.ConvertToDistance(startTick, this.UnitSize);
                        child.Left = left + dis;
                    }
                }
            }
        }
        public void RefreshItemControl(MediaPanel mediaPanel, ref List<TimeLineItemControl> itemsList)
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                var child = Children[i] as TimeLineItemControl;
                // Appends every SeparatedAudio child whose parent exists in the given media panel,
                // without clearing the list first.
                if (child != null && mediaPanel.GetMediaItemByID(child.ParentID) != null && child.TimeLineItemType == TimeLineItemType.SeparatedAudio)
                {
                    itemsList.Add(child);
                }
            }
        }

        public List<IExecuteCommand> UpdateVideo(out CommandModel updateModel)
        {
            updateModel = new CommandModel();
            // Outside bordered mode the method returns null and leaves updateModel as a fresh
            // CommandModel.
            if (!IsShowBorder)
            {
                return null;
            }

            TimeLinePanel timeLinePanel = GetTimeLinePanel();
            List<IExecuteCommand> lstCommand = new List<IExecuteCommand>();
            // Items starting at or after one less than the timeline's maximum time are not
            // repositioned. With a maximum of 10000, an item at 9999 is left where it is.
            double maxTime = timeLinePanel.GetMaxTime() - 1;
            List<TimeLineItemControl> lstToBeDeletedVideo = new List<TimeLineItemControl>();

            for (int i = 0; i < Children.Count; i++)
            {
                TimeLineItemControl mediaVideoItem = Children[i] as TimeLineItemControl;

                if (mediaVideoItem.StartTime >= maxTime)
                {
                    lstToBeDeletedVideo.Add(mediaVideoItem);
                }
                else
                {
                    double newLeft = mediaVideoItem.Left;
                    //! 根据StartTime取得Left值
                    GetTimeLinePanel().CalcuateLocation(mediaVideoItem.StartTime, ref newLeft);
                    mediaVideoItem.Left = newLeft;
                    //! 取得裁切掉音频长度
                    if (mediaVideoItem.StartTime + mediaVideoItem.Duration > maxTime)
                    {
                        double length = Math.Ceiling(mediaVideoItem.StartTime + mediaVideoItem.Duration - maxTime);
                    }
                    mediaVideoItem.PlaceOnCanvas();
                }
            }

            return lstCommand;
        }

        public void MoveItem(MediaItem mItem)
        {
            if (IsShowBorder)
                return;

            double left = mItem.Left;
            IEnumerable<TimeLineItemControl> tempChildren = Children.OfType<TimeLineItemControl>();
            // ToList takes a snapshot, so removing and reinserting children inside the loop does
            // not disturb the iteration.
            IEnumerable<TimeLineItemControl> tempItems = tempChildren.Where((t) => t.ParentID == mItem.ID).ToList();

            if (tempItems != null)
            {
                for (int i = 0; i < tempItems.Count(); i++)
                {
                    TimeLineItemControl child = tempItems.ElementAt(i);

                    double dis = TimeConverter.ConvertToDistance(child.StartTick, child.UnitSize);

                    // Here StartTime is the parent's StartTime plus StartTick alone, and the
                    // distance uses the child's own UnitSize.
                    child.StartTime = mItem.StartTime + child.StartTick;
                    child.Left = left + dis;
                    //! 移动后，重新插入到相应位置

                    Children.Remove(child);
                    // Because the child was removed first, its own Left does not count when
                    // GetItemPanelIndex finds its new slot.
                    int index = GetItemPanelIndex(child.Left);
                    Children.Insert(index, child);
                }
            }
        }

        public int GetItemPanelIndex(double left)
        {
            // Returns the index after the child with the largest Left strictly below left, or 0
            // when none is below. With Lefts 0, 100 and 250 and a left of 180, the closest is 100
            // at index 1, giving 2. Among equal Lefts the first one wins, and every child must be
            // a TimeLineItemControl.
            int panelIndex = 0;
            double tempDis = double.MaxValue;
            for (int i = 0; i < this.Children.Count; i++)
            {
                double tempLeft = (this.Children[i] as TimeLineItemControl).Left;
                if (tempLeft < left)
                {
                    if (left - tempLeft < tempDis)
                    {
                        tempDis = left - tempLeft;
                        panelIndex = i + 1;
                    }
                }
            }
            return panelIndex;
        }

        internal override void InsertItem(int index, TimeLineItemControl itemControl)
        {
            if (IsShowBorder)
            {
                // In bordered mode, a control with StartTime 0 or NaN placed after index 0 starts
                // where the previous item ends. A predecessor at 2000 lasting 3000 gives 5000;
                // that predecessor must be a VideoItem.
                if (index > 0 && (itemControl.StartTime == 0 || double.IsNaN(itemControl.StartTime)))
                {
                    VideoItem lastVideoItem = Children[index - 1] as VideoItem;
                    itemControl.StartTime = lastVideoItem.StartTime + lastVideoItem.Duration;
                }
            }

            Children.Insert(index, itemControl);
            itemControl.PlaceOnCanvas();
            // Every insertion ends with a full recalculation, which a set transaction flag
            // suppresses.
            UpdateAllStartTime();
        }

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);
            m_logger.Log(LogType.Debug, "execute vieopanel previewdrop event.");
            // Only the bordered panel accepts drops; playback is paused before the drop is
            // handled.
            if (!IsShowBorder)
            {
                return;
            }
            TimeLinePanel timelinePanel = GetTimeLinePanel();
            timelinePanel?.Pause();
            #region Get Data
            double max = timelinePanel.GetMaxTime();
            List<MaterialModel> lstMaterial = e.Data.GetData(typeof(List<MaterialModel>)) as List<MaterialModel>;
            if (lstMaterial != null)
            {
                // Only Music materials are kept. A drop with none left, or without a
                // List<MaterialModel> payload, does nothing.
                lstMaterial = lstMaterial.FindAll((t) => t._Type == MaterialType.Music);
            }
            if (lstMaterial == null || lstMaterial.Count == 0)
                return;
            #endregion

            int insertIndex = 0;
            Point point = e.GetPosition(this);
            double startTime = 0;
            // On an empty timeline, with a maximum time of 0, the drop lands at time 0. Otherwise
            // the drop's X position is converted to a time, which also picks the insert index.
            if (max != 0)
            {
                timelinePanel.CalcuateStartTime(point.X, ref startTime);
            }
            insertIndex = GetIndexByTime((int)startTime);

            ApiClient.BatchAddMaterial(timelinePanel, lstMaterial, null, (int)startTime, null, insertIndex, null);
            // Afterwards keyboard focus is cleared and moved to the timeline panel, which is also
            // made its own focus scope.
            Keyboard.ClearFocus();
            Keyboard.Focus(timelinePanel);
            FocusManager.SetIsFocusScope(timelinePanel, true);
            FocusManager.SetFocusedElement(timelinePanel, timelinePanel);
        }

        private IExecuteCommand AddAudio(List<MaterialModel> in_lstMaterial, int in_iIndex)
        {
            return null;
        }

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);
        }

        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);
        }
    }
}
