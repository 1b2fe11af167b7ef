// Stand-in for the editor's project engine, the module behind the bridge paths "Project.*".
// It holds the project model, carries out each edit the timeline sends through ApiClient, raises the
// ProjectOperEntity events the timeline applies, keeps undo/redo as whole-model snapshots and saves/restores
// the project as a JSON file (.mmm). No rendering; no WPF types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MovieMaker.Bridge.Models;
using MovieMaker.Common.Extensions;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.Model.RatioModel;
using MovieMaker.Stubs.Preview;
using MovieMaker.UICommon.Unitity.Speed;
using Newtonsoft.Json;

namespace MovieMaker.Stubs.Project
{
    public class ProjectModule
    {
        /// <summary>
        /// The project as saved to the .mmm file and kept in the undo snapshots.
        /// </summary>
        public class ProjectData
        {
            public AspectRatioModel AspectRatio { get; set; }
            public List<AddClipContent> Clips { get; set; } = new List<AddClipContent>();
            public List<AddTransitionContent> Transitions { get; set; } = new List<AddTransitionContent>();
            public List<AudioClipContent> Audios { get; set; } = new List<AudioClipContent>();
            /// <summary>
            /// Bottom first; list index i is TrackLevel i+1.
            /// </summary>
            public List<AddTrackContent> Tracks { get; set; } = new List<AddTrackContent>();
            public List<AddClipContent> Texts { get; set; } = new List<AddClipContent>();
            public int TrackCounter { get; set; }
        }

        private const int MAX_TEXT_TRACK = 9;
        private const int MAX_PICTURE_LENGTH = 750;
        // SeekTime of a posted event that is set to the play head when the events are raised
        private const int SEEK_TO_PLAY_HEAD = int.MinValue;

        private readonly PreviewModule m_preview;
        private readonly Dictionary<string, Func<object, bool>> operations;
        private readonly List<Action<ProjectOperEntity>> subscribers = new List<Action<ProjectOperEntity>>();
        private readonly Stack<string> undoSnapshots = new Stack<string>();
        private readonly Stack<string> redoSnapshots = new Stack<string>();
        private List<ProjectOperEntity> pendingEvents = new List<ProjectOperEntity>();
        private ProjectData project = new ProjectData();
        private string projectPath;
        private bool isChanged;
        // The timeline's selection at the end of the batch, set when an item leaves the screen; null leaves the selection as it is
        private ProjectOperSelection selectionAfter;

        public ProjectModule(PreviewModule preview)
        {
            m_preview = preview;
            m_preview.GetLength = () => Length;
            operations = new Dictionary<string, Func<object, bool>>
            {
                ["MaterialAddFromMaterial"] = d => AddMaterials((BatchMaterialAddEntity)d),
                ["BatchPasteClips"] = d => Paste((BatchPasteClipEntity)d),
                ["MaterialBatchDelete"] = d => Delete((MaterialBatchDeleteEntity)d),
                ["MediaFullSplit"] = d => FullSplit((MediaFullSplitEntity)d),
                ["BatchSplit"] = d => BatchSplit((BatchSplitEntity)d),
                ["SwitchMedisReverse"] = d => Reverse((AddClipContent)d),
                ["SetMedisSpeedReverse"] = d => MediaSpeed((MedisSpeedReverseEntity)d),
                ["MediaMove"] = d => MediaMove((MediaMoveEntity)d),
                ["TrimMedia"] = d => Trim(((MedisTrimEntity)d).ClipContent, c => ParseFrame(c.In) + ((MedisTrimEntity)d).TrimLeft, c => ParseFrame(c.Out) + ((MedisTrimEntity)d).TrimRight),
                ["MediaFullTrim"] = d => Trim(((MediaFullTrimEntity)d).ClipContent, c => ((MediaFullTrimEntity)d).In, c => ((MediaFullTrimEntity)d).Out),
                ["SetMedisMute"] = d => Mute((MedisMuteEntity)d),
                ["MedisEffectDelete"] = d => RemoveEffect(((MedisEffectDeleteEntity)d).ClipContent, MaterialType.FadeTransition, ProjectOperStatus.MedisEffectChange),
                ["MedisMotionDelete"] = d => RemoveEffect(((MedisMotionDeleteEntity)d).ClipContent, MaterialType.Rolling, ProjectOperStatus.MedisMotionChange),
                ["MedisVisualEffectDelete"] = d => RemoveEffect(((MedisVisualEffectDeleteEntity)d).ClipContent, MaterialType.VisualFilter, ProjectOperStatus.AfterMedisVisualEffectChange),
                ["MediaEffectApplyAll"] = d => EffectApplyAll((MediaEffectApplyAllEntity)d),
                ["AudioTrim"] = d => AudioTrim((AudioTrimEntity)d),
                ["AudioMove"] = d => AudioMove((AudioMoveEntity)d),
                ["SetAudioSpeedReverse"] = d => AudioSpeed((AudioSpeedReverseEntity)d),
                ["TextTrim"] = d => TextTrim((AnimationTextTrimEntity)d),
                ["AnimationTrim"] = d => TextTrim((AnimationTextTrimEntity)d),
                ["TextMove"] = d => TextMove((AnimationTextMoveEntity)d),
                ["AnimationMove"] = d => TextMove((AnimationTextMoveEntity)d),
                ["TransitionMove"] = d => TransitionMove((TransitionMoveEntity)d),
                ["TransitionApplyAll"] = d => TransitionApplyAll((TransitionApplyAllEntity)d),
                ["AddEmptyTrack"] = d => project.Tracks.Count < MAX_TEXT_TRACK && NewTrack() != null,
                ["DeleteEmptyTrack"] = d => DeleteEmptyTrack(),
            };
        }

        /// <summary>
        /// The project length in frames (0 when empty); kept up to date by Commit.
        /// </summary>
        public int Length { get; private set; }

        private List<AddClipContent> Clips => project.Clips;

        private static int MinClipLength => Math.Max(TimeConverter.GetMinFPS(), 1);

