/*
 * Forwards timeline and preview actions to a bridge, as static calls that each build a
 * RequestEntity with a dotted Path and a payload and pass it to Entry.Instance.CallApi, or
 * CallApiAsync when restoring a project. Queries unbox the response Data to int, bool or
 * PlayStatus, while commands ignore the response. Most editing commands call Pause first, so the
 * main preview is paused before the project changes. The batch-add path reads the live MediaPanel,
 * TimeLinePanel and selection to work out insert indexes, track levels and start times, then
 * bundles one entity per material kind into a single request. The index helpers treat
 * MediaPanel.Children as media items at even positions with transition slots at odd positions
 * between them, which is why child positions are halved or doubled throughout.
 */
using MovieMaker.Bridge;
using MovieMaker.Bridge.Models;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.Crop;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.Model.PropertyEditModel;
using MovieMaker.Models.Model.RatioModel;
using MovieMaker.StoryTimeline.TimeLine;
using MovieMaker.StoryTimeline.TimeLine.Media;
using MovieMaker.StoryTimeline.TimeLine.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MovieMaker.StoryTimeline
{
    using MovieMaker.Infrastructure.Helpers;
    using MovieMaker.Models.Interfaces;
    using MovieMaker.StoryTimeline.TimeLine.Interface;
    using MovieMaker.StoryTimeline.Unitity;
    /// <summary>
    /// Stateless gateway: every member is static and reads state only from its arguments, the UI
    /// panels passed in and the bridge singleton, so calls can be made from anywhere without setup
    /// beyond Entry.Instance being ready.
    /// </summary>
    class ApiClient
    {
        #region Project
        /// <summary>
        /// 项目操作事件
        /// </summary>
        /// <param name="projectOperEvent"></param>
        public static void SetProjectOperEvent(Action<ProjectOperEntity> projectOperEvent)
        {
            // The callback handed to the bridge is a wrapper rather than projectOperEvent itself,
            // so the caller's handler always runs on the WPF UI thread whichever thread raises the
            // event.
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.SetProjectOperEvent",
                Data = new ProjectOperEventEntity
                {
                    OnProjectOperEvent = (status) =>
                    {
                        // CheckAccess is true on the UI thread, where the handler can run
                        // directly; calling Dispatcher.Invoke from the UI thread would also work
                        // but this avoids the extra dispatch.
                        if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                        {
                            projectOperEvent(status);
                        }
                        else
                        {
                            // Invoke is synchronous, so the raising thread blocks until the UI
                            // thread has finished the handler; the status value is captured by the
                            // lambda.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                projectOperEvent(status);
                            });
                        }
                    }
                }
            });
        }

        /// <summary>
        /// 获取项目总时长
        /// </summary>
        /// <returns></returns>
        public static int GetProjectTotalTime()
        {
            // The total time comes back as a boxed value in Data; the cast below requires it to be
            // a boxed int, otherwise the unbox throws.
            var responseEntity = Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.GetProjectTotalTime"
            });
            return (int)responseEntity.Data;
        }
        #endregion

        #region 预览播放器
        /// <summary>
        /// 指定帧定位
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="source">由哪个模块定位</param>
        public static void Seek(int frame, string source = "TimeLinePlayItem")
        {
            // Source tells the preview which module asked for the seek; the default names the
            // timeline play item, so callers from other modules must pass their own tag.
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Preview.SeekMainPreview",
                Data = new PreviewSeekRequestEntity
                {
                    Source = source,
                    Frame = frame
                }
            });
        }

        /// <summary>
        /// 暂停
        /// </summary>
        public static void Pause(bool notifyStatus = true, Action execFinish = null)
        {
            // notifyStatus and execFinish are passed through untouched; AddEmptyTrack and
            // DeleteEmptyTrack rely on execFinish to run their own request after the pause.
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Preview.PauseMainPreview",
                Data = new PauseRequestEntity
                {
                    NotifyStatus = notifyStatus,
                    ExecFinish = execFinish
                }
            });
        }

        /// <summary>
        /// 开始拖动 针对预览区
        /// </summary>
        public static void DragStartMainPreview()
        {
            // Sent with no payload; it marks the start of a drag on the preview area, so the
            // matching end or seek is expected to follow from other calls.
            Entry.Instance.CallApi(new RequestEntity {
                Path = "Preview.DragStartMainPreview"
            });
        }

        /// <summary>
        /// 播放
        /// </summary>
        public static void Play()
        {
            // Unlike the editing commands, Play does not pause first or check the current status.
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Preview.PlayMainPreview",
            });
        }

        /// <summary>
        /// 获取预览区的播放状态
        /// </summary>
        /// <returns></returns>
        public static PlayStatus GetPlayStatus()
        {
            // The bridge returns the status as a boxed PlayStatus; the unbox below needs Data to
            // hold exactly that enum type.
            var responseEntity = Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Preview.MainPreviewStatus",
            });
            return (PlayStatus)responseEntity.Data;
        }
        #endregion

        #region 素材操作
        #region 批量添加
        /// <summary>
        /// Every Pack helper filters lstMaterial by kind and returns null when that kind is absent,
        /// so one call can add media, audio, an effect, motion, animation, text, a transition and a
        /// visual effect together, with only the present kinds filled in. The optional indexes
        /// override what would otherwise be worked out from the current selection and play line.
        /// </summary>
        public static void BatchAddMaterial(TimeLinePanel timeLinePanel, List<MaterialModel> lstMaterial, int? mediaIndex = null, int? beginTime = null, int? trackLevel = null, int? audioIndex = null, int? transIndex = null)
        {
            // The preview is paused before any of the Pack helpers read the play line, so the
            // start times they take from it do not move while the request is being built.
            Pause();
            // Media, effect, motion, transition and visual-effect packing all read the same
            // main-track panel, fetched once here.
            MediaPanel mediaPanel = timeLinePanel.GetMediaPanel();
            // The Pack calls run in the order written in the initializer, and all of them read
            // panel state before the single request is sent.
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MaterialAddFromMaterial",
                Data = new BatchMaterialAddEntity
                {
                    Media = PackMedia(mediaPanel, lstMaterial, mediaIndex),
                    Audio = PackAudio(timeLinePanel, lstMaterial, audioIndex, beginTime),
                    Effect = PackEffect(mediaPanel, lstMaterial, mediaIndex),
                    Motion = PackMotion(mediaPanel, lstMaterial, mediaIndex),
                    Animation = PackAnimation(timeLinePanel, lstMaterial, beginTime, trackLevel),
                    Text = PackText(timeLinePanel, lstMaterial, beginTime, trackLevel),
                    Trans = PackTrans(mediaPanel, lstMaterial, mediaIndex,transIndex),
                    VisualEffects = PackVisualEffect(mediaPanel,lstMaterial,mediaIndex)
                }
            });
        }

        /// <summary>
        /// Collects main-track materials and works out two insert positions: Index for ordinary
        /// media and TitleIndex for title or credits placement, both in media units rather than
        /// child positions.
        /// </summary>
        private static BatchMediaAddEntity PackMedia(MediaPanel mediaPanel, List<MaterialModel> lstMaterial, int? mediaIndex = null)
        {
            // A material counts as main-track content if its type is Media or if it carries any
            // non-empty TextType, so text templates of another _Type still go to the main track.
            var listMaterial = lstMaterial.Where(data => data._Type == MaterialType.Media || !string.IsNullOrEmpty(data.TextType)).ToList();
            if (listMaterial.Count == 0)
            {
                return null;
            }
            int index = 0;
            if (mediaIndex != null)
            {
                index = mediaIndex.Value;
            }
            else
            {
                // With no explicit index, GetMediaAddIndex derives it from the selected or default
                // item; it can return -1 when a non-media item is selected.
                index = GetMediaAddIndex(mediaPanel);
            }
            // The title index is computed separately because it does not apply the ContainElement
            // shift used for ordinary media; with an explicit mediaIndex both values are the same.
            int titleIndex = GetTitleCerditsAddIndex(mediaPanel, mediaIndex);
            return new BatchMediaAddEntity
            {
                Materials = listMaterial,
                Index = index,
                TitleIndex = titleIndex,
            };
        }
        /// <summary>
        /// Packs every Audio material together with one start time and one track index; only the
        /// audio kind keeps the whole list, the single-item kinds below take just the first match.
        /// </summary>
        private static BatchAudioAddEntity PackAudio(TimeLinePanel timeLinePanel, List<MaterialModel> lstMaterial, int? index, int? beginTime = null)
        {
            var listAudio = lstMaterial.Where(data => data._Type == MaterialType.Audio).ToList();
            if (listAudio.Count == 0)
            {
                return null;
            }
            // Defaults to the play line position, truncated to whole frames by the int cast.
            int startTime = (int)timeLinePanel.GetPlayLine().StartTime;
            if (beginTime != null)
            {
                startTime = beginTime.Value;
            }
            // When the start lands exactly on the timeline end (and the timeline is not empty), it
            // is pushed one frame later; for example a max time of 300 with the play line at 300
            // gives 301, while a start of 0 on an empty timeline stays 0.
            if (startTime == timeLinePanel.GetMaxTime() && startTime != 0) startTime++;
            int audioIndex;
            if (index != null)
            {
                audioIndex = index.Value;
            }
            else
            {
                // Without an explicit index the audio goes on a new track after all existing ones,
                // since the index equals the current count of video-panel children.
                audioIndex = GetAudioAddIndex(timeLinePanel);
            }
            return new BatchAudioAddEntity
            {
                Materials = listAudio,
                Index = audioIndex,
                StartTime = startTime
            };
        }

        /// <summary>
        /// Only the first Effect material is used, even if several are in the list.
        /// </summary>
        private static BatchBatchEffectAddEntity PackEffect(MediaPanel mediaPanel, List<MaterialModel> lstMaterial, int? mediaIndex = null)
        {
            var materialModel = lstMaterial.Where(data => data._Type == MaterialType.Effect).FirstOrDefault();
            if (materialModel == null)
            {
                return null;
            }
            int index = 0;
            if (mediaIndex != null)
            {
                index = mediaIndex.Value;
            }
            else
            {
                // Without an explicit index the effect targets the selected media item, or -1 when
                // nothing on the main track is selected.
                index = GetEffectAddIndex(mediaPanel);
            }
            // A target that points at missing media is turned into -1, so the bridge never
            // receives an effect aimed at a clip whose file is not found.
            index = SetNotFoundEffectIndex(mediaPanel, index);
            return new BatchBatchEffectAddEntity
            {
                Material = materialModel,
                Index = index,
            };
        }
        /// <summary>
        /// Takes a media index and returns it unchanged unless the media at that slot is missing,
        /// in which case it returns -1; -1 input passes straight through. Example: index 3 maps to
        /// child position 6, and if that item's raw model is not found the result is -1.
        /// </summary>
        private static int SetNotFoundEffectIndex(MediaPanel mediaPanel, int indexEffect)
        {
            if (indexEffect != -1)
            {
                // Media index to child position: media items sit at even child positions, so media
                // 3 is child 6.
                var index = indexEffect * 2;
                if (CheckIsNotFound(mediaPanel, index))
                {
                    indexEffect = -1;
                }
            }
            return indexEffect;
        }

        /// <summary>
        /// Returns true only when idx is inside Children, the child there is a MediaItem, its
        /// ContentData is an AddClipContent and that clip's raw model is flagged as not found; any
        /// other case, including an out-of-range index or a transition slot, is false.
        /// </summary>
        private static bool CheckIsNotFound(MediaPanel mediaPanel, int idx)
        {
            // The bounds check comes first so callers can probe positions past either end, such as
            // the neighbour after the last media, without an exception.
            if (mediaPanel.Children.Count > idx && mediaPanel.Children[idx] is MediaItem mediaItem)
            {
                if (mediaItem.ContentData is AddClipContent item && item.RawModel.IsNotFound)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same index rules as PackEffect: first Motion material only, explicit index or the
        /// selected media, then -1 if that media is missing.
        /// </summary>
        private static BatchMotionAddEntity PackMotion(MediaPanel mediaPanel, List<MaterialModel> lstMaterial, int? mediaIndex = null)
        {
            var materialModel = lstMaterial.Where(data => data._Type == MaterialType.Motion).FirstOrDefault();
            if (materialModel == null)
            {
                return null;
            }
            int index = 0;
            if (mediaIndex != null)
            {
                index = mediaIndex.Value;
            }
            else
            {
                index = GetEffectAddIndex(mediaPanel);
            }
            index = SetNotFoundEffectIndex(mediaPanel, index);
            return new BatchMotionAddEntity
            {
                Material = materialModel,
                Index = index,
            };
        }

        /// <summary>
        /// MaterialModel 转 BatchAnimationAddEntity
        /// </summary>
        /// <param name="timeLinePanel"></param>
        /// <param name="lstMaterial"></param>
        /// <returns></returns>
        private static BatchAnimationAddEntity PackAnimation(TimeLinePanel timeLinePanel, List<MaterialModel> lstMaterial, int? beginTime = null, int? trackLevel = null)
        {
            // The material type constant is spelled Animaiton in the enum, so it is used as
            // written here.
            var materialModel = lstMaterial.Where(data => data._Type == MaterialType.Animaiton).FirstOrDefault();
            if (materialModel == null)
            {
                return null;
            }

            TextPanel textPanel = null;
            // Animations start from the material's own frame length as the proposed duration,
            // which the placement helpers below may shorten through the ref parameter.
            int duration = materialModel.FpsLength;
            int startTime = 0;


            // The list order of text panels defines the track levels; the same list is used both
            // to pick a panel by trackLevel and to turn the chosen panel back into a level at the
            // end.
            var lstTextPanel = timeLinePanel.GetTextPanel();
            if (trackLevel != null)
            {
                // trackLevel is a zero-based position in this list and must be in range, since the
                // indexer throws otherwise.
                textPanel = lstTextPanel[trackLevel.Value];
            }
            if (beginTime != null)
            {
                startTime = beginTime.Value;
                List<TimeLineItemControl> positions;
                List<TimeLineItemControl> contents;
                // For a drop at an explicit time, the helper decides whether the item fits on the
                // given panel; startTime and duration are passed by ref, so what is sent is
                // whatever the helper leaves in them, and a false result cancels the animation
                // part entirely.
                if (!TextAndElementsRuleUtil.GetDragAddTextPanel(timeLinePanel, textPanel, ref startTime, out positions, out contents, ref duration))
                {
                    return null;
                }
            }
            else
            {
                // With no explicit time the item is placed at the play line, and the helper
                // chooses the panel, possibly returning null when no existing panel is picked.
                startTime = (int)GetTextAndAnimationStartTime(timeLinePanel);
                TimeLineItemControl position;
                textPanel = TextAndElementsRuleUtil.GetAddTextPanel(timeLinePanel, TimeLineItemType.Animaiton, ref startTime, out position, out var contents, ref duration);
            }

            // Anything no longer than the minimum frame count is dropped, for example when the
            // helper had to shrink the duration to fit a gap.
            if (duration <= TimeConverter.GetMinFPS())
            {
                return null;
            }

            if (textPanel == null)
            {
                // -1 is sent when no existing text panel was chosen.
                trackLevel = -1;
            }
            else
            {
                // Levels sent to the bridge are one-based: the first panel in the list becomes
                // level 1, the third becomes level 3.
                trackLevel = lstTextPanel.IndexOf(textPanel) + 1;
            }

            return new BatchAnimationAddEntity
            {
                Material = materialModel,
                StartTime = startTime,
                TrackLevel = trackLevel.Value,
                Duration = duration,
            };
        }
        /// <summary>
        /// Mirrors PackAnimation for the first Text material, with the same panel choice,
        /// minimum-length check and one-based track level, but the proposed duration starts at 0,
        /// so the length comes entirely from the placement helpers.
        /// </summary>
        private static BatchTextAddEntity PackText(TimeLinePanel timeLinePanel, List<MaterialModel> lstMaterial, int? beginTime = null, int? trackLevel = null)
        {
            var materialModel = lstMaterial.Where(data => data._Type == MaterialType.Text).FirstOrDefault();
            if (materialModel == null)
            {
                return null;
            }

            TextPanel textPanel = null;
            // Starting at 0 means the minimum-length check below rejects the text unless a helper
            // sets a longer duration through the ref argument.
            int duration = 0;
            int startTime = 0;


            var lstTextPanel = timeLinePanel.GetTextPanel();
            if (trackLevel != null)
            {
                textPanel = lstTextPanel[trackLevel.Value];
            }
            if (beginTime != null)
            {
                startTime = beginTime.Value;
                List<TimeLineItemControl> positions;
                List<TimeLineItemControl> contents;
                // Passed by ref as in PackAnimation, so a drop time may be moved by the helper
                // before it is sent; a false result drops the text from the batch.
                if (!TextAndElementsRuleUtil.GetDragAddTextPanel(timeLinePanel, textPanel, ref startTime, out positions, out contents, ref duration))
                {
                    return null;
                }
            }
            else
            {
                startTime = (int)GetTextAndAnimationStartTime(timeLinePanel);
                TimeLineItemControl position;
                textPanel = TextAndElementsRuleUtil.GetAddTextPanel(timeLinePanel, TimeLineItemType.Text, ref startTime, out position, out var contents, ref duration);
            }

            if (duration <= TimeConverter.GetMinFPS())
            {
                return null;
            }

            if (textPanel == null)
            {
                trackLevel = -1;
            }
            else
            {
                trackLevel = lstTextPanel.IndexOf(textPanel) + 1;
            }

            return new BatchTextAddEntity
            {
                Material = materialModel,
                StartTime = startTime,
                TrackLevel = trackLevel.Value,
                Duration = duration,
            };
        }
        /// <summary>
        /// Picks the slot between two media items for the first Trans material. Slot numbers count
        /// gaps, so slot k sits at child position 2k+1 between media children 2k and 2k+2.
        /// </summary>
        private static BatchTransAddEntity PackTrans(MediaPanel mediaPanel, List<MaterialModel> lstMaterial, int? mediaIndex = null, int? transIndex = null)
        {
            var materialModel = lstMaterial.Where(data => data._Type == MaterialType.Trans).FirstOrDefault();
            if (materialModel == null)
            {
                return null;
            }

            // -1 is the default and means no slot; it stays -1 when only mediaIndex is given,
            // because a media index alone does not name a gap.
            int index = -1;
            if (transIndex != null)
            {
                index = transIndex.Value;
            }
            else if (mediaIndex == null)
            {
                // Without either index the slot comes from the current selection, either a
                // selected media item with a neighbour or a selected transition.
                index = GetTransAddIndex(mediaPanel);
            }

            if (index != -1)
            {
                // Slot to child position: slot 2 is child 5, with media at children 4 and 6 on
                // either side.
                var childIndex = index * 2 + 1;
                // A transition touching missing media on either side is rejected by setting the
                // slot to -1.
                if (CheckIsNotFound(mediaPanel, childIndex - 1) || CheckIsNotFound(mediaPanel, childIndex + 1))
                {
                    index = -1;
                }
            }

            return new BatchTransAddEntity
            {
                Material = materialModel,
                Index = index,
            };
        }
        /// <summary>
        /// Same rules as PackEffect and PackMotion, applied to the first VisualEffect material.
        /// </summary>
        private static BatchVisualEffectAddEntity PackVisualEffect(MediaPanel mediaPanel, List<MaterialModel> lstMaterial, int? mediaIndex = null)
        {
            var materialModel = lstMaterial.Where(data => data._Type == MaterialType.VisualEffect).FirstOrDefault();
            if (materialModel == null)
            {
                return null;
            }
            int index = 0;
            if (mediaIndex != null)
            {
                index = mediaIndex.Value;
            }
            else
            {
                index = GetEffectAddIndex(mediaPanel);
            }
            index = SetNotFoundEffectIndex(mediaPanel, index);
            return new BatchVisualEffectAddEntity
            {
                Material = materialModel,
                Index = index,
            };
        }
        #endregion

        #region Private Method
        //获取媒体素材添加的位置
        private static int GetMediaAddIndex(MediaPanel parentPanel)
        {
            // Default is media index 0, used when nothing is selected and no item is flagged as
            // the default first item.
            int mediaIndex = 0;
            // Only children implementing ISelectable take part, so the selection can be a media
            // item or another selectable child such as a transition.
            var selectItem = parentPanel.Children.OfType<ISelectable>();
            if (selectItem != null)
            {
                var selectedItem = selectItem.FirstOrDefault(t => t.IsSelected);
                if (selectedItem != null)
                {
                    // A selected media item is worked out from its child position; any other
                    // selected kind yields -1.
                    if (selectedItem is MediaItem)
                    {
                        MediaItem mediaItem = selectedItem as MediaItem;
                        mediaIndex = parentPanel.Children.IndexOf(mediaItem);
                        if (mediaItem.ContainElement)
                        {
                            // When the selected item already holds content, the insert point moves
                            // to the next media position, two children later, so new media goes
                            // after the selection. Example: selected child 4 with content becomes
                            // 6, then halved to media index 3; without content it stays 4 and
                            // becomes 2.
                            mediaIndex += 2;
                        }
                    }
                    else
                    {
                        mediaIndex = -1;
                    }
                }
                else
                {
                    // With no selection, the item flagged DefaultFirst gives the position; if
                    // there is none, the index stays 0.
                    MediaItem currentMediaItem = selectItem.OfType<MediaItem>().FirstOrDefault(t => t.DefaultFirst);
                    if (currentMediaItem != null)
                    {
                        mediaIndex = parentPanel.Children.IndexOf(currentMediaItem);
                    }
                }
            }
            if (mediaIndex != -1)
            {
                // Child position to media index; integer division also maps an odd transition
                // position down to the media before it, though only media positions reach here.
                mediaIndex = mediaIndex / 2;
            }
            return mediaIndex;
        }

        //获取特效要添加到的媒体素材索引
        private static int GetEffectAddIndex(MediaPanel mediaPanel)
        {
            // Returns the media index of the first selected MediaItem in child order, or -1 when
            // no media item is selected; other selected kinds are skipped.
            int currentMediaIndex = -1;
            for (int i = 0; i < mediaPanel.Children.Count; i++)
            {
                if (!(mediaPanel.Children[i] is MediaItem mediaItem))
                {
                    continue;
                }
                if (mediaItem.IsSelected)
                {
                    // Child position to media index: a selected media at child 6 gives 3.
                    return i / 2;
                }
            }
            return currentMediaIndex;
        }

        //获取片头片尾添加的位置
        private static int GetTitleCerditsAddIndex(MediaPanel parentPanel, int? mediaIndex = null)
        {
            // Works like GetMediaAddIndex without the ContainElement shift, so a selected media at
            // child 4 gives 2 whether or not it holds content.
            int titleIndex = 0;
            if (mediaIndex != null)
            {
                // An explicit mediaIndex is returned as is, without the halving below, since it is
                // already in media units.
                titleIndex = mediaIndex.Value;
            }
            else
            {
                var selectItem = parentPanel.Children.OfType<ISelectable>();
                if (selectItem != null)
                {
                    var selectedItem = selectItem.FirstOrDefault(t => t.IsSelected);
                    if (selectedItem != null)
                    {
                        if (selectedItem is MediaItem)
                        {
                            titleIndex = parentPanel.Children.IndexOf(selectedItem as MediaItem);
                        }
                        else
                        {
                            // A selected non-media item, such as a transition, gives -1 here as
                            // well.
                            titleIndex = -1;
                        }
                    }
                    else
                    {
                        MediaItem currentMediaItem = selectItem.OfType<MediaItem>().FirstOrDefault(t => t.DefaultFirst);
                        if (currentMediaItem != null)
                        {
                            titleIndex = parentPanel.Children.IndexOf(currentMediaItem);
                        }
                    }
                }
                if (titleIndex != -1)
                {
                    // Halving is skipped for -1, so the no-position marker survives; 0 stays 0.
                    titleIndex = titleIndex / 2;
                }
            }
            return titleIndex;
        }

        //获取音频添加的位置
        private static int GetAudioAddIndex(TimeLinePanel timeLinePanel)
        {
            // Uses the number of video-panel children as the new track index, which is one past
            // the last existing track.
            return timeLinePanel.GetVideoPanel().Children.Count;
        }

        //获取转场添加的位置
        private static int GetTransAddIndex(MediaPanel mediaPanel)
        {
            // The two IDs record that both neighbours of the chosen gap have content; the gap is
            // only valid when both are non-empty.
            string leftMediaId = String.Empty;
            string rightMediaId = String.Empty;
            MediaPanel panel = mediaPanel;
            int transIndex = -1;
            var selectItem = panel.Children.OfType<ISelectable>();
            if (selectItem != null)
            {
                var currentSelectItem = selectItem.FirstOrDefault(t => t.IsSelected);
                if (currentSelectItem != null)
                {
                    //转场支持添加
                    if (currentSelectItem is MediaItem)
                    {
                        MediaItem currentMediaItem = currentSelectItem as MediaItem;
                        var currentIndex = panel.Children.IndexOf(currentMediaItem);
                        // A selected media item needs a following media item at child position
                        // plus two; the last item on the track has none, so no slot is found.
                        if (panel.Children.Count > currentIndex + 2)
                        {
                            var rightItem = panel.Children[currentIndex + 2] as MediaItem;
                            // The slot is only offered if the right-hand media holds content; the
                            // left side is the selected item itself.
                            if (rightItem.ContainElement)
                            {
                                // Reading both IDs serves as the final check: empty IDs lead to -1
                                // below.
                                leftMediaId = (currentMediaItem.Tag as ContentBase).ID;
                                rightMediaId = (rightItem.Tag as ContentBase).ID;
                                // The slot is recorded as the left media's child position and
                                // halved later; selected media at child 2 gives slot 1.
                                transIndex = currentIndex;
                            }
                        }
                    }
                    else if (currentSelectItem is TransitionItem)
                    {
                        // For a selected transition, the two media around it at child positions
                        // minus one and plus one define the slot.
                        TransitionItem transitionItem = currentSelectItem as TransitionItem;
                        var currentIndex = panel.Children.IndexOf(transitionItem);
                        var leftItem = panel.Children[currentIndex - 1] as MediaItem;
                        var rightItem = panel.Children[currentIndex + 1] as MediaItem;
                        if (leftItem.ContainElement && rightItem.ContainElement)
                        {
                            leftMediaId = (leftItem.Tag as ContentBase).ID;
                            rightMediaId = (rightItem.Tag as ContentBase).ID;
                            // Stored as the left media position, so a transition at child 3 gives
                            // 2, then slot 1, the same slot it already occupies.
                            transIndex = currentIndex - 1;
                        }
                    }
                }
            }
            // Any path that did not set both IDs, including no selection, ends as -1.
            if (string.IsNullOrEmpty(leftMediaId) || string.IsNullOrEmpty(rightMediaId))
            {
                transIndex = -1;
            }
            if (transIndex != -1)
            {
                // Left media position to slot number: child 4 gives slot 2, which PackTrans turns
                // back into child 5.
                transIndex = transIndex / 2;
            }
            return transIndex;
        }

        /// <summary>
        /// Scans the current selection and returns, as Item1 and Item2, the lowest track level
        /// among selected text items and among selected animation items, each -1 when that kind is
        /// not selected. Items whose tag is not an AddClipContent are skipped.
        /// </summary>
        private static Tuple<int, int> FindTextAnimationTrack(TimeLinePanel timeLinePanel)
        {
            int textTrack = -1;
            int animationTrack = -1;
            foreach (var item in timeLinePanel.SelectionService.CurrentSelection)
            {
                TimeLineItemControl timeLineItem = item as TimeLineItemControl;
                AddClipContent addClip = timeLineItem.Tag as AddClipContent;
                if (addClip != null)
                {
                    // Track levels are read from the clip content rather than from the control, so
                    // the result follows the project model.
                    var clipLevel = AddClipContentExt.GetTrackLevel(addClip);
                    if (timeLineItem.TimeLineItemType == TimeLineItemType.Text)
                    {
                        // The first match seeds the minimum; later matches only replace it when
                        // their level is lower, for example levels 3, 1 and 2 give 1.
                        if (textTrack == -1)
                        {
                            textTrack = clipLevel;
                        }
                        else if (textTrack > clipLevel)
                        {
                            textTrack = clipLevel;
                        }
                    }
                    else if (timeLineItem.TimeLineItemType == TimeLineItemType.Animaiton)
                    {
                        if (animationTrack == -1)
                        {
                            animationTrack = clipLevel;
                        }
                        else if (animationTrack > clipLevel)
                        {
                            animationTrack = clipLevel;
                        }
                    }
                }
            }
            return Tuple.Create(textTrack, animationTrack);
        }

        //获取文字或动画素材的开始时间,即播放线当前时间
        private static double GetTextAndAnimationStartTime(TimeLinePanel timeLinePanel)
        {
            //获取当前开始时间
            return timeLinePanel.GetPlayLine().StartTime;
        }

        #endregion
        #endregion

        #region 主轨素材
        /// <summary>
        /// 批量主轨素材 复制粘贴
        /// </summary>
        public static void BatchPasteClips(int beginTime, List<AddClipContent> addClips, List<AudioClipContent> audioClips, int index = -1, string textAnimationTrackId = "")
        {
            // Pasted media goes to the given index, with -1 as the default passed straight to the
            // bridge; the title or credits index is always sent as 0.
            Pause();
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.BatchPasteClips",
                Data = new BatchPasteClipEntity
                {
                    Clips = addClips,
                    StartTime = beginTime,
                    TextAnimationTrackId = textAnimationTrackId,
                    IndexMedia = index,
                    IndexTitleCerdits = 0,
                    AudioClips = audioClips
                }
            });
        }

        /// <summary>
        /// 素材批量删除
        /// </summary>
        /// <param name="timeLinePanel">时间线控件</param>
        public static void MaterialBatchDelete(TimeLinePanel timeLinePanel)
        {
            // Splits the current selection into per-kind lists by control type and item type and
            // sends them in one delete request.
            Pause();
            // Each selected object is cast with as, so the lists below assume every selected entry
            // is a TimeLineItemControl.
            var selectedItems = timeLinePanel.SelectionService.CurrentSelection.Select(item =>
            {
                return item as TimeLineItemControl;
            }).ToList();

            var medias = new List<AddClipContent>();
            // Media is selected by control class rather than TimeLineItemType, and items whose tag
            // is not an AddClipContent are dropped.
            selectedItems.Where(item => item is MediaItem).Select(item =>
            {
                return item.Tag as AddClipContent;
            }).ToList().ForEach((t) =>
            {
                if (t != null)
                {
                    medias.Add(t);
                }
            });

            var texts = new List<AddClipContent>();
            // Text items that are flagged as text effects are left out, so only plain text clips
            // are deleted through this list.
            selectedItems.Where(item => item.TimeLineItemType == TimeLineItemType.Text
                &&(!(item is ITextEffect) || !(item as ITextEffect).IsTextEffect)).Select(item =>
               {
                   return item.Tag as AddClipContent;
               }).ToList().ForEach((t) =>
               {
                   if (t != null)
                   {
                       texts.Add(t);
                   }
               });

            var animationItems = new List<AddClipContent>();
            // Animation tags that are not AddClipContent are dropped, as for media and text.
            selectedItems.Where(item => item.TimeLineItemType == TimeLineItemType.Animaiton).Select(item =>
            {
                return item.Tag as AddClipContent;
            }).ToList().ForEach((t) =>
            {
                if (t != null)
                {
                    animationItems.Add(t);
                }
            });

            var lstSelectTransition = new List<AddTransitionContent>();
            // Transition tags are added as cast, with no null filter.
            selectedItems.Where(item => item.TimeLineItemType == TimeLineItemType.Trans).Select(item =>
            {
                return item.Tag as AddTransitionContent;
            }).ToList().ForEach((t) =>
            {
                lstSelectTransition.Add(t);
            });
            var lstSelectAudio = new List<AudioClipContent>();
            // Audio tags are likewise added as cast, with no null filter.
            selectedItems.Where(item => item.TimeLineItemType == TimeLineItemType.Audio).Select(item =>
            {
                return item.Tag as AudioClipContent;
            }).ToList().ForEach((t) =>
            {
                lstSelectAudio.Add(t);
            });

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MaterialBatchDelete",
                Data = new MaterialBatchDeleteEntity
                {
                    Medias = medias,
                    Texts = texts,
                    Animations = animationItems,
                    Audios = lstSelectAudio,
                    Transitions = lstSelectTransition
                }
            });
        }

        /// <summary>
        /// 整理素材 
        /// </summary>
        /// <param name="clipContent"></param>
        /// <param name="lstSplitTime"></param>
        public static void MediaFullSplit(AddClipContent clipContent, List<Tuple<int, int, string, string>> lstSplitTime)
        {
            // Sends the clip with its list of split entries, each a tuple of two ints and two
            // strings, in one request after pausing.
            Pause();
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MediaFullSplit",
                Data = new MediaFullSplitEntity
                {
                    ClipContent = clipContent,
                    SplitTimes = lstSplitTime
                }
            });
        }

        /// <summary>
        /// 批量分割主轨素材、文字、动画
        /// </summary>
        public static void BatchSplit(TimeLinePanel timeLinePanel, List<TimeLineItemControl> splitItems, int splitTime)
        {
            // Pause runs before the empty check, so an empty or null list still pauses the preview
            // and then returns without a request.
            Pause();
            List<AddClipContent> medias = new List<AddClipContent>();
            List<AddClipContent> texts = new List<AddClipContent>();
            List<AddClipContent> animations = new List<AddClipContent>();
            List<AudioClipContent> audios = new List<AudioClipContent>();
            if (splitItems == null || splitItems.Count == 0)
            {
                return;
            }
            // If any of the given items are selected only those are split; if none are selected,
            // every given item is split.
            var selectedItems = splitItems.Where(item => item.IsSelected);
            var selectSplitItems = (selectedItems != null && selectedItems.Any()) ? selectedItems : splitItems;
            // Media, audio, text and animation items go to their own lists; transitions and other
            // types are ignored.
            foreach (var timeLineItem in selectSplitItems.ToList())
            {
                if (timeLineItem.TimeLineItemType == TimeLineItemType.Media)
                {
                    // The tag is cast with as, so an item whose tag is of another type adds a null
                    // entry.
                    AddClipContent splitItem = timeLineItem.Tag as AddClipContent;
                    medias.Add(splitItem);
                }
                else if (timeLineItem.TimeLineItemType == TimeLineItemType.Audio)
                {
                    AudioClipContent splitItem = timeLineItem.Tag as AudioClipContent;
                    audios.Add(splitItem);
                }
                else if (timeLineItem.TimeLineItemType == TimeLineItemType.Text)
                {
                    AddClipContent splitItem = timeLineItem.Tag as AddClipContent;
                    texts.Add(splitItem);
                }
                else if (timeLineItem.TimeLineItemType == TimeLineItemType.Animaiton)
                {
                    AddClipContent splitItem = timeLineItem.Tag as AddClipContent;
                    animations.Add(splitItem);
                }
            }
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.BatchSplit",
                Data = new BatchSplitEntity
                {
                    Medias = medias,
                    Audios = audios,
                    Texts = texts,
                    Animations = animations,
                    SplitTime = splitTime
                }
            });
        }

        /// <summary>
        /// 切换正放/倒放
        /// </summary>
        /// <param name="mediaItem"></param>
        public static void SwitchMainClipReverse(MediaItem mediaItem)
        {
            // The preview is paused even when the item turns out to have no clip and the method
            // returns early.
            Pause();
            var item = mediaItem.Tag as AddClipContent;
            if (item == null)
            {
                return;
            }
            // The clip itself is the payload, without a wrapper entity.
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.SwitchMedisReverse",
                Data = item
            });
        }

        /// <summary>
        /// Speed is taken from the new model, while the reverse flag means whether reversal
        /// changes: src not reversed and dest reversed gives true, and both reversed gives false.
        /// Both models are sent too, so the bridge has the before and after state.
        /// </summary>
        public static void SetMedisSpeedReverse(AddClipContent clipContent,SpeedEditPropertiesModel srcModel, SpeedEditPropertiesModel destModel)
        {
            Pause();
            var speed = destModel.MediaSpeed;
            bool reverse = destModel.MediaIsReverse != srcModel.MediaIsReverse;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.SetMedisSpeedReverse",
                Data = new MedisSpeedReverseEntity
                {
                    ClipContent = clipContent,
                    Speed = speed,
                    Reverse = reverse,
                    SrcModel = srcModel,
                    DestModel = destModel
                }
            });
        }

        /// <summary>
        /// 主轨素材移动
        /// </summary>
        /// <param name="mediaItem"></param>
        /// <param name="toIndex"></param>
        public static void MediaMove(TimeLineItemControl mediaItem, int toIndex)
        {
            // toIndex is passed as given; this method does no range check or conversion between
            // child and media positions.
            Pause();
            var item = mediaItem.Tag as AddClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MediaMove",
                Data = new MediaMoveEntity
                {
                    ClipContent = item,
                    ToIndex = toIndex
                }
            });
        }

        /// <summary>
        /// 素材剪切
        /// </summary>
        /// <param name="mediaItem"></param>
        /// <param name="newIn"></param>
        /// <param name="newOut"></param>
        public static void MediaFullTrim(MediaItem mediaItem, int newIn, int newOut)
        {
            // newIn and newOut are sent as absolute values, unlike TrimMedia, which sends left and
            // right amounts.
            Pause();
            var item = mediaItem.Tag as AddClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MediaFullTrim",
                Data = new MediaFullTrimEntity
                {
                    ClipContent = item,
                    In = newIn,
                    Out = newOut
                }
            });
        }

        /// <summary>
        /// trimLeft and trimRight are forwarded as the amounts to trim from each end.
        /// </summary>
        public static void TrimMedia(MediaItem mediaItem, int trimLeft, int trimRight)
        {
            Pause();
            var item = mediaItem.Tag as AddClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.TrimMedia",
                Data = new MedisTrimEntity
                {
                    ClipContent = item,
                    TrimLeft = trimLeft,
                    TrimRight = trimRight
                }
            });
        }
        /// <summary>
        /// 设置静音
        /// </summary>
        /// <param name="mediaItem"></param>
        /// <param name="mute"></param>
        public static void ChangeMesiaMute(MediaItem mediaItem, bool mute)
        {
            // A clip whose raw file is not found is left unchanged and no request is sent; a null
            // tag skips this check and is still sent.
            Pause();
            var item = mediaItem.Tag as AddClipContent;
            if (item != null && item.RawModel.IsNotFound)
            {
                return;
            }
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.SetMedisMute",
                Data = new MedisMuteEntity
                {
                    ClipContent = item,
                    Mute = mute
                }
            });
        }
        /// <summary>
        /// 画面特效删除
        /// </summary>
        /// <param name="mediaItem"></param>
        public static void MedisVisualEffectDelete(MediaItem mediaItem)
        {
            // An empty ID list is sent for the visual effects to remove.
            Pause();
            var item = mediaItem.Tag as AddClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MedisVisualEffectDelete",
                Data = new MedisVisualEffectDeleteEntity()
                {
                    ClipContent = item,
                    VisualEffectIds = new List<string>()
                }
            });
        }
        /// <summary>
        /// 素材特效应用到所有
        /// </summary>
        /// <param name="timeLinePanel"></param>
        /// <param name="material"></param>
        /// <param name="toSelected"></param>
        public static void MediaEffectApplyAll(TimeLinePanel timeLinePanel, MaterialModel material, bool toSelected = false)
        {
            // With toSelected false, Medias stays null and goes to the bridge as null.
            Pause();
            List<AddClipContent> lstMedia = null;
            if (toSelected)
            {
                lstMedia = new List<AddClipContent>();
                // Only selected MediaItem children whose clip exists and is not missing are
                // collected; transitions and other children are skipped.
                foreach (var item in timeLinePanel.GetMediaPanel().Children)
                {
                    if (!(item is MediaItem mediaItem))
                    {
                        continue;
                    }
                    if (mediaItem.IsSelected)
                    {
                        var media = mediaItem.Tag as AddClipContent;
                        if (media != null && !media.RawModel.IsNotFound)
                        {
                            lstMedia.Add(media);
                        }
                    }
                }
                // When applying to the selection but nothing qualifies, no request is made at all.
                if (lstMedia.Count <= 0)
                {
                    return;
                }
            }

            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MediaEffectApplyAll",
                Data = new MediaEffectApplyAllEntity
                {
                    Material = material,
                    Medias = lstMedia
                }
            });
        }
        /// <summary>
        /// 素材特效删除
        /// </summary>
        /// <param name="mediaItem"></param>
        public static void MedisEffectDelete(MediaItem mediaItem)
        {
            // Only the clip is sent; the request identifies no specific effect.
            Pause();
            var item = mediaItem.Tag as AddClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MedisEffectDelete",
                Data = new MedisEffectDeleteEntity
                {
                    ClipContent = item
                }
            });
        }

        /// <summary>
        /// 素材动画删除
        /// </summary>
        /// <param name="mediaItem"></param>
        public static void MedisMotionDelete(MediaItem mediaItem)
        {
            // Only the clip is sent, as for the effect delete.
            Pause();
            var item = mediaItem.Tag as AddClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MedisMotionDelete",
                Data = new MedisMotionDeleteEntity
                {
                    ClipContent = item
                }
            });
        }

        /// <summary>
        /// 素材编辑裁剪
        /// </summary>
        /// <param name="mediaItem"></param>
        /// <param name="srcEditProperties"></param>
        /// <param name="desEditProperties"></param>
        public static void MedisCropEdit(MediaItem mediaItem, CropEditModel srcEditProperties, CropEditModel desEditProperties)
        {
            // Both the previous and the new crop models are sent, so the bridge receives the
            // change as a before and after pair.
            Pause();
            var item = mediaItem.Tag as AddClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MedisCropEdit",
                Data = new MedisCropEditEntity
                {
                    ClipContent = item,
                    SrcEditProperties = srcEditProperties,
                    DesEditProperties = desEditProperties
                }
            });
        }

        /// <summary>
        /// 素材裁剪删除
        /// </summary>
        /// <param name="mediaItem"></param>
        public static void MedisCropDelete(MediaItem mediaItem)
        {
            // The clip is the payload directly, like SwitchMainClipReverse.
            Pause();
            var item = mediaItem.Tag as AddClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MedisCropDelete",
                Data = item
            });
        }
        #endregion

        #region 音效素材
        /// <summary>
        /// The trim amounts are sent as left and right changes on an audio clip; the tag must be an
        /// AudioClipContent or null is sent.
        /// </summary>
        public static void AudioTrim(TimeLineItemControl timeLineItem,int trimLeft,int trimRight)
        {
            Pause();
            var item = timeLineItem.Tag as AudioClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.AudioTrim",
                Data = new AudioTrimEntity
                {
                    AudioClipContent = item,
                    LeftChanged = trimLeft,
                    RightChanged = trimRight,
                }
            });
        }


        /// <summary>
        /// toTime is the new begin time; the track is not changed here.
        /// </summary>
        public static void AudioMove(TimeLineItemControl timeLineItem, int toTime)
        {
            Pause();
            var item = timeLineItem.Tag as AudioClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.AudioMove",
                Data =new AudioMoveEntity
                {
                    AudioClipContent=item,
                    BeginTime=toTime
                }
            });
        }

        /// <summary>
        /// Unlike SetMedisSpeedReverse, the caller passes the reverse flag directly, defaulting to
        /// false.
        /// </summary>
        public static void SetAudioSpeedReverse(TimeLineItemControl vItem, double speed, bool reverse = false)
        {
            Pause();
            var item = vItem.Tag as AudioClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.SetAudioSpeedReverse",
                Data = new AudioSpeedReverseEntity
                {
                    ClipContent = item,
                    Speed = speed,
                    Reverse = reverse
                }
            });
        }
        #endregion

        #region 动画条
        /// <summary>
        /// Uses the same trim entity as TextTrim, only the Path differs.
        /// </summary>
        public static void AnimationTrim(TimeLineItemControl timeLineItem, int trimLeft, int trimRight)
        {
            Pause();
            var item = timeLineItem.Tag as AddClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.AnimationTrim",
                Data = new AnimationTextTrimEntity
                {
                    ClipContent = item,
                    LeftChanged = trimLeft,
                    RightChanged = trimRight,
                }
            });
        }


        /// <summary>
        /// Both the new time and the destination track ID are sent, so a move can change track as
        /// well as time.
        /// </summary>
        public static void AnimationMove(TimeLineItemControl timeLineItem, int toTime, string trackId)
        {
            Pause();
            var item = timeLineItem.Tag as AddClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.AnimationMove",
                Data = new AnimationTextMoveEntity
                {
                    ClipContent = item,
                    DestTime = toTime,
                    DesTrackId = trackId,
                }
            });
        }
        #endregion

        #region 文字
        /// <summary>
        /// Same shape as AnimationTrim; the Path selects text handling on the bridge side.
        /// </summary>
        public static void TextTrim(TimeLineItemControl timeLineItem, int trimLeft, int trimRight)
        {
            Pause();
            var item = timeLineItem.Tag as AddClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.TextTrim",
                Data = new AnimationTextTrimEntity
                {
                    ClipContent = item,
                    LeftChanged = trimLeft,
                    RightChanged = trimRight,
                }
            });
        }

        /// <summary>
        /// Same payload as AnimationMove, with the text move Path.
        /// </summary>
        public static void TextMove(TimeLineItemControl timeLineItem, int toTime, string trackId)
        {
            Pause();
            var item = timeLineItem.Tag as AddClipContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.TextMove",
                Data = new AnimationTextMoveEntity
                {
                    ClipContent = item,
                    DestTime = toTime,
                    DesTrackId = trackId,
                }
            });
        }
        #endregion

        #region 转场
        /// <summary>
        /// toIndex is forwarded unchanged with the transition's content.
        /// </summary>
        public static void TransitionMove(TimeLineItemControl timeLineItem, int toIndex)
        {
            Pause();
            var item = timeLineItem.Tag as AddTransitionContent;
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.TransitionMove",
                Data = new TransitionMoveEntity
                {
                    TransitionContent = item,
                    ToIndex = toIndex
                }
            });
        }
        /// <summary>
        /// 转场应用到所有
        /// </summary>
        /// <param name="timeLinePanel"></param>
        /// <param name="material"></param>
        /// <param name="toSelected"></param>
        public static void TransitionApplyAll(TimeLinePanel timeLinePanel, MaterialModel material, bool toSelected = false)
        {
            // Collects selected, non-missing media as MediaEffectApplyAll does, but sends the
            // request even when none qualify, passing an empty list.
            Pause();
            List<AddClipContent> lstMedia = null;
            if (toSelected)
            {
                lstMedia = new List<AddClipContent>();
                foreach (var item in timeLinePanel.GetMediaPanel().Children)
                {
                    if (!(item is MediaItem mediaItem))
                    {
                        continue;
                    }
                    if (mediaItem.IsSelected)
                    {
                        var media = mediaItem.Tag as AddClipContent;
                        if (media != null && !media.RawModel.IsNotFound)
                        {
                            lstMedia.Add(media);
                        }
                    }
                }
            }
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.TransitionApplyAll",
                Data = new TransitionApplyAllEntity
                {
                    Material = material,
                    Medias = lstMedia
                }
            });
        }
        #endregion

        #region 空轨道
        /// <summary>
        /// The request is placed in the pause completion callback, so the track is added only when
        /// the pause handling calls execFinish, and not directly from this method.
        /// </summary>
        public static void AddEmptyTrack()
        {
            Pause(true, () =>
            {
                Entry.Instance.CallApi(new RequestEntity
                {
                    Path = "Project.AddEmptyTrack"
                });
            });
           
        }

        /// <summary>
        /// Same ordering as AddEmptyTrack: the delete request runs inside the pause completion
        /// callback.
        /// </summary>
        public static void DeleteEmptyTrack()
        {
            Pause(true, () =>
            {
                Entry.Instance.CallApi(new RequestEntity
                {
                    Path = "Project.DeleteEmptyTrack"
                });
            });
        }
        #endregion

        #region 文件
        /// <summary>
        /// 新建工程
        /// </summary>
        /// <param name="ratioModel"></param>
        public static bool CreateProject(AspectRatioModel ratioModel)
        {
            // Returns the bridge's boolean result; Data must be a boxed bool or the unbox throws.
            Pause();
            var responseEntity = Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.CreateProject",
                Data = ratioModel
            });
            return (bool)responseEntity.Data;
        }

        /// <summary>
        /// 从本地恢复工程
        /// </summary>
        /// <param name="projectFile"></param>
        /// <returns></returns>
        public static async Task<ResponseEntity> RestoreProject(string projectFile,bool isAutoSave)
        {
            // Pause is synchronous and finishes before the asynchronous restore starts; the whole
            // response is returned, not just Data.
            Pause();
            return await Entry.Instance.CallApiAsync(
                new RequestEntity
                {
                    Path = "Project.RestoreProject",
                    Data = Tuple.Create(projectFile,isAutoSave)
                }
            );
        }

        /// <summary>
        /// 判断是否为新建工程
        /// </summary>
        /// <returns></returns>
        public static bool IsNewProject()
        {
            // No pause here: the call only reads project state.
            var responseEntity = Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.IsNewProject"
            });
            return (bool)responseEntity.Data;
        }

        /// <summary>
        /// 判断项目工程是否发生改变
        /// </summary>
        /// <returns></returns>
        public static bool ProjectChanged()
        {
            // Read-only query, so no pause is needed before it.
            var responseEntity = Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.ProjectChanged"
            });
            return (bool)responseEntity.Data;
        }

        /// <summary>
        /// 保存工程
        /// </summary>
        /// <param name="savePath"></param>
        /// <param name="isSaveAs"></param>
        public static bool SaveProject(string savePath ="",bool isSaveAs=false)
        {
            // IsSaveAs is set on the request itself, while Data carries the path, empty by
            // default.
            Pause();
            var responseEntity = Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.SaveProject",
                IsSaveAs=isSaveAs,
                Data=savePath
            });
            return(bool)responseEntity.Data;
        }
        #endregion

        #region 编辑栏跟视频控制器联动
        /// <summary>
        /// 通知选中的素材
        /// </summary>
        public static void SelectedClipContent(int currentPoint, List<ITimeLineItem> selectionElementList, List<ITimeLineItem> editElementList, bool updateProperties)
        {
            // Sends the current frame with both the selection list and the edit list;
            // updateProperties is required here but optional in UpdatePreviewEdit.
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "ModulesStatus.SelectedClipContent",
                Data = new SelectedClipContentEntity
                {
                    CurrentPoint = currentPoint,
                    SelectionElementList = selectionElementList,
                    EditElementList = editElementList,
                    UpdateProperties = updateProperties
                }
            });
        }

        /// <summary>
        /// Logs the frame to the console before sending the same payload shape as
        /// SelectedClipContent to a different Path.
        /// </summary>
        public static void UpdatePreviewEdit(int currentPoint, List<ITimeLineItem> selectionElementList, List<ITimeLineItem> editElementList, bool updateProperties = false)
        {
            Console.WriteLine($"UpdatePreviewEdit  currentPoint={currentPoint}");
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "ModulesStatus.UpdatePreviewEdit",
                Data = new UpdatePreviewEditEntity
                {
                    CurrentPoint = currentPoint,
                    SelectionElementList = selectionElementList,
                    EditElementList = editElementList,
                    UpdateProperties = updateProperties
                }
            });
        }
        #endregion

        #region 撤销/恢复
        /// <summary>
        /// Read-only query, no pause; the result must come back as a boxed bool.
        /// </summary>
        public static bool CanUndo()
        {
            var responseEntity = Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.CanUndo"
            });
            return (bool)responseEntity.Data;
        }

        /// <summary>
        /// Same as CanUndo for the redo side.
        /// </summary>
        public static bool CanRedo()
        {
            var responseEntity = Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.CanRedo"
            });
            return (bool)responseEntity.Data;
        }
        /// <summary>
        /// Undo and Redo send no payload and do not pause the preview first.
        /// </summary>
        public static void Undo()
        {
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.Undo"
            });
        }

        /// <summary>
        /// Mirror of Undo; callers can check CanRedo first, since this method does not.
        /// </summary>
        public static void Redo()
        {
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.Redo"
            });
        }
        #endregion
    }
}
