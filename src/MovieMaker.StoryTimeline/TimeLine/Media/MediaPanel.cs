/*
 * Keeps the main media track of the story timeline as a canvas whose Children alternate media
 * items and transition items, so clip n sits at child n*2 and the transition after it at child
 * n*2+1. On first load it clears the timeline cache folder, seeds the track with empty slots and
 * subscribes to the timeline panel's operation events. SetStoryTimelineEvent looks up each event's
 * status in a table built by InitProjectOperEvent and runs the matching handler. Handlers find
 * clips through an ID dictionary, change the items, then call UpdateAllTrackItem, UpdatePlayLine
 * and RefreshMedisEditPanelParam to re-lay out this, the text and the audio tracks, move the play
 * line and notify edit panels by message. UpdateAllStartTime walks Children in order, giving each
 * item its start time and left position, and pads the track with placeholder slots up to the
 * timeline's maximum time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using MovieMaker.Bridge.Models;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.StoryTimeline.TimeLine.Interface;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Common.Utls;
using MovieMaker.UICommon.EnumType;

namespace MovieMaker.StoryTimeline.TimeLine.Media
{
    ///
    /// 媒体面板
    /// 
    public class MediaPanel : TimeLineItemPanel
    {
        /// <summary>
        /// Maps a clip content's string ID to its media item so handlers can reach a clip without
        /// scanning Children; entries are added in OnMedisAddEvent and the map is emptied in Clear.
        /// </summary>
        private Dictionary<string, MediaItem> _dicMediaItem;
        /// <summary>
        /// Dispatch table from operation status to handler, built on first load in
        /// InitProjectOperEvent before the panel subscribes to timeline events.
        /// </summary>
        private Dictionary<ProjectOperStatus, Action<ProjectOperEntity>> _dicProjectOperEvent;

        ///
        /// 单位大小
        /// 
        protected override void SetUnitSize(double size)
        {
            // Only items that already hold a clip take the new unit size; empty slots keep theirs,
            // and UpdateAllStartTime then recomputes every width and left position at the new
            // scale.
            var items = Children.OfType<MediaItem>();
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item.ContainElement)
                        item.UnitSize = size;

                }
                UpdateAllStartTime();
            }
        }

        /// 
        /// 显示素材最小个数
        /// 
        private int minNum = 15;

        /// <summary>
        /// Loaded can fire again when the panel is re-attached to the visual tree, so this flag
        /// limits cache cleanup, seeding and event subscription to the first load.
        /// </summary>
        private bool isFirst = true;

        public MediaPanel()
        {
            // In the designer nothing is set up, so the dictionary and the dispatch table stay
            // null there.
            if (DesignerProperties.GetIsInDesignMode(this))
            {

            }
            else
            {
                _dicMediaItem = new Dictionary<string, MediaItem>();

                Loaded += (sender, e) =>
                {
                    if (!isFirst)
                        return;

                    isFirst = false;

                    // Cache cleanup runs before any slot is created, so the track starts with no
                    // leftover frame slices or spectrum images.
                    DeleteTimeLineCache();

                    // The first empty media slot anchors the chain at left 0; every later pair is
                    // placed from the right edge of the previous media item.
                    var item = CreateEmptyMediaItem();
                    item.Left = 0;
                    Children.Add(item);

                    // minNum / 2 is 7 by integer division, and each AddEmptyItem call appends one
                    // transition and one media slot, so the track starts with 1 + 7 * 2 = 15
                    // children, equal to minNum.
                    for (int i = 0; i < minNum / 2; i++)
                    {
                        var lastItem = Children[Children.Count - 1] as MediaItem;

                        AddEmptyItem(lastItem);
                    }

                    TimeLinePanel timeLinePanel = this.GetTimeLinePanel();

                    // The table is filled before the subscription below, so SetStoryTimelineEvent
                    // never runs against a null table.
                    InitProjectOperEvent();

                    timeLinePanel.OnStoryTimelineEvent += SetStoryTimelineEvent;
                };
            }
        }

        #region 删除素材之后的一个
        /// <summary>
        /// The index passed is the child position the deleted media item held before removal, not
        /// the clip index.
        /// </summary>
        public delegate void DeleteClipAfterDelegate(MediaPanel mediaPanel, int index);

        public event DeleteClipAfterDelegate DeleteClipAfter;

        private void OnDeleteClipAfter(int index)
        {
            DeleteClipAfter?.Invoke(this, index);
        }
        #endregion

        /// <summary>
        /// Assignment through the indexer means a repeated status overwrites the earlier handler.
        /// AfterMedisTrim and DoBeforeMedisTrim share OnAfterMedisTrimEvent, while MedisTrim only
        /// refreshes the item's tick marks.
        /// </summary>
        private void InitProjectOperEvent()
        {

            //添加素材
            _dicProjectOperEvent = new Dictionary<ProjectOperStatus, Action<ProjectOperEntity>>();
            _dicProjectOperEvent[ProjectOperStatus.MedisAdd] = OnMedisAddEvent;
            //删除素材
            _dicProjectOperEvent[ProjectOperStatus.MedisDelete] = OnMedisDeleteEvent;
            //倒转素材
            _dicProjectOperEvent[ProjectOperStatus.AfterMedisReverse] = OnAfterMedisReverseEvent;
            //是否做效果
            _dicProjectOperEvent[ProjectOperStatus.MedisEffectChange] = OnMedisEffectChangeEvent;
            //是否Motion效果
            _dicProjectOperEvent[ProjectOperStatus.MedisMotionChange] = OnMedisMotionChangeEvent;
            //素材变速
            _dicProjectOperEvent[ProjectOperStatus.MedisSpeedChange] = OnMedisSpeedChangeEvent;
            //素材旋转
            _dicProjectOperEvent[ProjectOperStatus.AfterMedisRotationChange] = OnAfterMedisRotationChangeEvent;
            //素材BSC应用全部
            _dicProjectOperEvent[ProjectOperStatus.AfterMedisBscApplyAll] = OnAfterMedisBscApplyAllEvent;
            //素材BSC
            _dicProjectOperEvent[ProjectOperStatus.AfterMedisBscChange] = OnAfterMedisBscChangeEvent;
            //图片BSC
            _dicProjectOperEvent[ProjectOperStatus.AfterPicBscChange] = OnAfterPicBscChangeEvent;
            //图片BSC应用全部
            _dicProjectOperEvent[ProjectOperStatus.AfterPicBscApplyAll] = OnAfterPicBscApplyAllEvent;
            //素材音频静音
            _dicProjectOperEvent[ProjectOperStatus.MedisBscAudioChange] = OnMedisBscAudioChange;
            //素材修剪
            _dicProjectOperEvent[ProjectOperStatus.MedisTrim] = OnMedisTrimEvent;
            //素材修剪
            _dicProjectOperEvent[ProjectOperStatus.AfterMedisTrim] = OnAfterMedisTrimEvent;
            //素材修剪_数据库操作
            _dicProjectOperEvent[ProjectOperStatus.DoBeforeMedisTrim] = OnAfterMedisTrimEvent;
            //转场添加
            _dicProjectOperEvent[ProjectOperStatus.TransitionAdd] = OnTransitionAddEvent;
            //转场删除
            _dicProjectOperEvent[ProjectOperStatus.TransitionDelete] = OnTransitionDeleteEvent;
            //素材拆分
            _dicProjectOperEvent[ProjectOperStatus.AfterMedisSplit] = OnAfterMedisSplitEvent;
            //素材删除motion效果
            _dicProjectOperEvent[ProjectOperStatus.AfterMotionEffectDelete] = OnAfterMotionEffectDeleteEvent;
            //素材移动
            _dicProjectOperEvent[ProjectOperStatus.MedisMove] = OnMedisMoveEvent;
            //素材移动
            _dicProjectOperEvent[ProjectOperStatus.AfterMedisMove] = OnAfterMedisMoveEvent;
            //转场移动
            _dicProjectOperEvent[ProjectOperStatus.AfterTransitionMove] = OnTransitionMoveEvent;
            //转场编辑
            _dicProjectOperEvent[ProjectOperStatus.TransitionEdit] = OnTransitionEditEvent;
            //素材裁剪
            _dicProjectOperEvent[ProjectOperStatus.AfterMedisCropEdit] = OnAfterMedisCropEditEvent;
            //素材音频裁剪
            _dicProjectOperEvent[ProjectOperStatus.AfterMedisAudioEdit] = OnAfterMedisAudioEditEvent;
            //素材选中
            _dicProjectOperEvent[ProjectOperStatus.SetSelection] = OnSetSetSelectionEvent;
            //视觉效果修改
            _dicProjectOperEvent[ProjectOperStatus.AfterMedisVisualEffectChange] = OnMedisVisualEffectChangeEvent;
        }

        ///
        ///时间轨道相关操作
        /// 
        private void SetStoryTimelineEvent(ProjectOperEntity projectOperEntity)
        {
            // Statuses with no entry in the table are ignored without error.
            if (_dicProjectOperEvent.TryGetValue(projectOperEntity.Status, out var operEvent))
            {
                operEvent(projectOperEntity);
            }
        }

        ///
        ///添加媒体素材
        /// 
        private void OnMedisAddEvent(ProjectOperEntity operEntity)
        {
            // The clip's Index counts clips only; doubling it gives the child position because a
            // transition sits after every clip, e.g. clip index 3 goes to child 6.
            var clipContent = operEntity.ClipContent;

            var medisItem = MediaItem.CreateMediaItem(clipContent, UnitSize, false);

            // Registering by content ID lets every later handler reach this item through
            // FindMediaItem.
            _dicMediaItem[clipContent.ID] = medisItem;

            int index = clipContent.Index * 2;

            // Insert either fills the first default slot through AddItem or pushes the clip
            // already at that position right and adds an empty transition after the new clip.
            Insert(index, medisItem);

            // Keeps at least one empty media slot at the end of the track after the insert.
            AutoAddEmptyItem();
        }

        ///
        ///删除媒体素材
        /// 
        private void OnMedisDeleteEvent(ProjectOperEntity operEntity)
        {
            var clipContent = operEntity.ClipContent;

            var medisItem = FindMediaItem(clipContent.ID);
            if (medisItem != null)
            {
                // The position is read before removal so DeleteClipAfter subscribers learn where
                // the clip was.
                int index = Children.IndexOf(medisItem);
                Remove(medisItem);

                OnDeleteClipAfter(index);
            }
        }

        ///
        ///倒转素材
        /// 
        private void OnAfterMedisReverseEvent(ProjectOperEntity medisStatusEntity)
        {
            var medisClipContent = medisStatusEntity.ClipContent;

            var medisItem = FindMediaItem(medisClipContent.ID);
            if (medisItem != null)
            {
                // The reverse handler updates only this item's visuals; positions are unchanged,
                // so no re-layout follows.
                medisItem.UpdateUIReverse();

                UpdatePlayLine(medisStatusEntity.SeekTime);

                RefreshMedisEditPanelParam(medisClipContent);
            }
        }

        ///
        ///是否做效果
        /// 
        private void OnMedisEffectChangeEvent(ProjectOperEntity operEntity)
        {
            var medisClipContent = operEntity.ClipContent;
            // Tag must hold a bool here; the unboxing cast throws on any other type or null.
            bool visible = (bool)operEntity.Tag;

            var medisItem = FindMediaItem(medisClipContent.ID);
            if (medisItem != null)
                medisItem.ApplyEffect = visible;
        }

        ///
        ///是否Motion效果
        /// 
        private void OnMedisMotionChangeEvent(ProjectOperEntity operEntity)
        {
            var medisClipContent = operEntity.ClipContent;
            bool visible = (bool)operEntity.Tag;

            var medisItem = FindMediaItem(medisClipContent.ID);
            if (medisItem != null)
                medisItem.ApplyPanAndZoomEffect = visible;
        }

        ///
        ///素材拆分
        /// 
        private void OnAfterMedisSplitEvent(ProjectOperEntity medisStatusEntity)
        {
            // A split changes the set of items and their durations, so the whole media, text and
            // audio layout is rebuilt rather than a single item.
            var timeLinePanel = this.GetTimeLinePanel();
            UpdateAllTrackItem(timeLinePanel);
            UpdatePlayLine(medisStatusEntity.SeekTime);
        }

        ///
        ///素材删除motion效果
        /// 
        private void OnAfterMotionEffectDeleteEvent(ProjectOperEntity medisStatusEntity)
        {
            var medisClipContent = medisStatusEntity.ClipContent;

            UpdatePlayLine(medisStatusEntity.SeekTime);

            RefreshMedisEditPanelParam(medisClipContent);
        }

        ///
        ///素材变速
        /// 
        private void OnMedisSpeedChangeEvent(ProjectOperEntity medisStatusEntity)
        {
            var timeLinePanel = this.GetTimeLinePanel();
            var medisClipContent = medisStatusEntity.ClipContent;

            var medisItem = FindMediaItem(medisClipContent.ID);
            if (medisItem != null)
            {
                // Tag is expected to carry the new speed and a flag; if it holds another type, the
                // item update is skipped but the layout below still runs.
                var tag = medisStatusEntity.Tag as Tuple<double, bool>;
                if (tag != null)
                    medisItem.UpdateVMSpeedValue(tag.Item1, tag.Item2);
            }

            // The progress bar range is updated first, because the new speed changes the total
            // time.
            SendPlayViewMaxTime(medisStatusEntity.SeekTime, medisStatusEntity.TotalTime);


            UpdateAllTrackItem(timeLinePanel);
            UpdatePlayLine(medisStatusEntity.SeekTime);

            RefreshMedisEditPanelParam(medisClipContent);
        }

        ///
        ///拖动图片bsc (应用到所有)
        /// 
        private void OnAfterPicBscApplyAllEvent(ProjectOperEntity medisStatusEntity)
        {
            var timeLinePanel = this.GetTimeLinePanel();
            // Tag decides whether the dragged brightness change altered durations enough to need a
            // full track re-layout; the play line and edit panels are updated either way.
            bool updateTimeLine = (bool)medisStatusEntity.Tag;
            SendPlayViewMaxTime(medisStatusEntity.SeekTime, medisStatusEntity.TotalTime);
            if (updateTimeLine == true)
            {
                UpdateAllTrackItem(timeLinePanel);
            }
            UpdatePlayLine(medisStatusEntity.SeekTime);

            var medisClipContent = medisStatusEntity.ClipContent;
            RefreshMedisEditPanelParam(medisClipContent);
        }

        ///
        ///拖动图片bsc
        /// 
        private void OnAfterPicBscChangeEvent(ProjectOperEntity medisStatusEntity)
        {
            var timeLinePanel = this.GetTimeLinePanel();
            bool updateTimeLine = (bool)medisStatusEntity.Tag;
            SendPlayViewMaxTime(medisStatusEntity.SeekTime, medisStatusEntity.TotalTime);
            if (updateTimeLine == true)
            {
                UpdateAllTrackItem(timeLinePanel);
            }

            UpdatePlayLine(medisStatusEntity.SeekTime);
            var medisClipContent = medisStatusEntity.ClipContent;
            RefreshMedisEditPanelParam(medisClipContent);
        }

        ///
        ///拖动播放时间轴更新标尺时间
        /// 
        private void SendPlayViewMaxTime(int?currentTime, int? totalTime)
        {
            // Nothing is sent unless both times have values, so an event without a total time
            // leaves the progress bar as it is.
            if (currentTime.HasValue && totalTime.HasValue)
            {
                MessengerHelper.Send(MessageTokenType.UpdateProgressTime, Tuple.Create(currentTime.Value, totalTime.Value));
            }
        }

        ///
        ///拖动bsc(应用到所有)
        /// 
        private void OnAfterMedisBscApplyAllEvent(ProjectOperEntity medisStatusEntity)
        {
            var medisClipContent = medisStatusEntity.ClipContent;

            UpdatePlayLine(medisStatusEntity.SeekTime);

            RefreshMedisEditPanelParam(medisClipContent);
        }

        ///
        ///拖动bsc
        /// 
        private void OnAfterMedisBscChangeEvent(ProjectOperEntity medisStatusEntity)
        {
            var medisClipContent = medisStatusEntity.ClipContent;

            UpdatePlayLine(medisStatusEntity.SeekTime);

            RefreshMedisEditPanelParam(medisClipContent);
        }
        ///
        ///素材旋转
        /// 
        private void OnAfterMedisRotationChangeEvent(ProjectOperEntity medisStatusEntity)
        {
            var medisClipContent = medisStatusEntity.ClipContent;

            UpdatePlayLine(medisStatusEntity.SeekTime);

            RefreshMedisEditPanelParam(medisClipContent);
        }

        ///
        ///素材音频静音
        /// 
        private void OnMedisBscAudioChange(ProjectOperEntity medisStatusEntity)
        {
            var medisClipContent = medisStatusEntity.ClipContent;

            if (medisClipContent != null)
            {
                var medisItem = FindMediaItem(medisClipContent.ID);
                if (medisItem != null)
                {
                    bool visible = (bool)medisStatusEntity.Tag;

                    medisItem.IsCloseAudio = visible;

                    RefreshMedisEditPanelParam(medisClipContent);
                }
            }
        }

        ///
        ///素材修剪
        /// 
        private void OnAfterMedisTrimEvent(ProjectOperEntity medisStatusEntity)
        {
            // Trimming changes the clip's duration, so every later media item and the text and
            // audio items tied to them are re-laid out before the play line moves.
            var timeLinePanel = this.GetTimeLinePanel();


            UpdateAllTrackItem(timeLinePanel);

            UpdatePlayLine(medisStatusEntity.SeekTime);

            var medisClipContent = medisStatusEntity.ClipContent;
            RefreshMedisEditPanelParam(medisClipContent);


        }
        ///
        ///素材修剪
        /// 
        private void OnMedisTrimEvent(ProjectOperEntity medisStatusEntity)
        {
            // Only the tick marks of the trimmed item are refreshed here; positions are rebuilt
            // when the after-trim event arrives.
            var medisClipContent = medisStatusEntity.ClipContent;

            if (medisClipContent != null)
            {
                var medisItem = FindMediaItem(medisClipContent.ID);
                if (medisItem != null)
                    medisItem.RefreshStartEndTick();
            }
        }

        ///
        ///添加转场
        /// 
        private void OnTransitionAddEvent(ProjectOperEntity medisStatusEntity)
        {
            // Tag carries the transition thumbnail path, converted with ToString, so a null Tag
            // throws here.
            var transitionContent = medisStatusEntity.TransitionContent;

            var transitionItem = FindTransitionItem(transitionContent, out int index);

            if (transitionItem != null)
            {
                // The path is passed to ChangeTransition, which creates the transition in an empty
                // slot or replaces the one already there.
                string path = medisStatusEntity.Tag.ToString(); //图片路径

                ChangeTransition(index, transitionItem, transitionContent, path);
            }
        }

        /// <summary>
        /// Both clips must be registered, but the position comes from clip A only: the transition
        /// is the child right after A, e.g. A at child 4 gives index 5. When the content is null or
        /// either clip is unknown, index stays 0 and null is returned; if the child after A is not
        /// a TransitionItem the cast yields null while index is still set.
        /// </summary>
        public TransitionItem FindTransitionItem(AddTransitionContent transitionContent, out int index)
        {
            index = 0;

            if (transitionContent != null)
            {
                var medisItemA = FindMediaItem(transitionContent.ClipAID);

                var medisItemB = FindMediaItem(transitionContent.ClipBID);

                if (medisItemA != null && medisItemB != null)
                {
                    //素材1
                    index = Children.IndexOf(medisItemA);

                    //第一个素材后面的转场
                    index = index + 1;

                    return this.Children[index] as TransitionItem;
                }
            }

            return null;
        }

        ///
        ///删除转场
        /// 
        private void OnTransitionDeleteEvent(ProjectOperEntity medisStatusEntity)
        {
            // The duration change is applied while the transition is still in place, with no
            // earlier state, and only then is the transition replaced by an empty one.
            var transitionContent = medisStatusEntity.TransitionContent;

            var transitionItem = FindTransitionItem(transitionContent, out int index);

            if (transitionItem != null)
            {
                //更新区间
                var timeLinePanel = this.GetTimeLinePanel();
                // Shifts the media and text timing around this transition before its duration
                // drops out of the track.
                TransitionUtil.ChangedDuration(this, transitionItem, timeLinePanel.GetTimeLineItemControlOfText(), null);

                //删除
                Remove(transitionItem);

                //设置转场
                transitionItem.ContainElement = false;

                FindTransitionItem(transitionContent, out int indexDelete);
            }
        }

        ///
        ///素材移动
        /// 
        private void OnMedisMoveEvent(ProjectOperEntity medisStatusEntity)
        {
            // Tag holds the source and target clip indexes, doubled into child positions. The two
            // removals at sourceIndex take out the clip and the transition after it, shifting
            // later children left by 2. E.g. moving clip 1 to clip 3 gives sourceIndex 2 and
            // targetIndex 6; after the removals the target clip sits at 4, and InsertItem(6)
            // places the moved clip right after it.
            var tag = medisStatusEntity.Tag as Tuple<int, int>;

            int sourceIndex = tag.Item1 * 2;
            int targetIndex = tag.Item2 * 2;

            // The target item is read before the removals, so it is the clip that was at
            // targetIndex before anything shifted.
            var item = this.Children[sourceIndex] as MediaItem;
            var targetItem = this.Children[targetIndex] as MediaItem;

            Children.RemoveAt(sourceIndex);
            Children.RemoveAt(sourceIndex);


            // When the target is the first default slot, insertion moves two positions earlier,
            // i.e. one clip-and-transition pair.
            if (targetItem.DefaultFirst)
            {
                InsertItem(targetIndex - 2, item);
            }
            else
            {
                InsertItem(targetIndex, item);
            }
        }

        ///
        ///素材移动
        /// 
        private void OnAfterMedisMoveEvent(ProjectOperEntity medisStatusEntity)
        {
            // The reorder in OnMedisMoveEvent leaves start times and left positions stale; this
            // rebuilds them once the move is done.
            var timeLinePanel = this.GetTimeLinePanel();
            UpdateAllTrackItem(timeLinePanel);
            UpdatePlayLine(medisStatusEntity.SeekTime);

            var medisClipContent = medisStatusEntity.ClipContent;
            RefreshMedisEditPanelParam(medisClipContent);
        }
        ///
        ///转场移动
        /// 
        private void OnTransitionMoveEvent(ProjectOperEntity medisStatusEntity)
        {
            // A moved transition changes the overlap between its clips, so the whole track is
            // re-laid out.
            var timeLinePanel = this.GetTimeLinePanel();
            UpdateAllTrackItem(timeLinePanel);
            UpdatePlayLine(medisStatusEntity.SeekTime);
        }

        ///
        ///转场编辑
        /// 
        private void OnTransitionEditEvent(ProjectOperEntity medisStatusEntity)
        {
            // The edit is applied in three steps: the duration change is measured against the
            // earlier state, then the transition data is replaced, then the transition is
            // re-applied at its index with the text items.
            var transitionContent = medisStatusEntity.TransitionContent;

            var transitionItem = FindTransitionItem(transitionContent, out int index);

            if (transitionItem != null)
            {
                //更新区间
                var timeLinePanel = this.GetTimeLinePanel();

                // Tag holds the transition state from before the drag, which ChangedDuration uses
                // to work out the difference.
                var binContent = medisStatusEntity.Tag as AddTransitionContent;//拖到之前的状态

                var textItems = timeLinePanel.GetTimeLineItemControlOfText();

                // This must run before UpdateTransitonData, so the old duration is still on the
                // item when the shift is computed.
                TransitionUtil.ChangedDuration(this, transitionItem, textItems, binContent);

                //更新转场
                transitionItem.UpdateTransitonData(transitionContent);

                //设置转场
                TransitionUtil.AppTransition(this, transitionItem, index, textItems);
            }
        }

        ///
        ///素材裁剪
        /// 
        private void OnAfterMedisCropEditEvent(ProjectOperEntity medisStatusEntity)
        {
            // Cropping leaves the time layout unchanged, so only the play line and the edit panels
            // are refreshed, and only when the clip is on this track.
            var medisClipContent = medisStatusEntity.ClipContent;

            var medisItem = FindMediaItem(medisClipContent.ID);
            if (medisItem != null)
            {
                UpdatePlayLine(medisStatusEntity.SeekTime);

                RefreshMedisEditPanelParam(medisClipContent);
            }
        }

        ///
        ///素材音频裁剪
        /// 
        private void OnAfterMedisAudioEditEvent(ProjectOperEntity medisStatusEntity)
        {
            var medisClipContent = medisStatusEntity.ClipContent;

            UpdatePlayLine(medisStatusEntity.SeekTime);

            RefreshMedisEditPanelParam(medisClipContent);
        }

        /// <summary>
        /// Selection is only added to here: items named in the event join the current selection and
        /// nothing is deselected.
        /// </summary>
        private void OnSetSetSelectionEvent(ProjectOperEntity medisStatusEntity)
        {
            //更新区间
            var timeLinePanel = this.GetTimeLinePanel();

            // Clip IDs missing from the dictionary are skipped silently.
            foreach (var medisClipContent in medisStatusEntity.Selection.AddClips)
            {
                var medisItem = FindMediaItem(medisClipContent.ID);
                if (medisItem != null)
                {
                    timeLinePanel?.SelectionService?.AddToSelection(medisItem);
                }
            }

            // Each transition is found through its two clips, so a transition whose clips are not
            // both registered cannot be selected.
            foreach (var medisClipContent in medisStatusEntity.Selection.AddTransitions)
            {
                var transitionItem = FindTransitionItem(medisClipContent, out int index);

                if (transitionItem != null)
                {
                    timeLinePanel?.SelectionService?.AddToSelection(transitionItem);
                }
            }
        }

        private void OnMedisVisualEffectChangeEvent(ProjectOperEntity operEntity)
        {
            var medisClipContent = operEntity.ClipContent;

            var medisItem = FindMediaItem(medisClipContent.ID);
            if (medisItem != null)
            {
                // The flag is true when any attached effect is a visual filter; an empty effect
                // list clears it.
                medisItem.ApplyVisualEffect = medisClipContent.EffectIds.Any(e => e.RawModel._Type == MaterialType.VisualFilter);
            }
        }

        ///
        /// 转场
        ///1. 第一个素材，不需要转场数据
        /// 
        /// 当前转场位置 在 素材纵列中
        /// 转场
        /// 转场数据
        /// 转场缩率图
        ///  更新文字轨道，音频轨道  
        public void ChangeTransition(int index, TransitionItem transItem, AddTransitionContent in_stClipContent, string in_strThumbImage, IList<TimeLineItemControl> textItems = null)
        {
            // An empty slot gets a new transition created into it, is marked as holding one, and
            // AppTransition then shifts the surrounding timing with the text items. A slot that
            // already holds a transition only has its content and thumbnail replaced, with no
            // timing re-applied.
            var timeLinePanel = this.GetTimeLinePanel();

            if (transItem.ContainElement == false)
            {
                // Text items are fetched only on the branch that needs them, unless the caller
                // already has them.
                if (textItems == null)
                {
                    textItems = timeLinePanel.GetTimeLineItemControlOfText();
                }

                TransitionItem.CreateTransition(transItem, in_stClipContent, in_strThumbImage);

                transItem.ContainElement = true;

                //更新区间
                TransitionUtil.AppTransition(this, transItem, index, textItems);
            }
            else
            {
                TransitionItem.ReplaceTransition(transItem, in_stClipContent, in_strThumbImage);
            }
        }

        /// <summary>
        /// The media track is laid out first; its start times move the dependent text and audio
        /// items through RefreshReleation before those panels are re-laid out, and the ruler is
        /// redrawn last.
        /// </summary>
        private void UpdateAllTrackItem(TimeLinePanel timeLinePanel)
        {
            if (timeLinePanel == null)
                return;

            //更新媒体区间
            UpdateAllStartTime();

            //更新文字区间
            UpdateTextPanel(timeLinePanel);

            //更新音频区间
            UpdateAudioPanel(timeLinePanel);

            //标尺
            timeLinePanel.TimeLineTick.InvalidateVisual();
        }

        private void UpdateAudioPanel(TimeLinePanel timeLinePanel)
        {
            // The panel returned by GetVideoPanel is the one re-laid out as the audio track; it
            // may be absent, in which case nothing happens.
            var audioPanel = timeLinePanel.GetVideoPanel();
            audioPanel?.UpdateAllStartTime();
        }

        private void UpdateTextPanel(TimeLinePanel timeLinePanel)
        {
            // Every text panel is re-laid out in turn, since text items can hang off any media
            // item.
            var datas = timeLinePanel.GetTextPanel();
            foreach (var textPanle in datas)
            {
                textPanle.UpdateAllStartTime();
            }
        }

        /// <summary>
        /// A negative seek time means the event carries no new play position, so the line stays
        /// where it is.
        /// </summary>
        private void UpdatePlayLine(int seekTime)
        {
            if (seekTime < 0) return;

            var timeLinePanel = this.GetTimeLinePanel();

            var playLine = timeLinePanel.GetPlayLine();
            // Assigning the same start time would not move the line, so it is redrawn with Refresh
            // instead.
            if (playLine.StartTime == seekTime)
            {
                playLine.Refresh();
            }
            else
            {
                playLine.StartTime = seekTime;
            }

            // Scrolls the timeline so the new play position stays in view.
            timeLinePanel.AutoScroll(seekTime);
        }

        ///
        ///素材发生变化，跟新编辑界面参数
        /// 
        internal void RefreshMedisEditPanelParam(AddClipContent clipContent)
        {
            // A null clip sends nothing; otherwise four messages carry the same clip, to the
            // progress bar, crop panel, audio crop panel and visual effects panel.
            if (clipContent != null)
            {
                //刷新播放条
                MessengerHelper.Send(TimeLineTokenType.PorgressUpdate, clipContent);
                //刷新剪裁界面大小
                MessengerHelper.Send(TimeLineTokenType.UpdateCropEditPanel, clipContent);
                //刷新音频裁剪界面
                MessengerHelper.Send(TimeLineTokenType.UpdateVMAudioCropEditPanel, clipContent);
                //刷新视觉效果界面
                MessengerHelper.Send(TimeLineTokenType.VisualEffectsChanged, clipContent);
            }
        }

        /// <summary>
        /// Returns null when the ID is not registered; a null ID makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        internal MediaItem FindMediaItem(string id)
        {
            MediaItem mediaItem = null;
            _dicMediaItem.TryGetValue(id, out mediaItem);
            return mediaItem;
        }



        ///
        ///删除素材的视频帧，音频的图片在binTool删除
        /// 
        private void DeleteTimeLineCache()
        {
            // The cache folder is created if missing so the listing calls below cannot fail on a
            // missing folder.
            string path = PathUtils.TimeLineCachePath;
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            // Folders and files are listed on the calling thread, but deleted on background tasks,
            // so loading does not wait on disk I/O.
            var dirs = System.IO.Directory.GetDirectories(path);
            if (dirs != null && dirs.Length > 0)
            {
                // Each folder is deleted recursively on its own try, so one locked folder is
                // logged to the console and skipped without stopping the rest.
                Action delAction = () =>
                {
                    foreach (var sub in dirs)
                    {
                        try
                        {
                            System.IO.Directory.Delete(sub, true);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("删除时间轨道上的视频帧切片失败");
                        }
                    }
                };
                Task.Factory.StartNew(delAction);
            }

            // Loose files are handled by a second task, with the same per-file error handling.
            var files = System.IO.Directory.GetFiles(path);
            if (files != null && files.Length > 0)
            {
                Action delAction = () =>
                {
                    foreach (var file in files)
                    {
                        try
                        {
                            System.IO.File.Delete(file);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("删除时间轨道上的音乐频谱图失败");
                        }
                    }
                };
                Task.Factory.StartNew(delAction);
            }
        }

        /// <summary>
        /// Appends one empty pair after preItem: a zero-width transition at preItem's right edge,
        /// then an empty media slot right after the transition.
        /// </summary>
        private void AddEmptyItem(MediaItem preItem)
        {
            TransitionItem transitionItem = CreateEmptyTransitionItem();
            MediaItem mediaItem = CreateEmptyMediaItem();

            // The parent IDs link the new transition to the media items on each side.
            transitionItem.LeftParentID = preItem.ID;
            transitionItem.RightParentID = mediaItem.ID;


            transitionItem.Left = preItem.Left + preItem.Width;
            // The transition takes the new empty slot's start time, so a zero-length transition
            // adds no time.
            transitionItem.StartTime = mediaItem.StartTime;

            Children.Add(transitionItem);

            mediaItem.Left = transitionItem.Left + transitionItem.Width;
            Children.Add(mediaItem);
        }

        /// <summary>
        /// New empty slots get a Maximum equal to the time covered by a distance of 156 at the
        /// current UnitSize, so their length follows the current zoom.
        /// </summary>
        private MediaItem CreateEmptyMediaItem()
        {
            var item = new MediaItem();

            //默认素材长度
            var maximum = TimeConverter.ConvertFromDistance(
                156,
                UnitSize);

            item.SetValue(TimeLineItemControl.MaximumProperty, maximum);

            return item;
        }

        /// <summary>
        /// Maximum and Duration of 0 make an empty transition add no time to the track.
        /// </summary>
        private TransitionItem CreateEmptyTransitionItem()
        {
            return new TransitionItem()
            {
                Maximum = 0,
                Duration = 0
            };
        }

        /// <summary>
        /// A media item fills the first empty slot, taking its position in Children and its left
        /// coordinate; when no empty slot exists the item is not added. Any other control is used
        /// as a transition source and copies its title and image to each selected transition.
        /// </summary>
        internal override void AddItem(TimeLineItemControl itemControl)
        {
            //双击MediaBin中素材，模拟素材拖拽操作，
            if (itemControl is MediaItem)
            {
                MediaItem mItem = Children.OfType<MediaItem>().FirstOrDefault(t => t.ContainElement == false);

                if (mItem != null)
                {
                    // The slot's canvas left is copied to both the attached property and the Left
                    // property, so the new item draws where the slot was.
                    double left = Canvas.GetLeft(mItem);
                    Canvas.SetLeft(itemControl, left);
                    itemControl.Left = left;
                    int index = Children.IndexOf(mItem);
                    Children.Remove(mItem);
                    Children.Insert(index, itemControl);

                    AutoAddEmptyItem();
                }
            }
            else //使用素材添加转场
            {
                //获取当前被选中的转场，用素材做转场
                TimeLinePanel timeLinePanel = this.GetTimeLinePanel();
                if (timeLinePanel != null)
                {
                    // Only transitions that are both in the current selection and flagged selected
                    // get the new title and image.
                    var items = timeLinePanel.SelectionService.CurrentSelection
                        .Where(t => t.IsSelected && t is TransitionItem);

                    if (items != null)
                    {
                        foreach (TransitionItem item in items)
                        {
                            int index = this.Children.IndexOf(item);
                            // The bounds check keeps the lookup of the media item after the
                            // transition inside Children.
                            if (this.Children.Count > index + 1)
                            {
                                var mItem = this.Children[index + 1] as MediaItem;

                                // A selected transition is updated only when the media item after
                                // it holds a clip.
                                if (mItem != null && mItem.ContainElement)
                                {
                                    item.Title = itemControl.Title;

                                    item.ImagePath = (itemControl as TransitionItem).ImagePath;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one empty pair only when no empty media slot is left anywhere on the track, so
        /// the track always ends with room for the next clip.
        /// </summary>
        private void AutoAddEmptyItem()
        {
            var mItems = Children.OfType<MediaItem>();
            if (mItems != null)
            {
                //最后添加空素材
                var mItem = mItems.FirstOrDefault(t => t.ContainElement == false);
                // Any empty slot counts, even one that is not at the end.
                if (mItem == null)
                {
                    var lastItem = mItems.LastOrDefault();

                    TransitionItem transitionItem = CreateEmptyTransitionItem();
                    MediaItem mediaItem = CreateEmptyMediaItem();

                    transitionItem.LeftParentID = lastItem.ID;
                    transitionItem.RightParentID = mediaItem.ID;
                    transitionItem.Left = lastItem.Left + lastItem.Width;
                    Children.Add(transitionItem);

                    mediaItem.Left = transitionItem.Left + transitionItem.Width;
                    Children.Add(mediaItem);

                }

            }
        }

        ///
        /// 插入
        /// 
        internal override void InsertItem(int index, TimeLineItemControl itemControl)
        {
            #region 转场-和-空素材
            // For a transition, index is the position of the media item before it. The transition
            // at index + 1 is replaced only when the media at index + 2 holds a clip, e.g. index 4
            // checks child 6 and replaces child 5, and the new control takes the old one's Left.
            // Otherwise nothing is inserted.
            if (itemControl is TransitionItem)
            {
                int itemIndex = index + 2;//转场后面下标是2.

                if (itemIndex < this.Children.Count)
                {
                    var item = this.Children[itemIndex] as MediaItem;
                    if (item != null && item.ContainElement)
                    {
                        //转场
                        var transItem = this.Children[index + 1] as TransitionItem;
                        if (transItem != null)
                        {
                            itemControl.Left = transItem.Left;

                            //删除
                            this.Children.Remove(transItem);
                        }

                        //插入
                        this.Children.Insert(index + 1, itemControl);
                    }
                }
            }
            #endregion
            #region 素材
            else if (itemControl is MediaItem)
            {
                // A media item aimed at the first default slot fills an empty slot through AddItem
                // instead of being inserted.
                var defaultItem = Children.OfType<MediaItem>().FirstOrDefault(t => t.DefaultFirst);

                int defaultItemIndex = this.Children.IndexOf(defaultItem);

                // If no default item exists, IndexOf returns -1, so this branch cannot match a
                // valid index.
                if (index == defaultItemIndex)
                {
                    AddItem(itemControl);
                }
                else
                {
                    var mItem = this.Children[index] as MediaItem;
                    if (mItem != null)
                    {
                        //目标转场
                        if (index > 0)
                        {
                            // The transition before the insert point loses its element, because
                            // its right neighbour is now a different clip.
                            var transItem = this.Children[index - 1] as TransitionItem;
                            if (transItem != null)
                            {
                                transItem.ContainElement = false;
                            }
                        }

                        // The clip already at index moves right, and the new empty transition
                        // below goes between the new clip and that clip.
                        this.Children.Insert(index, itemControl);

                        //插入转场
                        TransitionItem transitionItem = CreateEmptyTransitionItem();
                        transitionItem.LeftParentID = itemControl.ID;
                        transitionItem.RightParentID = mItem.ID;
                        this.Children.Insert(index + 1, transitionItem);
                    }
                }
            }
            #endregion
        }

        #region 根据线条坐标位置获取媒体素材
        /// <summary>
        /// The range is half-open, so a point on the boundary between two items belongs to the
        /// right one; null when no media item covers the point.
        /// </summary>
        public MediaItem GetMediaItemByPoint(Point point)
        {
            return Children.OfType<MediaItem>().FirstOrDefault(i => point.X >= i.Left &&
                        point.X < (i.Left + i.Width));
        }
        #endregion

        #region 在列表的指定位置进行插入
        /// <summary>
        /// Same insertion rules as InsertItem, exposed publicly and used by OnMedisAddEvent: media
        /// items at even positions, transitions keyed by the media position before them.
        /// </summary>
        public void Insert(int index, TimeLineItemControl itemControl)
        {
            #region 素材
            if (itemControl is MediaItem)
            {
                #region 得到首个素材的下标
                var defaultItem = Children.OfType<MediaItem>().FirstOrDefault(t => t.DefaultFirst == true);
                int defaultItemIndex = this.Children.IndexOf(defaultItem);
                #endregion

                // If no default item exists, IndexOf returns -1, so this branch cannot match a
                // valid index.
                if (index == defaultItemIndex)
                {
                    AddItem(itemControl);
                }
                else
                {
                    // The child at index must be a media item; when it is a transition, nothing is
                    // inserted.
                    var mItem = this.Children[index] as MediaItem;
                    if (mItem != null)
                    {
                        // 上一个素材转场置空
                        if (index > 0)
                        {
                            // The transition before the insert point is flagged empty because its
                            // right neighbour is now a different clip.
                            var transItem = this.Children[index - 1] as TransitionItem;
                            if (transItem != null)
                            {
                                transItem.ContainElement = false;
                            }
                        }

                        // 插入素材
                        this.Children.Insert(index, itemControl);

                        //添加转场
                        var transitionItem = this.CreateEmptyTransitionItem();
                        transitionItem.LeftParentID = itemControl.ID;
                        transitionItem.RightParentID = mItem.ID;
                        this.Children.Insert(index + 1, transitionItem);
                    }
                }
            }
            #endregion

            #region 转场-和-空素材
            else if (itemControl is TransitionItem)
            {
                int itemIndex = index + 2;//转场后面下标是2.

                if (itemIndex < this.Children.Count)
                {
                    var item = this.Children[itemIndex] as MediaItem;
                    if (item != null && item.ContainElement == true)
                    {
                        //转场
                        var transItem = this.Children[index + 1] as TransitionItem;
                        if (transItem != null)
                        {
                            itemControl.Left = transItem.Left;

                            //删除
                            this.Children.Remove(transItem);
                        }

                        //插入
                        this.Children.Insert(index + 1, itemControl);
                    }
                }
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// A transition holding an element is replaced by an empty one with the same parent IDs, so
        /// the alternating layout stays intact. An empty transition stays where it is, and a media
        /// item goes through DeleteItem.
        /// </summary>
        internal override void Remove(TimeLineItemControl itemControl)
        {
            if (itemControl is TransitionItem)
            {
                var item = itemControl as TransitionItem;

                if (item.ContainElement)
                {
                    int index = this.Children.IndexOf(itemControl);

                    this.Children.Remove(itemControl);

                    TransitionItem transitionItem = CreateEmptyTransitionItem();
                    transitionItem.LeftParentID = item.LeftParentID;
                    transitionItem.RightParentID = item.RightParentID;

                    // Position 0 is always a media item in this layout, so a transition there is
                    // removed without a replacement.
                    if (index > 0)
                    {
                        this.Children.Insert(index, transitionItem);
                    }
                }
            }
            else if (itemControl is MediaItem)
            {
                DeleteItem(itemControl as MediaItem);
            }
        }

        /// <summary>
        /// Applies the same rules as the single-item Remove to each entry in list order; null or
        /// empty lists do nothing.
        /// </summary>
        public void Remove(List<TimeLineItemControl> itemList)
        {
            if (itemList != null && itemList.Count > 0)
            {
                foreach (var itemControl in itemList)
                {
                    if (itemControl is TransitionItem)
                    {
                        var item = itemControl as TransitionItem;

                        if (item.ContainElement)
                        {
                            int index = this.Children.IndexOf(itemControl);

                            this.Children.Remove(itemControl);

                            TransitionItem transitionItem = CreateEmptyTransitionItem();
                            transitionItem.LeftParentID = item.LeftParentID;
                            transitionItem.RightParentID = item.RightParentID;

                            if (index > 0)
                            {
                                this.Children.Insert(index, transitionItem);
                            }
                        }
                    }
                    else if (itemControl is MediaItem)
                    {
                        DeleteItem(itemControl as MediaItem);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the track to the same 15-child starting state built on first load, dropping every
        /// registered clip.
        /// </summary>
        internal override void Clear()
        {
            _dicMediaItem.Clear();

            Children.Clear();

            var item = CreateEmptyMediaItem();
            item.Left = 0;
            Children.Add(item);

            for (int i = 0; i < minNum / 2; i++)
            {
                var lastItem = Children[Children.Count - 1] as MediaItem;

                AddEmptyItem(lastItem);
            }
        }

        /// <summary>
        /// Removes a media item together with one neighbouring transition so the media/transition
        /// alternation survives, then tops the track up with an empty pair if fewer than minNum
        /// children remain. An item not found (index -1) is ignored.
        /// </summary>
        private void DeleteItem(MediaItem mItem)
        {
            int index = Children.IndexOf(mItem);

            // For the first item, the two removals take out the clip and the transition after it,
            // so the former child 2 becomes the first.
            if (index == 0)
            {
                Children.RemoveAt(index);

                Children.RemoveAt(index);

                //自动添加空素材
                if (Children.Count < minNum)
                {
                    // Only one pair is added, bringing e.g. 13 children back to 15.
                    MediaItem defMedisItem = Children[Children.Count - 1] as MediaItem;

                    AddEmptyItem(defMedisItem);
                }
            }
            else if (index > 0)
            {
                // For example [M0, T1, M2, T3, M4] with M2 at index 2: T1 and T3 are emptied, M2
                // is removed, and the transition then at index 2 is removed, leaving [M0, T1, M4].
                TransitionItem leftItem = Children[index - 1] as TransitionItem;

                TransitionItem rightItem = Children[index + 1] as TransitionItem;

                // Remove swaps a transition that holds an element for an empty one in the same
                // position, so index still points just past the left transition.
                Remove(leftItem);

                Children.Remove(mItem);

                Remove(rightItem);

                // After the media item is gone, the right transition (or its empty replacement)
                // has shifted into index and is removed here.
                Children.RemoveAt(index);

                if (Children.Count < minNum)
                {
                    MediaItem medisItem = Children[Children.Count - 1] as MediaItem;

                    AddEmptyItem(medisItem);
                }
            }
        }

        /// <summary>
        /// Linear scan by the item's Guid ID, unlike FindMediaItem, which looks up by the clip
        /// content's string ID; null when none matches.
        /// </summary>
        internal MediaItem GetMediaItemByID(Guid id)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                var item = Children[i] as MediaItem;
                if (item != null)
                {
                    if (item.ID == id)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Re-lays out children from startIndex to endIndex inclusive, starting from the first
        /// item's current start time and left. Only items holding an element advance the time and
        /// get a width from their duration; empty ones keep their width but still advance left.
        /// </summary>
        internal void Update(int startIndex, int endIndex, IList<TimeLineItemControl> textItems)
        {
            // During a transaction the layout is left untouched, as in UpdateAllStartTime.
            if (transaction == true)
            {
                return;
            }

            // An inverted range does nothing.
            if (startIndex > endIndex)
            {
                return;
            }

            //获取初始开始时间和初始Left
            TimeLineItemControl item = this.Children[startIndex] as TimeLineItemControl;
            // E.g. a first item at 2000 ms and left 100, with two clips of 1000 ms each, gives
            // start times 2000 and 3000 and lefts 100 and 100 + first width.
            double startTime = item.StartTime;
            double left = item.Left;

            //Element.element 改变时间，在list里循环一遍,最后start
            for (int i = startIndex; i <= endIndex; i++)
            {
                var currentItem = this.Children[i] as TimeLineItemControl;
                var oldStartTime = currentItem.StartTime;
                currentItem.StartTime = startTime;

                if ((currentItem as IContainElement).ContainElement)
                {
                    // Dependent text and audio items move by the same amount as their media item,
                    // here new start minus old start.
                    RefreshReleation(currentItem.ID, startTime - oldStartTime, textItems);

                    double width = TimeConverter.ConvertToDistance(currentItem.Duration, currentItem.UnitSize);
                    // A width of at least 1 keeps a very short item visible and hit-testable.
                    currentItem.Width = Math.Max(width, 1);

                    startTime += currentItem.Duration;
                }

                currentItem.Left = left;
                left += currentItem.Width;
            }
        }

        ///
        /// 根据素材的index和startTime(播放用)重新更新素材的startTime(更新用) 随时更新startTime，以免定位时不准确
        /// 
        internal override void UpdateAllStartTime()
        {
            // No layout runs while a transaction is open.
            if (transaction == true)
            {
                return;
            }

            TimeLinePanel timeLinePanel = this.GetTimeLinePanel();

            double time = 0;

            // A maximum time of 0 means the timeline has no length yet; the loop then runs until
            // minNum children have been handled instead of until the time is filled.
            double maxTime = timeLinePanel.GetMaxTime();

            double left = 0;

            var textItems = GetAllText(timeLinePanel);//文字
            int index = 0;
            // E.g. maxTime 10000 with a single 4000 ms clip: the clip covers 0 to 4000, the empty
            // transition adds nothing, and empty slots each add their placeholder duration until
            // time reaches 10000, appending pairs when Children runs out.
            while (time < maxTime || maxTime == 0)
            {
                // Past the last child, a new empty pair is appended so padding can reach maxTime;
                // with no maximum the loop stops instead.
                if (index >= this.Children.Count)
                {
                    if (maxTime == 0)//功能开发过程中
                    {
                        break;
                    }
                    AddEmptyItem();
                }
                // Each item starts out as not counted in the time and is marked counted again only
                // when it holds an element.
                TimeLineItemControl item = this.Children[index] as TimeLineItemControl;
                item.ContainTime = false;
                double startTime = item.StartTime;
                item.StartTime = time;
                // Clips and filled transitions get their width from their duration, and the time
                // advances by that duration. Empty media slots become placeholders that advance
                // the time by their default duration, while empty transitions add nothing.
                if ((item as IContainElement).ContainElement)
                {
                    item.ContainTime = true;
                    item.PlaceholderMedia = false;
                    // 更新与依赖它的素材
                    RefreshReleation(item.ID, time - startTime, textItems);
                    //更新素材和转场宽度
                    double width = TimeConverter.ConvertToDistance(item.Duration, item.UnitSize);
                    item.Width = Math.Max(width, 1);

                    time += item.Duration;

                }
                else if (item is MediaItem)
                {
                    // 填充最后的媒体素材 
                    time = SetPlaceholderMedia(item, time, maxTime, maxTime > 0);
                }
                //一直到第15个后，一旦time>maxTime就停止
                if (index >= minNum && maxTime == 0)
                {
                    // With no maximum time the loop stops at index minNum before that item's Left
                    // is set; the SetPlaceholderMedia call after the loop positions it and every
                    // later child.
                    break;
                }

                item.Left = left;
                left += item.Width;
                index++;
            }
            // 没有媒体素材时
            SetPlaceholderMedia(index, left, time);
            // Children left over after the loop have been reset as uncounted placeholders; this
            // trims the surplus beyond maxTime while keeping at least minNum children.
            RemovePlaceholderMedia();
        }

        /// <summary>
        /// Removes trailing placeholder pairs lying wholly past the timeline's maximum time,
        /// scanning from three children after the last real clip, and never goes below minNum
        /// children.
        /// </summary>
        public void RemovePlaceholderMedia()
        {
            int count = this.Children.Count;

            // A track already at or under minNum children is left as it is.
            if (count <= minNum)
            {
                return;
            }

            var timeLinePanel = this.GetTimeLinePanel();
            double maxTime = timeLinePanel.GetMaxTime();

            // The last real clip is a media item whose Tag is clip content that is not a
            // placeholder and that counts in the time.
            var item = this.Children.OfType<MediaItem>().LastOrDefault(
                m => (m.Tag is AddClipContent) && ((AddClipContent)m.Tag).PlaceholderMedia == false && m.ContainTime == true);
            // The scan starts at the clip + 3, which skips its transition and the next media slot.
            // With no real clip IndexOf gives -1, so the scan starts at child 2.
            int index = this.Children.IndexOf(item) + 3;

            List<TimeLineItemControl> items = new List<TimeLineItemControl>();

            for (int i = index; i < count; i++)
            {
                var timeControl = this.Children[i] as TimeLineItemControl;
                double timeOut = maxTime - timeControl.StartTime;
                // Items ending at or before maxTime are kept, as are items straddling it, e.g.
                // start 9500 and duration 1000 with maxTime 10000; only items starting at or after
                // maxTime are collected.
                if (timeControl.StartTime + timeControl.Duration <= maxTime)
                {
                    continue;
                }
                else if (timeOut > 0 && timeOut < timeControl.Duration)
                {
                    continue;
                }

                // Each collected media item takes the transition before it along, so pairs are
                // removed together.
                if (timeControl is MediaItem)
                {
                    if (i > 0 && i - 1 < this.Children.Count)
                    {
                        items.Add(this.Children[i - 1] as TimeLineItemControl);
                    }
                    items.Add(timeControl);
                }
            }
            // 媒体素材列删除
            count = items.Count;
            // Removal runs from the end of the list and stops once Children is down to minNum.
            for (int i = count - 1; i >= 0; i--)
            {
                if (this.Children.Count <= minNum)
                {
                    break;
                }
                var timeControl = items[i];
                this.Children.Remove(timeControl);
            }
        }

        private void RemovePlaceholderMedia(List<TimeLineItemControl> timeLineItemControls)
        {
            int count = timeLineItemControls.Count;

            if (count <= 0)
            {
                return;
            }

            for (int i = count - 1; i < count; i--) //最后都删除
            {
                if (this.Children.Count <= minNum)
                {
                    return;
                }
                var timeControl = timeLineItemControls[i];
                if (timeControl is MediaItem && i == 1)
                {
                    return;
                }

                this.Children.Remove(timeControl);

                if (i > 0 && i - 1 < this.Children.Count)
                {
                    i--;
                    timeControl = timeLineItemControls[i];
                    this.Children.Remove(timeControl);
                }
            }
        }

        /// <summary>
        /// Appends one empty pair after the last media item without checking for existing empty
        /// slots; UpdateAllStartTime uses it to extend the track toward maxTime.
        /// </summary>
        private void AddEmptyItem()
        {
            var mItems = Children.OfType<MediaItem>();

            if (mItems == null)
            {
                return;
            }

            var lastItem = mItems.LastOrDefault();

            TransitionItem transitionItem = CreateEmptyTransitionItem();
            MediaItem mediaItem = CreateEmptyMediaItem();

            transitionItem.LeftParentID = lastItem.ID;
            transitionItem.RightParentID = mediaItem.ID;
            transitionItem.Left = lastItem.Left + lastItem.Width;
            Children.Add(transitionItem);

            mediaItem.Left = transitionItem.Left + transitionItem.Width;
            Children.Add(mediaItem);
        }

        /// <summary>
        /// Width and duration of the first slot ever made a placeholder, captured once and reused
        /// for every later placeholder; 0 means not yet captured.
        /// </summary>
        private double _defWidth = 0;
        private double _defDuration = 0;

        ///
        /// 更新素材placeholder
        /// 
        ///
        /// 
        /// 素材item
        /// 开始时间
        /// 最大时间(播放专用)
        /// 返回视频最后长度
        private double SetPlaceholderMedia(TimeLineItemControl item, double startTime, double maxTime, bool containTime = false)
        {
            // The first call fixes the default from whatever width the item has at that moment.
            if (_defWidth == 0)
            {
                _defWidth = item.Width;
                _defDuration = item.Duration;
            }

            item.Width = _defWidth;

            // Duration is derived from the fixed width at the current unit size, so placeholders
            // keep a constant on-screen width while their time follows the zoom.
            item.Duration = TimeConverter.ConvertFromDistance(item.Width, item.UnitSize);
            item.ContainTime = containTime;

            // Each placeholder gets fresh clip content with its begin time truncated to whole
            // units, marking it as a placeholder rather than a clip.
            AddClipContent currentContent = new AddClipContent()
            {
                BeginTime = (int)startTime
            };

            currentContent.PlaceholderMedia = true; //没有素材的placeholder

            // The returned time is the input time plus the placeholder duration, so the caller's
            // running time continues past the slot.
            startTime += item.Duration;//缩略状态下的index
            // The end time is the begin time plus the value TimeConverter.GetOut gives for the
            // truncated duration.
            currentContent.EndTime = currentContent.BeginTime + TimeConverter.GetOut((int)item.Duration);

            item.Tag = currentContent;
            item.PlaceholderMedia = currentContent.PlaceholderMedia;
            return startTime;
        }

        ///
        /// 更新素材placeholder
        /// 
        private List<TimeLineItemControl> SetPlaceholderMedia(int index, double left, double startTime)
        {
            // Resets every child from index to the end as not counting in the time, continuing the
            // start times and left positions from the given values, and returns the children it
            // touched.
            List<TimeLineItemControl> items = new List<TimeLineItemControl>();
            int count = this.Children.Count;
            //缩略状态下
            for (int i = index; i < count; i++)
            {
                var item = this.Children[i] as TimeLineItemControl;
                items.Add(item);
                if (item is MediaItem)
                {
                    if (_defWidth == 0)
                    {
                        _defWidth = item.Width;
                        _defDuration = item.Duration;
                    }
                    // Media slots lose their clip content and return to the default width and
                    // duration.
                    item.Tag = null;
                    item.Width = _defWidth;
                    item.Duration = _defDuration;
                }
                item.ContainTime = false;
                item.StartTime = startTime;

                // Media durations are then recomputed from the default width at the item's unit
                // size; transitions keep their own durations.
                if (item is MediaItem)
                {
                    item.Duration = TimeConverter.ConvertFromDistance(item.Width, item.UnitSize);
                }
                startTime += item.Duration;
                item.Left = left;
                left += item.Width;
            }
            return items;
        }

        private double CalcMediaDuration(double startTime, double maxTime)
        {
            if (startTime < maxTime)
            {
                double caldu = TimeConverter.ConvertFromDistance(_defWidth, UnitSize);
                if (startTime + caldu > maxTime)
                {
                    caldu = maxTime - startTime + 1;
                }
                return caldu;
            }
            return 0;
        }

        private IList<TimeLineItemControl> GetAllText(TimeLinePanel timeLinePanel)
        {
            //文字
            return timeLinePanel.GetTimeLineItemControlOfText();
        }

        ///
        /// 刷新相关依赖素材的引用
        /// 
        private void RefreshReleation(Guid mItemID, double timeSub, IList<TimeLineItemControl> textItemsList)
        {
            //文字
            TimeLinePanel timeLinePanel = this.GetTimeLinePanel();
            // Text items whose ParentID is the moved media item's ID shift by timeSub; a timeSub
            // of 0 leaves them in place.
            if (textItemsList.Count > 0)
            {
                var textItems = textItemsList.Where(t => t.ParentID == mItemID);
                foreach (TimeLineItemControl item in textItems)
                {
                    if (item != null && item.ParentID == mItemID)
                    {
                        item.StartTime += timeSub;
                    }
                }
            }
            //音频
            var audioPanel = timeLinePanel.GetBackVideoPanel();
            // Audio items on the panel returned by GetBackVideoPanel move the same way when their
            // ParentID matches.
            if (audioPanel != null && audioPanel.Children.Count > 0)
            {
                foreach (var child in audioPanel.Children)
                {
                    var item = child as TimeLineItemControl;
                    if (item != null && item.ParentID == mItemID)
                    {
                        item.StartTime += timeSub;
                        AudioClipContent audioClipContent = item.Tag as AudioClipContent;
                        if (audioClipContent != null)
                        {
                            // The audio clip data keeps its new start time as a string blank
                            // length, so the stored gap follows the moved media item.
                            audioClipContent.ClipData.BlankLength = item.StartTime.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the child index of the first selected item if it is a media item, -1 if the
        /// first selected item is something else such as a transition, and otherwise the index of
        /// the default first item, or 0 when there is none.
        /// </summary>
        internal int GetMediaIndex()
        {
            int index = 0;
            var items = Children.OfType<ISelectable>();
            if (items != null)
            {
                // Only the first selected item counts, in Children order.
                var item = items.FirstOrDefault(t => t.IsSelected);
                if (item != null)
                {
                    if (item is MediaItem)
                    {
                        index = this.Children.IndexOf((item as MediaItem));
                    }
                    else
                    {
                        index = -1;
                    }
                }
                else
                {
                    // With nothing selected, the default first item gives the index; if there is
                    // none either, 0 is returned.
                    var mItem = items.OfType<MediaItem>().FirstOrDefault(t => t.DefaultFirst);
                    if (mItem != null)
                    {
                        index = this.Children.IndexOf(mItem);
                    }
                }
            }
            return index;
        }

        ///
        /// 获取素材子树的宽度
        /// 
        public double GetContentItemWidth()
        {
            // The total is the sum of every child's width, including empty slots and zero-width
            // transitions.
            double width = 0;
            foreach (TimeLineItemControl subControl in this.Children)
            {
                width += subControl.Width;
            }

            return width;
        }

        ///
        /// 给出距离左边的距离，返回MediaItem 或者Transition 在 Children 里对应的位置，用外部游标确定
        /// 
        ///
        ///
        public TimeLineItemControl GetMediaPanelItem(double time)
        {
            // Returns the first media item or transition in Children order that holds an element
            // and covers the given time, or null if none does.
            TimeLineItemControl subControl = null;
            foreach (var child in this.Children)
            {
                if (child is MediaItem)
                {
                    MediaItem item = child as MediaItem;

                    // A media item's range excludes its last unit, e.g. start 0 and duration 1000
                    // matches times 0 to 998 but not 999.
                    if (item != null && item.ContainElement && item.StartTime <= time && (item.StartTime + item.Duration - 1) > time)
                    {
                        subControl = item;
                        break;
                    }
                }
                else if (child is TransitionItem)
                {
                    TransitionItem item = child as TransitionItem;

                    // A transition's range is half-open without that adjustment, e.g. start 1000
                    // and duration 500 matches 1000 to 1499.
                    if (item != null && item.ContainElement && item.StartTime <= time && (item.StartTime + item.Duration) > time)
                    {
                        subControl = item;
                        break;
                    }
                }
            }

            return subControl;
        }


    }
}