        public ResponseEntity Handle(string method, RequestEntity request)
        {
            object data = request.Data;
            switch (method)
            {
                case "SetProjectOperEvent":
                    subscribers.Add(((ProjectOperEventEntity)data).OnProjectOperEvent);
                    return Reply(null);
                case "GetProjectTotalTime":
                    return Reply(Length > 0 ? TimeConverter.GetOut(Length) : 0);
                case "IsNewProject":
                    return Reply(projectPath == null);
                case "ProjectChanged":
                    return Reply(isChanged);
                case "CanUndo":
                    return Reply(undoSnapshots.Count > 0);
                case "CanRedo":
                    return Reply(redoSnapshots.Count > 0);
                case "Undo":
                    Step(undoSnapshots, redoSnapshots);
                    return Reply(null);
                case "Redo":
                    Step(redoSnapshots, undoSnapshots);
                    return Reply(null);
                case "SaveProject":
                    return Reply(Save(data as string));
                case "CreateProject":
                    Load(new ProjectData { AspectRatio = (AspectRatioModel)data }, null, false);
                    Post(ProjectOperStatus.CleanStoryTimeline);
                    Post(ProjectOperStatus.AfterChangeAspectRatio).AspectRatio = project.AspectRatio;
                    Post(ProjectOperStatus.AfterCreateProject);
                    Flush();
                    return Reply(true);
                case "RestoreProject":
                    return Restore((Tuple<string, bool>)data);
            }
            if (!operations.TryGetValue(method, out var op))
            {
                return new ResponseEntity { Code = 0, Msg = "Unknown path Project." + method };
            }
            string before = Snapshot();
            pendingEvents = new List<ProjectOperEntity>();
            selectionAfter = null;
            if (op(data))
            {
                if (selectionAfter != null)
                {
                    Post(ProjectOperStatus.SetSelection).Selection = selectionAfter;
                }
                Commit();
                undoSnapshots.Push(before);
                redoSnapshots.Clear();
                isChanged = true;
                Flush();
            }
            return Reply(null);
        }

        #region Events
        private static ResponseEntity Reply(object data)
        {
            return new ResponseEntity { Code = 1, Data = data };
        }

        private static ProjectOperEntity Make(ProjectOperStatus status, AddClipContent clip = null, object tag = null)
        {
            return new ProjectOperEntity { Status = status, ClipContent = clip, Tag = tag };
        }

        private ProjectOperEntity Post(ProjectOperStatus status, AddClipContent clip = null, object tag = null)
        {
            var e = Make(status, clip, tag);
            e.SeekTime = SEEK_TO_PLAY_HEAD;
            pendingEvents.Add(e);
            return e;
        }

        private void PostAudio(ProjectOperStatus status, AudioClipContent audio)
        {
            Post(status).AudioClipContent = audio;
        }

        private static ProjectOperEntity MakeTransAdd(ProjectOperStatus status, AddTransitionContent t)
        {
            string thumb = t.RawModel?.ThumImagePath;
            var e = Make(status, null, string.IsNullOrEmpty(thumb) ? "transition" : thumb);
            e.TransitionContent = t;
            return e;
        }

        private void PostTransAdd(AddTransitionContent t)
        {
            if (t != null)
            {
                var e = MakeTransAdd(ProjectOperStatus.TransitionAdd, t);
                e.SeekTime = SEEK_TO_PLAY_HEAD;
                pendingEvents.Add(e);
            }
        }

        /// <summary>
        /// Posts TransitionDelete for each removed transition: the timeline gives its frames back to the clips and empties its slot.
        /// </summary>
        private void PostTransitionDeletes(IEnumerable<AddTransitionContent> removed)
        {
            foreach (var t in removed)
            {
                Post(ProjectOperStatus.TransitionDelete).TransitionContent = t;
                Reselect();
            }
        }

        /// <summary>
        /// The selection the timeline is given at the end of the batch, so that no item that left the screen stays selected.
        /// </summary>
        private ProjectOperSelection Reselect()
        {
            return selectionAfter = selectionAfter ?? new ProjectOperSelection { UpdateSelectionEdit = true };
        }

        /// <summary>
        /// Raises the posted events, after the model is updated, with the play head and the length filled in.
        /// </summary>
        private void Flush()
        {
            var events = pendingEvents;
            pendingEvents = new List<ProjectOperEntity>();
            foreach (var e in events)
            {
                if (e.SeekTime == SEEK_TO_PLAY_HEAD)
                {
                    e.SeekTime = m_preview.Frame;
                }
                e.TotalTime = Length;
                foreach (var subscriber in subscribers.ToList())
                {
                    subscriber(e);
                }
            }
            // The player reports the changed project as the real one does; the play line takes TotalFrame (read by the save prompt) only from another source.
            m_preview.Handle("SeekMainPreview", new RequestEntity { Data = new PreviewSeekRequestEntity { Source = "Project", Frame = events.Count > 0 ? events[events.Count - 1].SeekTime : m_preview.Frame } });
        }
        #endregion

        #region Model helpers
        private static int ParseFrame(string value) => int.Parse(value);

        private static string FrameText(int value) => value.ToString();

        private static string NewId() => Guid.NewGuid().ToString();

        private static int ClipLength(AddClipContent c) => TimeConverter.GetFPSLength(ParseFrame(c.Out) - ParseFrame(c.In));

        private static bool IsPicture(AddClipContent c) => c.RawModel?.Category == MediaType.Pictures;

        /// <summary>
        /// A clip is sized and warped as a video only when its source is a video of known length, not a picture or a title.
        /// </summary>
        private static bool IsVideo(MaterialModel raw) => raw.Category != MediaType.Pictures && string.IsNullOrEmpty(raw.TextType) && raw.FpsLength > 0;

        private static bool IsAnimation(AddClipContent c) => c.RawModel?._Type == MaterialType.FrameAnimation;

        private static void Place(AddClipContent c, int begin, int length)
        {
            c.BeginTime = begin;
            c.Duration = length;
            c.EndTime = begin + TimeConverter.GetOut(length);
            c.BlankLength = FrameText(begin);
        }

        private static T FindById<T>(List<T> list, Func<T, string> id, T item) where T : class
        {
            return item == null ? null : list.FirstOrDefault(x => id(x) == id(item));
        }

        private AddClipContent FindClip(AddClipContent c) => FindById(Clips, x => x.ID, c);

        private AudioClipContent FindAudio(AudioClipContent a) => FindById(project.Audios, x => x.ClipData?.ID, a);

        private AddClipContent FindText(AddClipContent c) => FindById(project.Texts, x => x.ID, c);

        private AddTransitionContent TransAfter(AddClipContent a) => project.Transitions.FirstOrDefault(t => t.ClipAID == a.ID);

