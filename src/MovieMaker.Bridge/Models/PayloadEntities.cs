/*
 * Payloads for timeline edits, each placed in RequestEntity.Data. They bundle the affected clip,
 * audio or transition contents with an index, an int time or length, or flags. Batch add, delete,
 * split and paste hold one slot or list per kind of material, so one request can touch several
 * tracks. Undoable edits such as speed and crop carry both the earlier and the new settings.
 */
using System;
using System.Collections.Generic;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.Crop;
using MovieMaker.Models.Model.PropertyEditModel;

namespace MovieMaker.Bridge.Models
{
    // Request payloads that ApiClient sends to the project engine ("Project.*", "ModulesStatus.*").

    public class BatchMaterialAddEntity
    {
        /// <summary>
        /// One slot per kind of material in a batch add.
        /// </summary>
        public BatchMediaAddEntity Media { get; set; }
        public BatchAudioAddEntity Audio { get; set; }
        public BatchBatchEffectAddEntity Effect { get; set; }
        public BatchMotionAddEntity Motion { get; set; }
        public BatchAnimationAddEntity Animation { get; set; }
        public BatchTextAddEntity Text { get; set; }
        public BatchTransAddEntity Trans { get; set; }
        public BatchVisualEffectAddEntity VisualEffects { get; set; }
    }

    public class BatchMediaAddEntity
    {
        public List<MaterialModel> Materials { get; set; }
        /// <summary>
        /// Index and TitleIndex are two separate positions given for the same material list.
        /// </summary>
        public int Index { get; set; }
        public int TitleIndex { get; set; }
    }

    public class BatchAudioAddEntity
    {
        public List<MaterialModel> Materials { get; set; }
        public int Index { get; set; }
        /// <summary>
        /// Audio is placed by both an index and a start time.
        /// </summary>
        public int StartTime { get; set; }
    }

    public class BatchBatchEffectAddEntity
    {
        public MaterialModel Material { get; set; }
        public int Index { get; set; }
    }

    public class BatchMotionAddEntity
    {
        public MaterialModel Material { get; set; }
        public int Index { get; set; }
    }

    public class BatchVisualEffectAddEntity
    {
        public MaterialModel Material { get; set; }
        public int Index { get; set; }
    }

    public class BatchTransAddEntity
    {
        public MaterialModel Material { get; set; }
        /// <summary>
        /// Left clip of the pair; -1 = none.
        /// </summary>
        public int Index { get; set; }
    }

    public class BatchAnimationAddEntity
    {
        public MaterialModel Material { get; set; }
        public int StartTime { get; set; }
        /// <summary>
        /// Text track i+1; -1 = a new track.
        /// </summary>
        public int TrackLevel { get; set; }
        /// <summary>
        /// StartTime and Duration are ints, in the same units as the other timeline times.
        /// </summary>
        public int Duration { get; set; }
    }

    public class BatchTextAddEntity
    {
        public MaterialModel Material { get; set; }
        public int StartTime { get; set; }
        /// <summary>
        /// Same shape as the animation payload, used for text materials.
        /// </summary>
        public int TrackLevel { get; set; }
        public int Duration { get; set; }
    }

    public class BatchPasteClipEntity
    {
        public List<AddClipContent> Clips { get; set; }
        public List<AudioClipContent> AudioClips { get; set; }
        /// <summary>
        /// The pasted clips, audio and text animations share one StartTime and one target text
        /// animation track.
        /// </summary>
        public int StartTime { get; set; }
        public string TextAnimationTrackId { get; set; }
        public int IndexMedia { get; set; }
        /// <summary>
        /// Separate positions for pasted media and for titles or credits.
        /// </summary>
        public int IndexTitleCerdits { get; set; }
    }

    public class MaterialBatchDeleteEntity
    {
        /// <summary>
        /// Clips to delete, grouped by kind: media, text, animation, audio and transitions.
        /// </summary>
        public List<AddClipContent> Medias { get; set; }
        public List<AddClipContent> Texts { get; set; }
        public List<AddClipContent> Animations { get; set; }
        public List<AudioClipContent> Audios { get; set; }
        public List<AddTransitionContent> Transitions { get; set; }
    }

    public class MediaFullSplitEntity
    {
        public AddClipContent ClipContent { get; set; }
        /// <summary>
        /// One tuple per split piece; the receiver defines the meaning of its two ints and two
        /// strings.
        /// </summary>
        public List<Tuple<int, int, string, string>> SplitTimes { get; set; }
    }

    public class BatchSplitEntity
    {
        public List<AddClipContent> Medias { get; set; }
        public List<AudioClipContent> Audios { get; set; }
        public List<AddClipContent> Texts { get; set; }
        public List<AddClipContent> Animations { get; set; }
        /// <summary>
        /// A single split time applies to every listed clip of every kind.
        /// </summary>
        public int SplitTime { get; set; }
    }