        /// <summary>
        /// Renumbers the clips, lays out the main track, sorts the audio, and updates the project length and the play head.
        /// </summary>
        private void Commit()
        {
            int time = 0;
            for (int i = 0; i < Clips.Count; i++)
            {
                int length = ClipLength(Clips[i]);
                Clips[i].Index = i;
                Place(Clips[i], time, length);
                time += length;
            }
            int end = time;
            project.Audios = project.Audios.OrderBy(a => a.ClipData.BeginTime).ToList();
            for (int i = 0; i < project.Audios.Count; i++)
            {
                var c = project.Audios[i].ClipData;
                c.Index = i;
                Place(c, c.BeginTime, ClipLength(c));
                end = Math.Max(end, c.BeginTime + c.Duration);
            }
            foreach (var c in project.Texts)
            {
                c.In = "0";
                c.Out = FrameText(TimeConverter.GetOut(c.Duration));
                Place(c, c.BeginTime, c.Duration);
                end = Math.Max(end, c.BeginTime + c.Duration);
            }
            Length = end;
            m_preview.Frame = Math.Max(0, Math.Min(m_preview.Frame, end - 1));
        }

        private static AddClipContent NewClip(MaterialModel material)
        {
            var raw = material.DeepCopyByBinary();
            bool video = IsVideo(raw);
            int clipIn = video ? raw.In : 0;
            int length = video ? raw.FpsLength - raw.In
                : Math.Min(raw.FpsLength > 0 ? raw.FpsLength : TimeConverter.ConverterToFrame(5), MAX_PICTURE_LENGTH);
            return new AddClipContent
            {
                ID = NewId(),
                RawModel = raw,
                In = FrameText(clipIn),
                Out = FrameText(clipIn + length - 1),
                BlankLength = "0",
                Resource = string.IsNullOrEmpty(raw.SourceFileAddress) ? raw.PreviewPath ?? string.Empty : raw.SourceFileAddress,
                MltService = "avformat",
                Type = string.Empty,
                TrackID = string.Empty,
            };
        }

        private static bool Overlaps(IEnumerable<AddClipContent> clips, int begin, int length, string exceptId)
        {
            return clips.Any(x => x.ID != exceptId && begin < x.BeginTime + x.Duration && x.BeginTime < begin + length);
        }

        private bool TextOverlaps(string trackId, int begin, int length, string exceptId)
        {
            return Overlaps(project.Texts.Where(x => x.TrackID == trackId), begin, length, exceptId);
        }

        private IEnumerable<AddClipContent> AudioClips => project.Audios.Select(a => a.ClipData);

        /// <summary>
        /// Places an audio clip at cursor or after the clip covering it, cut at the next clip's start.
        /// </summary>
        private bool PlaceAudio(AddClipContent c, ref int cursor)
        {
            int start = Math.Max(0, cursor);
            AddClipContent cover;
            while ((cover = AudioClips.FirstOrDefault(x => x.BeginTime <= start && start < x.BeginTime + x.Duration)) != null)
            {
                start = cover.BeginTime + cover.Duration;
            }
            int next = AudioClips.Select(x => x.BeginTime).Where(b => b > start).DefaultIfEmpty(int.MaxValue).Min();
            int length = Math.Min(ClipLength(c), next - start);
            if (length <= MinClipLength)
            {
                return false;
            }
            c.Out = FrameText(ParseFrame(c.In) + length - 1);
            Place(c, start, length);
            cursor = start + length;
            return true;
        }

        private AddTrackContent NewTrack()
        {
            var track = new AddTrackContent { ID = "Track" + (++project.TrackCounter) };
            project.Tracks.Add(track);
            Post(ProjectOperStatus.TrackAdd).TrackContent = track;
            Post(ProjectOperStatus.AfterTrackAdd);
            return track;
        }
        #endregion

        #region Transitions, speed, effects
        /// <summary>
        /// Frames of a clip still free for transitions: its length less the shortest clip length and the transitions on it (except one).
        /// </summary>
        private int FreeFrames(AddClipContent c, AddTransitionContent except)
        {
            int used = project.Transitions.Where(t => t != except && t.ClipBID == c.ID).Sum(t => ParseFrame(t.Out))
                + project.Transitions.Where(t => t != except && t.ClipAID == c.ID).Sum(t => ParseFrame(t.In));
            return ClipLength(c) - MinClipLength - used;
        }

        /// <summary>
        /// Removes the transitions whose clips are gone, no longer neighbours, or too short for them.
        /// </summary>
        private List<AddTransitionContent> Prune()
        {
            var removed = new List<AddTransitionContent>();
            foreach (var t in project.Transitions.ToList())
            {
                int a = Clips.FindIndex(c => c.ID == t.ClipAID);
                if (a < 0 || a + 1 >= Clips.Count || Clips[a + 1].ID != t.ClipBID
                    || ParseFrame(t.In) > FreeFrames(Clips[a], t) || ParseFrame(t.Out) > FreeFrames(Clips[a + 1], t))
                {
                    project.Transitions.Remove(t);
                    removed.Add(t);
                }
            }
            return removed;
        }

        /// <summary>
        /// Creates a transition between a and b, shortened to fit; null if nothing fits.
        /// </summary>
        private AddTransitionContent MakeTrans(MaterialModel raw, TransitionType type, AddClipContent a, AddClipContent b, int transIn, int transOut)
        {
            transIn = Math.Min(transIn, FreeFrames(a, null));
            transOut = Math.Min(transOut, FreeFrames(b, null));
            if (transIn < 0 || transOut < 0 || transIn + transOut <= 0)
            {
                return null;
            }
            var t = new AddTransitionContent
            {
                ID = NewId(),
                RawModel = raw.DeepCopyByBinary(),
                ClipAID = a.ID,
                ClipBID = b.ID,
                In = FrameText(transIn),
                Out = FrameText(transOut),
                TransitionType = type,
                Duration = TimeConverter.ConverterToTime(transIn + transOut),
            };
            project.Transitions.Add(t);
            return t;
        }

        private AddTransitionContent NewTrans(MaterialModel material, AddClipContent a, AddClipContent b)
        {
            int length = material.FpsLength > 0 ? material.FpsLength : TimeConverter.ConverterToFrame(1);
            return MakeTrans(material, TransitionType.Between, a, b, length / 2, length - length / 2);
        }

        /// <summary>
        /// Re-creates a broken transition on a new pair, if it was broken and the pair exists.
        /// </summary>
        private void Remake(AddTransitionContent old, List<AddTransitionContent> broken, AddClipContent a, AddClipContent b)
        {
            if (old != null && b != null && broken.Contains(old))
            {
                PostTransAdd(MakeTrans(old.RawModel, old.TransitionType, a, b, ParseFrame(old.In), ParseFrame(old.Out)));
            }
        }

        /// <summary>
        /// Reads the speed, the reverse flag and the file from a "[-]speed:path" resource, as the timeline does.
        /// </summary>
        private static double SpeedOf(AddClipContent c, out bool reverse, out string path)
        {
            path = c.Resource ?? string.Empty;
            reverse = false;
            if (c.MltService != "timewarp")
            {
                return 1;
            }
            reverse = SpeedUtil.GetIsReverse(path);
            double speed = SpeedUtil.GetSpeedValue(path);
            path = path.Substring(path.IndexOf(':') + 1);
            return speed;
        }

        /// <summary>
        /// Warped source length at the given speed.
        /// </summary>
        private static int SourceLength(AddClipContent c, double speed)
        {
            return c.RawModel.FpsLength > 0 ? (int)Math.Floor(c.RawModel.FpsLength / speed) : int.MaxValue / 2;
        }

        /// <summary>
        /// Applies a speed and reverse state; maxLength caps the length. False if nothing changes, the source length is unknown, or it does not fit.
        /// </summary>
        private static bool SetSpeed(AddClipContent c, double speed, bool reverse, int maxLength)
        {
            double oldSpeed = SpeedOf(c, out bool oldReverse, out string path);
            if ((speed == oldSpeed && reverse == oldReverse) || c.RawModel.FpsLength <= 0)
            {
                return false;
            }
            int sourceLength = SourceLength(c, speed);
            int clipIn = ParseFrame(c.In);
            int length = ClipLength(c);
            if (speed != oldSpeed)
            {
                clipIn = (int)Math.Floor(clipIn * oldSpeed / speed);
                length = Math.Max((int)Math.Round(length * oldSpeed / speed), MinClipLength + 1);
            }
            length = Math.Min(Math.Min(length, sourceLength), maxLength);
            if (length <= MinClipLength)
            {
                return false;
            }
            clipIn = Math.Max(0, Math.Min(clipIn, sourceLength - length));
            int clipOut = clipIn + length - 1;
            if (reverse != oldReverse)
            {
                int mirroredIn = sourceLength - 1 - clipOut;
                clipOut = sourceLength - 1 - clipIn;
                clipIn = mirroredIn;
            }
            bool warp = speed != 1 || reverse;
            c.In = FrameText(clipIn);
            c.Out = FrameText(clipOut);
            c.MltService = warp ? "timewarp" : "avformat";
            c.Resource = warp ? (reverse ? "-" : string.Empty) + speed + ":" + path : path;
            return true;
        }

        /// <summary>
        /// Adds or replaces the clip's effect of one kind and posts the badge event.
        /// </summary>
        private AddClipContent SetEffect(MaterialModel material, int index, MaterialType kind, ProjectOperStatus status)
        {
            if (material == null || index < 0 || index >= Clips.Count)
            {
                return null;
            }
            var clip = Clips[index];
            var raw = material.DeepCopyByBinary();
            raw._Type = kind;
            clip.EffectIds.RemoveAll(f => f.RawModel?._Type == kind);
            clip.EffectIds.Add(new AddFilterContent { ID = NewId(), RawModel = raw });
            Post(status, clip, status == ProjectOperStatus.AfterMedisVisualEffectChange ? null : true);
            return clip;
        }
        #endregion

        #region Adding, pasting, deleting
        private bool AddMaterials(BatchMaterialAddEntity e)
        {
            int oldLength = Length;
            bool added = false;
            var effectTarget = SetEffect(e.Effect?.Material, e.Effect?.Index ?? -1, MaterialType.FadeTransition, ProjectOperStatus.MedisEffectChange);
            effectTarget = SetEffect(e.Motion?.Material, e.Motion?.Index ?? -1, MaterialType.Rolling, ProjectOperStatus.MedisMotionChange) ?? effectTarget;
            effectTarget = SetEffect(e.VisualEffects?.Material, e.VisualEffects?.Index ?? -1, MaterialType.VisualFilter, ProjectOperStatus.AfterMedisVisualEffectChange) ?? effectTarget;

            if (e.Trans?.Material != null && e.Trans.Index >= 0 && e.Trans.Index + 1 < Clips.Count)
            {
                var old = TransAfter(Clips[e.Trans.Index]);
                if (old != null)
                {
                    project.Transitions.Remove(old);
                    PostTransitionDeletes(new[] { old });
                }
                var t = NewTrans(e.Trans.Material, Clips[e.Trans.Index], Clips[e.Trans.Index + 1]);
                PostTransAdd(t);
                added |= old != null || t != null;
            }

            if (e.Media?.Materials?.Count > 0)
            {
                var inserted = new List<AddClipContent>();
                for (int j = 0; j < e.Media.Materials.Count; j++)
                {
                    var material = e.Media.Materials[j];
                    int at = string.IsNullOrEmpty(material.TextType) ? e.Media.Index : e.Media.TitleIndex;
                    var clip = NewClip(material);
                    Clips.Insert(at < 0 ? Clips.Count : Math.Min(at + j, Clips.Count), clip);
                    inserted.Add(clip);
                }
                PostInserted(inserted);
                added = true;
            }

            if (e.Audio?.Materials != null)
            {
                int cursor = e.Audio.StartTime;
                var placed = new List<AudioClipContent>();
                foreach (var material in e.Audio.Materials)
                {
                    var audio = new AudioClipContent { ClipData = NewClip(material) };
                    if (PlaceAudio(audio.ClipData, ref cursor))
                    {
                        project.Audios.Add(audio);
                        placed.Add(audio);
                    }
                }
                placed.OrderBy(a => a.ClipData.BeginTime).ToList().ForEach(a => PostAudio(ProjectOperStatus.AudioAddedEvent, a));
                added |= placed.Count > 0;
            }

            if (e.Animation != null)
            {
                added |= AddText(e.Animation.Material, e.Animation.StartTime, e.Animation.TrackLevel, e.Animation.Duration, MaterialType.FrameAnimation);
            }
            if (e.Text != null)
            {
                added |= AddText(e.Text.Material, e.Text.StartTime, e.Text.TrackLevel, e.Text.Duration, MaterialType.AddText);
            }

            if (!added && effectTarget == null)
            {
                return false;
            }
            Commit();
            var close = Post(ProjectOperStatus.AfterBatchMaterialAdd, null, added || Length != oldLength);
            if (effectTarget != null)
            {
                close.RefreshProperty = RefreshUIProperty.Update;
                close.ClipContent = effectTarget;
            }
            return true;
        }