    public class MedisSpeedReverseEntity
    {
        public AddClipContent ClipContent { get; set; }
        public double Speed { get; set; }
        /// <summary>
        /// Speed and reverse travel together, so one request can change both.
        /// </summary>
        public bool Reverse { get; set; }
        public SpeedEditPropertiesModel SrcModel { get; set; }
        /// <summary>
        /// SrcModel and DestModel carry the speed settings on either side of the change.
        /// </summary>
        public SpeedEditPropertiesModel DestModel { get; set; }
    }

    public class MediaMoveEntity
    {
        public AddClipContent ClipContent { get; set; }
        /// <summary>
        /// ToIndex is the clip's new position among the media clips.
        /// </summary>
        public int ToIndex { get; set; }
    }

    public class MediaFullTrimEntity
    {
        public AddClipContent ClipContent { get; set; }
        public int In { get; set; }
        /// <summary>
        /// In and Out are the new bounds for the whole clip.
        /// </summary>
        public int Out { get; set; }
    }

    public class MedisTrimEntity
    {
        public AddClipContent ClipContent { get; set; }
        public int TrimLeft { get; set; }
        /// <summary>
        /// TrimLeft and TrimRight are the amounts taken off each end.
        /// </summary>
        public int TrimRight { get; set; }
    }

    public class MedisMuteEntity
    {
        public AddClipContent ClipContent { get; set; }
        public bool Mute { get; set; }
    }

    public class MedisVisualEffectDeleteEntity
    {
        public AddClipContent ClipContent { get; set; }
        /// <summary>
        /// Only the listed visual effects are removed from the clip.
        /// </summary>
        public List<string> VisualEffectIds { get; set; }
    }

    public class MediaEffectApplyAllEntity
    {
        public MaterialModel Material { get; set; }
        /// <summary>
        /// null = all clips.
        /// </summary>
        public List<AddClipContent> Medias { get; set; }
    }

    public class MedisEffectDeleteEntity
    {
        public AddClipContent ClipContent { get; set; }
    }

    public class MedisMotionDeleteEntity
    {
        public AddClipContent ClipContent { get; set; }
    }

    public class MedisCropEditEntity
    {
        public AddClipContent ClipContent { get; set; }
        public CropEditModel SrcEditProperties { get; set; }
        /// <summary>
        /// The crop settings before and after the edit.
        /// </summary>
        public CropEditModel DesEditProperties { get; set; }
    }

    public class AudioTrimEntity
    {
        public AudioClipContent AudioClipContent { get; set; }
        public int LeftChanged { get; set; }
        /// <summary>
        /// LeftChanged and RightChanged are the changes at each end of the audio clip.
        /// </summary>
        public int RightChanged { get; set; }
    }

    public class AudioMoveEntity
    {
        public AudioClipContent AudioClipContent { get; set; }
        /// <summary>
        /// The audio clip's new start time.
        /// </summary>
        public int BeginTime { get; set; }
    }

    public class AudioSpeedReverseEntity
    {
        public AudioClipContent ClipContent { get; set; }
        public double Speed { get; set; }
        public bool Reverse { get; set; }
    }

    public class AnimationTextTrimEntity
    {
        public AddClipContent ClipContent { get; set; }
        public int LeftChanged { get; set; }
        public int RightChanged { get; set; }
    }

    public class AnimationTextMoveEntity
    {
        public AddClipContent ClipContent { get; set; }
        public int DestTime { get; set; }
        /// <summary>
        /// A move can change both the time and the track of a text or animation clip.
        /// </summary>
        public string DesTrackId { get; set; }
    }

    public class TransitionMoveEntity
    {
        public AddTransitionContent TransitionContent { get; set; }
        /// <summary>
        /// ToIndex is the transition's new position.
        /// </summary>
        public int ToIndex { get; set; }
    }

    public class TransitionApplyAllEntity
    {
        public MaterialModel Material { get; set; }
        /// <summary>
        /// null = all clips.
        /// </summary>
        public List<AddClipContent> Medias { get; set; }
    }

    public class SelectedClipContentEntity
    {
        public int CurrentPoint { get; set; }
        public List<ITimeLineItem> SelectionElementList { get; set; }
        public List<ITimeLineItem> EditElementList { get; set; }
        /// <summary>
        /// UpdateProperties says whether the property panel should also be refreshed for this
        /// selection.
        /// </summary>
        public bool UpdateProperties { get; set; }
    }

    /// <summary>
    /// Same members as SelectedClipContentEntity, but as a separate type it does not pass a type
    /// check for the other.
    /// </summary>
    public class UpdatePreviewEditEntity
    {
        public int CurrentPoint { get; set; }
        public List<ITimeLineItem> SelectionElementList { get; set; }
        public List<ITimeLineItem> EditElementList { get; set; }
        public bool UpdateProperties { get; set; }
    }
}