        /// <summary>
        /// After clips were inserted into the main track: removes the transitions that no longer fit, then posts MedisAdd in ascending Index.
        /// </summary>
        private void PostInserted(List<AddClipContent> inserted)
        {
            PostTransitionDeletes(Prune());
            foreach (var clip in Clips.Where(inserted.Contains))
            {
                Post(ProjectOperStatus.MedisAdd, clip);
            }
        }

        private bool AddText(MaterialModel material, int start, int trackLevel, int duration, MaterialType kind)
        {
            if (material == null || duration <= MinClipLength || start < 0)
            {
                return false;
            }
            var track = trackLevel >= 1 && trackLevel <= project.Tracks.Count ? project.Tracks[trackLevel - 1] : null;
            if (track == null ? project.Tracks.Count >= MAX_TEXT_TRACK : TextOverlaps(track.ID, start, duration, null))
            {
                return false;
            }
            track = track ?? NewTrack();
            var clip = NewClip(material);
            clip.RawModel._Type = kind;
            clip.TrackID = track.ID;
            Place(clip, start, duration);
            project.Texts.Add(clip);
            Post(kind == MaterialType.FrameAnimation ? ProjectOperStatus.AddTextAnimation : ProjectOperStatus.AddText, clip);
            return true;
        }

        private bool Paste(BatchPasteClipEntity e)
        {
            var copies = (e.Clips ?? new List<AddClipContent>()).Select(source =>
            {
                var copy = source.DeepCopyByBinary();
                copy.ID = NewId();
                copy.EffectIds.ForEach(f => f.ID = NewId());
                return Tuple.Create(source, copy);
            }).ToList();

            int at = e.IndexMedia < 0 ? Clips.Count : Math.Min(e.IndexMedia, Clips.Count);
            var main = copies.Where(p => string.IsNullOrEmpty(p.Item1.TrackID)).Select(p => p.Item2).ToList();
            main.ForEach(c => Clips.Insert(at++, c));
            PostInserted(main);
            bool pasted = main.Count > 0;

            foreach (var pair in copies.Where(p => !string.IsNullOrEmpty(p.Item1.TrackID)))
            {
                var clip = pair.Item2;
                Func<string, bool> free = id => project.Tracks.Any(t => t.ID == id) && !TextOverlaps(id, e.StartTime, clip.Duration, null);
                string trackId = new[] { e.TextAnimationTrackId, pair.Item1.TrackID }.Concat(project.Tracks.Select(t => t.ID)).FirstOrDefault(free);
                if (trackId == null && project.Tracks.Count < MAX_TEXT_TRACK)
                {
                    trackId = NewTrack().ID;
                }
                if (trackId == null)
                {
                    continue;
                }
                clip.TrackID = trackId;
                Place(clip, e.StartTime, clip.Duration);
                project.Texts.Add(clip);
                Post(IsAnimation(clip) ? ProjectOperStatus.AddTextAnimation : ProjectOperStatus.AddText, clip);
                pasted = true;
            }

            int cursor = e.StartTime;
            foreach (var source in e.AudioClips ?? new List<AudioClipContent>())
            {
                var audio = source.DeepCopyByBinary();
                audio.ClipData.ID = NewId();
                if (PlaceAudio(audio.ClipData, ref cursor))
                {
                    project.Audios.Add(audio);
                    PostAudio(ProjectOperStatus.AudioAddedEvent, audio);
                    pasted = true;
                }
            }

            if (pasted)
            {
                Post(ProjectOperStatus.AfterBatchMaterialAdd, null, true);
            }
            return pasted;
        }

        private bool Delete(MaterialBatchDeleteEntity e)
        {
            var clips = (e.Medias ?? new List<AddClipContent>()).Select(FindClip).Where(c => c != null).Distinct().ToList();
            var texts = (e.Texts ?? new List<AddClipContent>()).Concat(e.Animations ?? new List<AddClipContent>())
                .Select(FindText).Where(c => c != null).Distinct().ToList();
            var audios = (e.Audios ?? new List<AudioClipContent>()).Select(FindAudio).Where(a => a != null).Distinct().ToList();
            var transitions = (e.Transitions ?? new List<AddTransitionContent>())
                .Select(t => FindById(project.Transitions, x => x?.ID, t)).Where(t => t != null).Distinct().ToList();
            if (clips.Count + texts.Count + audios.Count + transitions.Count == 0)
            {
                return false;
            }
            transitions.ForEach(t => project.Transitions.Remove(t));
            Clips.RemoveAll(clips.Contains);
            PostTransitionDeletes(transitions.Concat(Prune()));
            clips.ForEach(c => Post(ProjectOperStatus.MedisDelete, c));
            foreach (var c in texts)
            {
                project.Texts.Remove(c);
                Post(IsAnimation(c) ? ProjectOperStatus.DeleteTextAnimation : ProjectOperStatus.DeleteText, c);
            }
            foreach (var a in audios)
            {
                project.Audios.Remove(a);
                PostAudio(ProjectOperStatus.AudioDeleteEvent, a);
            }
            Post(ProjectOperStatus.AfterBatchMaterialDelete);
            Reselect();
            return true;
        }
        #endregion

        #region Main-track edits
        private bool FullSplit(MediaFullSplitEntity e)
        {
            var clip = FindClip(e.ClipContent);
            int end = clip == null ? 0 : IsPicture(clip) ? MAX_PICTURE_LENGTH : SourceLength(clip, SpeedOf(clip, out _, out _));
            var segments = (e.SplitTimes ?? new List<Tuple<int, int, string, string>>()).Where(s => s.Item2 - s.Item1 + 1 > MinClipLength && s.Item1 >= 0 && s.Item2 < end).ToList();
            if (clip == null || segments.Count == 0)
            {
                return false;
            }
            int k = Clips.IndexOf(clip);
            var next = k + 1 < Clips.Count ? Clips[k + 1] : null;
            var right = TransAfter(clip);
            var parts = segments.Select((s, i) =>
            {
                var part = i == 0 ? clip : clip.DeepCopyByBinary();
                part.ID = i == 0 ? clip.ID : NewId();
                part.In = FrameText(s.Item1);
                part.Out = FrameText(s.Item2);
                return part;
            }).ToList();
            Clips.InsertRange(k + 1, parts.Skip(1));
            var broken = Prune();
            PostTransitionDeletes(broken);
            selectionAfter?.AddClips.Add(clip);
            Post(ProjectOperStatus.MedisTrim, clip);
            parts.Skip(1).ToList().ForEach(p => Post(ProjectOperStatus.MedisAdd, p));
            Remake(right, broken, parts.Last(), next);
            Post(ProjectOperStatus.AfterFullSplit);
            return true;
        }

        private bool CanSplit(AddClipContent c, int splitTime, int length)
        {
            int offset = splitTime - c.BeginTime;
            return offset >= MinClipLength && offset <= length - MinClipLength;
        }

        private bool BatchSplit(BatchSplitEntity e)
        {
            int time = e.SplitTime;
            bool split = false;
            var clip = (e.Medias ?? new List<AddClipContent>()).Select(FindClip).FirstOrDefault(c => c != null);
            if (clip != null && CanSplit(clip, time, ClipLength(clip)))
            {
                int k = Clips.IndexOf(clip);
                var next = k + 1 < Clips.Count ? Clips[k + 1] : null;
                var right = TransAfter(clip);
                var second = clip.DeepCopyByBinary();
                second.ID = NewId();
                second.In = FrameText(ParseFrame(clip.In) + time - clip.BeginTime);
                clip.Out = FrameText(ParseFrame(clip.In) + time - clip.BeginTime - 1);
                Clips.Insert(k + 1, second);
                var broken = Prune();
                PostTransitionDeletes(broken);
                selectionAfter?.AddClips.Add(clip);
                Post(ProjectOperStatus.MedisTrim, clip);
                Post(ProjectOperStatus.MedisAdd, second);
                Remake(right, broken, second, next);
                split = true;
            }
            foreach (var audio in (e.Audios ?? new List<AudioClipContent>()).Select(FindAudio).Where(a => a != null).Distinct().ToList())
            {
                var first = audio.ClipData;
                int length = ClipLength(first);
                if (!CanSplit(first, time, length))
                {
                    continue;
                }
                int offset = time - first.BeginTime;
                var second = audio.DeepCopyByBinary();
                second.ClipData.ID = NewId();
                second.ClipData.In = FrameText(ParseFrame(first.In) + offset);
                Place(second.ClipData, time, length - offset);
                first.Out = FrameText(ParseFrame(first.In) + offset - 1);
                Place(first, first.BeginTime, offset);
                project.Audios.Add(second);
                PostAudio(ProjectOperStatus.AudioTrimEvent, audio);
                PostAudio(ProjectOperStatus.AudioAddedEvent, second);
                split = true;
            }
            var texts = (e.Texts ?? new List<AddClipContent>()).Concat(e.Animations ?? new List<AddClipContent>());
            foreach (var first in texts.Select(FindText).Where(c => c != null).Distinct().ToList())
            {
                if (!CanSplit(first, time, first.Duration))
                {
                    continue;
                }
                var second = first.DeepCopyByBinary();
                second.ID = NewId();
                Place(second, time, first.BeginTime + first.Duration - time);
                Place(first, first.BeginTime, time - first.BeginTime);
                project.Texts.Add(second);
                selectionAfter?.TextAnimationClips.Add(first);
                Post(ProjectOperStatus.UpdateTextAnimationDuration, first);
                Post(IsAnimation(second) ? ProjectOperStatus.AddTextAnimation : ProjectOperStatus.AddText, second);
                split = true;
            }
            if (split)
            {
                Post(ProjectOperStatus.AfterBatchSplit).SeekTime = time;
            }
            return split;
        }

        private bool Reverse(AddClipContent data)
        {
            var clip = FindClip(data);
            if (clip == null || !IsVideo(clip.RawModel))
            {
                return false;
            }
            double speed = SpeedOf(clip, out bool reverse, out _);
            if (!SetSpeed(clip, speed, !reverse, int.MaxValue))
            {
                return false;
            }
            Post(ProjectOperStatus.AfterMedisReverse, clip);
            return true;
        }

        private bool MediaSpeed(MedisSpeedReverseEntity e)
        {
            var clip = FindClip(e.ClipContent);
            if (clip == null || !IsVideo(clip.RawModel))
            {
                return false;
            }
            SpeedOf(clip, out bool reverse, out _);
            if (!SetSpeed(clip, e.Speed, reverse != e.Reverse, int.MaxValue))
            {
                return false;
            }
            PostTransitionDeletes(Prune());
            selectionAfter?.AddClips.Add(clip);
            Post(ProjectOperStatus.MedisSpeedChange, clip, Tuple.Create(e.Speed, e.Reverse));
            return true;
        }

        private bool MediaMove(MediaMoveEntity e)
        {
            var clip = FindClip(e.ClipContent);
            int from = Clips.IndexOf(clip);
            int to = Math.Min(e.ToIndex, Clips.Count - 1);
            if (clip == null || to == from || to < 0)
            {
                return false;
            }
            Clips.RemoveAt(from);
            Clips.Insert(to, clip);
            PostTransitionDeletes(Prune());
            selectionAfter?.AddClips.Add(clip);
            Post(ProjectOperStatus.MedisMove, null, Tuple.Create(from, e.ToIndex));
            Post(ProjectOperStatus.AfterMedisMove, clip);
            return true;
        }

        private bool Trim(AddClipContent data, Func<AddClipContent, int> newIn, Func<AddClipContent, int> newOut)
        {
            var clip = FindClip(data);
            if (clip == null)
            {
                return false;
            }
            int clipIn = newIn(clip);
            int clipOut = newOut(clip);
            if (IsPicture(clip))
            {
                clipOut = Math.Min(clipOut - clipIn, MAX_PICTURE_LENGTH - 1);
                clipIn = 0;
            }
            else
            {
                clipIn = Math.Max(clipIn, 0);
                clipOut = Math.Min(clipOut, SourceLength(clip, SpeedOf(clip, out _, out _)) - 1);
            }
            if (clipOut - clipIn + 1 <= MinClipLength || (FrameText(clipIn) == clip.In && FrameText(clipOut) == clip.Out))
            {
                return false;
            }
            clip.In = FrameText(clipIn);
            clip.Out = FrameText(clipOut);
            PostTransitionDeletes(Prune());
            selectionAfter?.AddClips.Add(clip);
            Post(ProjectOperStatus.MedisTrim, clip);
            Post(ProjectOperStatus.AfterMedisTrim, clip);
            return true;
        }

        private bool Mute(MedisMuteEntity e)
        {
            var clip = FindClip(e.ClipContent);
            string type = e.Mute ? ClipType.Reference.ToString() : string.Empty;
            if (clip == null || clip.Type == type)
            {
                return false;
            }
            clip.Type = type;
            Post(ProjectOperStatus.MedisBscAudioChange, clip, e.Mute);
            return true;
        }

        private bool RemoveEffect(AddClipContent data, MaterialType kind, ProjectOperStatus status)
        {
            var clip = FindClip(data);
            if (clip == null || clip.EffectIds.RemoveAll(f => f.RawModel?._Type == kind) == 0)
            {
                return false;
            }
            Post(status, clip, status == ProjectOperStatus.AfterMedisVisualEffectChange ? null : false);
            if (kind == MaterialType.Rolling)
            {
                Post(ProjectOperStatus.AfterMotionEffectDelete, clip);
            }
            return true;
        }

        private bool EffectApplyAll(MediaEffectApplyAllEntity e)
        {
            var ids = e.Medias?.Select(c => c.ID).ToList();
            var targets = Clips.Where(c => !c.RawModel.IsNotFound && (ids == null || ids.Contains(c.ID))).ToList();
            if (e.Material == null || targets.Count == 0)
            {
                return false;
            }
            targets.ForEach(c => SetEffect(e.Material, Clips.IndexOf(c), MaterialType.FadeTransition, ProjectOperStatus.MedisEffectChange));
            Post(ProjectOperStatus.AfterMediaEffectApplyAll, targets[0]);
            return true;
        }
        #endregion

        #region Audio, text and transition edits
        private bool AudioTrim(AudioTrimEntity e)
        {
            var audio = FindAudio(e.AudioClipContent);
            if (audio == null)
            {
                return false;
            }
            var c = audio.ClipData;
            int begin = c.BeginTime + e.LeftChanged;
            int clipIn = ParseFrame(c.In) + e.LeftChanged;
            if (clipIn < 0)
            {
                begin -= clipIn;
                clipIn = 0;
            }
            int clipOut = Math.Min(ParseFrame(c.Out) + e.RightChanged, SourceLength(c, SpeedOf(c, out _, out _)) - 1);
            int length = clipOut - clipIn + 1;
            if (begin < 0 || length <= MinClipLength || Overlaps(AudioClips, begin, length, c.ID))
            {
                return false;
            }
            c.In = FrameText(clipIn);
            c.Out = FrameText(clipOut);
            Place(c, begin, length);
            PostAudio(ProjectOperStatus.AudioTrimEvent, audio);
            Post(ProjectOperStatus.AudioAfterTrimEvent, null, true);
            return true;
        }

        private bool AudioMove(AudioMoveEntity e)
        {
            var audio = FindAudio(e.AudioClipContent);
            int begin = Math.Max(0, e.BeginTime);
            if (audio == null || begin == audio.ClipData.BeginTime || Overlaps(AudioClips, begin, audio.ClipData.Duration, audio.ClipData.ID))
            {
                return false;
            }
            Place(audio.ClipData, begin, audio.ClipData.Duration);
            PostAudio(ProjectOperStatus.AudioMovedEvent, audio);
            Post(ProjectOperStatus.AudioAfterMovedEvent, null, true);
            return true;
        }

        private bool AudioSpeed(AudioSpeedReverseEntity e)
        {
            var audio = FindAudio(e.ClipContent);
            if (audio == null)
            {
                return false;
            }
            var c = audio.ClipData;
            int next = AudioClips.Where(x => x.BeginTime > c.BeginTime).Select(x => x.BeginTime).DefaultIfEmpty(int.MaxValue).Min();
            if (!SetSpeed(c, e.Speed, e.Reverse, next == int.MaxValue ? int.MaxValue : next - c.BeginTime))
            {
                return false;
            }
            PostAudio(ProjectOperStatus.AudioSpeedEvent, audio);
            Post(ProjectOperStatus.AudioAfterSpeedEvent, null, true);
            return true;
        }

        private bool TextTrim(AnimationTextTrimEntity e)
        {
            var clip = FindText(e.ClipContent);
            if (clip == null)
            {
                return false;
            }
            int begin = clip.BeginTime + e.LeftChanged;
            int duration = clip.Duration + e.RightChanged - e.LeftChanged;
            if (begin < 0 || duration <= MinClipLength || TextOverlaps(clip.TrackID, begin, duration, clip.ID))
            {
                return false;
            }
            int oldLength = Length;
            Place(clip, begin, duration);
            Commit();
            if (Length != oldLength)
            {
                Post(ProjectOperStatus.UpdateMediaPanel);
            }
            Post(ProjectOperStatus.AfterTextAnimationTrim, clip);
            return true;
        }

        private bool TextMove(AnimationTextMoveEntity e)
        {
            var clip = FindText(e.ClipContent);
            if (clip == null)
            {
                return false;
            }
            string track = project.Tracks.Any(t => t.ID == e.DesTrackId) ? e.DesTrackId : clip.TrackID;
            int begin = Math.Max(0, e.DestTime);
            if ((track == clip.TrackID && begin == clip.BeginTime) || TextOverlaps(track, begin, clip.Duration, clip.ID))
            {
                return false;
            }
            string oldTrack = clip.TrackID;
            int oldLength = Length;
            clip.TrackID = track;
            Place(clip, begin, clip.Duration);
            Commit();
            if (Length != oldLength)
            {
                Post(ProjectOperStatus.UpdateMediaPanel);
            }
            Post(ProjectOperStatus.AfterTextAnimationMove, clip, oldTrack);
            Post(ProjectOperStatus.AfterAnimationTextOper);
            if (track != oldTrack)
            {
                Reselect().TextAnimationClips.Add(clip);
            }
            return true;
        }

        private bool TransitionMove(TransitionMoveEntity e)
        {
            var old = FindById(project.Transitions, x => x?.ID, e.TransitionContent);
            int k = e.ToIndex;
            if (old == null || k < 0 || k + 1 >= Clips.Count || Clips[k].ID == old.ClipAID)
            {
                return false;
            }
            var removed = new[] { old, TransAfter(Clips[k]) }.Where(t => t != null).ToList();
            removed.ForEach(t => project.Transitions.Remove(t));
            PostTransitionDeletes(removed);
            var moved = MakeTrans(old.RawModel, old.TransitionType, Clips[k], Clips[k + 1], ParseFrame(old.In), ParseFrame(old.Out));
            PostTransAdd(moved);
            Post(ProjectOperStatus.AfterTransitionMove);
            if (moved != null)
            {
                Reselect().AddTransitions.Add(moved);
            }
            return true;
        }

        private bool TransitionApplyAll(TransitionApplyAllEntity e)
        {
            var ids = e.Medias?.Select(c => c.ID).ToList();
            var steps = new List<ProjectOperEntity>();
            for (int k = 0; e.Material != null && k + 1 < Clips.Count; k++)
            {
                var a = Clips[k];
                var b = Clips[k + 1];
                if (a.RawModel.IsNotFound || b.RawModel.IsNotFound || (ids != null && !ids.Contains(a.ID)))
                {
                    continue;
                }
                var old = TransAfter(a);
                if (old != null)
                {
                    project.Transitions.Remove(old);
                    var delete = Make(ProjectOperStatus.AfterTransitionDelete);
                    delete.TransitionContent = old;
                    steps.Add(delete);
                    Reselect();
                }
                var t = NewTrans(e.Material, a, b);
                if (t != null)
                {
                    steps.Add(MakeTransAdd(ProjectOperStatus.AfterTransitionApply, t));
                }
            }
            if (steps.Count == 0)
            {
                return false;
            }
            selectionAfter?.AddClips.AddRange(Clips.Where(c => ids?.Contains(c.ID) == true));
            Post(ProjectOperStatus.AfterTransitionApplyAll, null, steps);
            return true;
        }

        private bool DeleteEmptyTrack()
        {
            var track = project.Tracks.LastOrDefault(t => !project.Texts.Any(c => c.TrackID == t.ID));
            if (track == null)
            {
                return false;
            }
            project.Tracks.Remove(track);
            Post(ProjectOperStatus.TrackDelete).TrackContent = track;
            Post(ProjectOperStatus.AfterTrackAdd);
            return true;
        }
        #endregion

        #region Files, undo and redo
        private string Snapshot() => JsonConvert.SerializeObject(project);

        private void Load(ProjectData data, string path, bool changed)
        {
            project = data;
            projectPath = path;
            isChanged = changed;
            undoSnapshots.Clear();
            redoSnapshots.Clear();
            pendingEvents = new List<ProjectOperEntity>();
            m_preview.Frame = 0;
            Commit();
        }

        private bool Save(string path)
        {
            path = string.IsNullOrEmpty(path) ? projectPath : path;
            if (path == null)
            {
                return false;
            }
            try
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(project, Formatting.Indented));
            }
            catch (Exception)
            {
                return false;
            }
            projectPath = path;
            isChanged = false;
            return true;
        }

        private ResponseEntity Restore(Tuple<string, bool> file)
        {
            ProjectData data;
            try
            {
                data = JsonConvert.DeserializeObject<ProjectData>(File.ReadAllText(file.Item1));
            }
            catch (Exception ex)
            {
                return new ResponseEntity { Code = 0, Msg = "Cannot open the project " + file.Item1 + ": " + ex.Message };
            }
            if (data?.Clips == null)
            {
                return new ResponseEntity { Code = 0, Msg = "Not a project file: " + file.Item1 };
            }
            Load(data, file.Item2 ? null : file.Item1, file.Item2);
            Rebuild(true);
            return Reply(null);
        }

        private void Step(Stack<string> from, Stack<string> to)
        {
            if (from.Count == 0)
            {
                return;
            }
            string aspect = JsonConvert.SerializeObject(project.AspectRatio);
            to.Push(Snapshot());
            project = JsonConvert.DeserializeObject<ProjectData>(from.Pop());
            isChanged = true;
            pendingEvents = new List<ProjectOperEntity>();
            Commit();
            Rebuild(JsonConvert.SerializeObject(project.AspectRatio) != aspect);
        }

        /// <summary>
        /// Clears the timeline and replays the whole model through AfterRestoreProject.
        /// </summary>
        private void Rebuild(bool aspectChanged)
        {
            Post(ProjectOperStatus.CleanStoryTimeline);
            var groups = new List<RestoreProjectEntity>
            {
                Group(RestoreEnum.Media, Clips.Select(c => Make(ProjectOperStatus.MedisAdd, c))
                    .Concat(project.Transitions.OrderBy(t => Clips.FindIndex(c => c.ID == t.ClipAID))
                        .Select(t => MakeTransAdd(ProjectOperStatus.TransitionAdd, t)))),
                Group(RestoreEnum.TrackVideo, project.Tracks.Select(t =>
                {
                    var e = Make(ProjectOperStatus.TrackAdd);
                    e.TrackContent = t;
                    return e;
                })),
                Group(RestoreEnum.Audio, project.Audios.Select(a =>
                {
                    var e = Make(ProjectOperStatus.AudioAddedEvent);
                    e.AudioClipContent = a;
                    return e;
                })),
                Group(RestoreEnum.TrackVideoIndex, project.Texts.Select(c =>
                    Make(IsAnimation(c) ? ProjectOperStatus.AddTextAnimation : ProjectOperStatus.AddText, c))),
            };
            Post(ProjectOperStatus.AfterRestoreProject, null, groups);
            if (project.Tracks.Count > 0)
            {
                Post(ProjectOperStatus.AfterTrackAdd);
            }
            Post(ProjectOperStatus.AfterAnimationTextOper);
            if (aspectChanged)
            {
                Post(ProjectOperStatus.AfterChangeAspectRatio).AspectRatio = project.AspectRatio;
            }
            Flush();
        }

        private static RestoreProjectEntity Group(RestoreEnum type, IEnumerable<ProjectOperEntity> opers)
        {
            return new RestoreProjectEntity { Type = type, ProjectOpers = opers.ToList() };
        }
        #endregion
    }
}
