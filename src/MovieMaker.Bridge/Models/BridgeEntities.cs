/*
 * Data crossing the bridge. A request names "Module.Method" and carries an untyped payload, and a
 * response returns a code, a message and data. ProjectOperEntity is the event the project engine
 * raises, and its Status tells which content fields and Tag apply. The rest are payloads for
 * restore, selection, preview seeking, pausing and playback progress.
 */
using System;
using System.Collections.Generic;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.Model.RatioModel;

namespace MovieMaker.Bridge.Models
{
    public class RequestEntity
    {
        /// <summary>
        /// "Module.Method"
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Untyped: the handler for the path decides what it must be, such as one of the payload
        /// classes sent to the project engine.
        /// </summary>
        public object Data { get; set; }
        public bool IsSaveAs { get; set; }
    }

    public class ResponseEntity
    {
        /// <summary>
        /// 1 = success.
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// Carries the failure text, for example Entry's message naming the module when no handler
        /// is registered for it; that response has Code 0.
        /// </summary>
        public string Msg { get; set; }
        public object Data { get; set; }
    }

    /// <summary>
    /// An event the project engine raises after an operation.
    /// </summary>
    public class ProjectOperEntity
    {
        /// <summary>
        /// Selects which of the content fields, Tag and Selection a receiver should read for this
        /// event.
        /// </summary>
        public ProjectOperStatus Status { get; set; }
        public AddClipContent ClipContent { get; set; }
        public AudioClipContent AudioClipContent { get; set; }
        public AddTransitionContent TransitionContent { get; set; }
        public AddTrackContent TrackContent { get; set; }
        /// <summary>
        /// Its runtime type depends on <see cref="Status"/> (bool, path, lists, tuples...).
        /// </summary>
        public dynamic Tag { get; set; }
        /// <summary>
        /// Frame for the play head; below 0 = leave it.
        /// </summary>
        public int SeekTime { get; set; } = -1;
        public int TotalTime { get; set; }
        /// <summary>
        /// Update asks the receiver to refresh properties; None leaves them.
        /// </summary>
        public RefreshUIProperty RefreshProperty { get; set; }
        public AspectRatioModel AspectRatio { get; set; }
        /// <summary>
        /// Set for selection events, naming the clips to select and whether the selection edit is
        /// updated.
        /// </summary>
        public ProjectOperSelection Selection { get; set; }
    }

    /// <summary>
    /// Every list starts empty rather than null, so a new instance can be iterated directly.
    /// </summary>
    public class ProjectOperSelection
    {
        public bool UpdateSelectionEdit { get; set; }
        public List<AddClipContent> AddClips { get; set; } = new List<AddClipContent>();
        public List<AddTransitionContent> AddTransitions { get; set; } = new List<AddTransitionContent>();
        public List<AudioClipContent> AudioClips { get; set; } = new List<AudioClipContent>();
        public List<AddClipContent> TextAnimationClips { get; set; } = new List<AddClipContent>();
    }

    /// <summary>
    /// Members take values from their declaration order, starting at AfterCreateProject = 0.
    /// Inserting or reordering members shifts the numbers of all later members for anything that
    /// stores or compares them as integers.
    /// </summary>
    public enum ProjectOperStatus
    {
        AfterCreateProject,
        CleanStoryTimeline,
        AfterRestoreProject,
        AfterChangeAspectRatio,
        FindLostResources,
        UpdateMediaPanel,
        SetSelection,
        SetSelectionEvent,
        TrackAdd,
        AfterTrackAdd,
        AfterTrackInsert,
        TrackDelete,
        AfterAnimationTextOper,
        AfterBatchMaterialAdd,
        AfterBatchMaterialDelete,
        AfterBatchSplit,
        AfterFullSplit,
        AfterMediaEffectApplyAll,
        AfterTransitionApply,
        AfterTransitionApplyAll,
        AfterTransitionDelete,
        AfterTransitionEdit,
        AfterApplyAllTransitionEdit,
        MedisAdd,
        MedisDelete,
        AfterMedisReverse,
        MedisEffectChange,
        MedisMotionChange,
        MedisSpeedChange,
        AfterMedisRotationChange,
        AfterMedisBscApplyAll,
        AfterMedisBscChange,
        AfterPicBscChange,
        AfterPicBscApplyAll,
        MedisBscAudioChange,
        MedisTrim,
        AfterMedisTrim,
        DoBeforeMedisTrim,
        TransitionAdd,
        TransitionDelete,
        TransitionEdit,
        AfterMedisSplit,
        AfterMotionEffectDelete,
        MedisMove,
        AfterMedisMove,
        AfterTransitionMove,
        AfterMedisCropEdit,
        AfterMedisAudioEdit,
        AfterMedisVisualEffectChange,
        AudioAddedEvent,
        AudioDeleteEvent,
        AudioTrimEvent,
        AudioAfterTrimEvent,
        AudioMovedEvent,
        AudioAfterMovedEvent,
        AudioEditEvent,
        AudioAfterEditedEvent,
        AudioSpeedEvent,
        AudioAfterSpeedEvent,
        AddText,
        AddTextAnimation,
        DeleteText,
        DeleteTextAnimation,
        UpdateTextAnimationDuration,
        AfterTextAnimationTrim,
        AfterTextAnimationMove,
        AfterEditAnimation,
        AfterEditText,
        AlterTextAnimationTrack,
        AfterAudioSplit
    }

    /// <summary>
    /// Groups the events to replay for one kind of restore, named by Type.
    /// </summary>
    public class RestoreProjectEntity
    {
        public RestoreEnum Type { get; set; }
        /// <summary>
        /// Starts as an empty list.
        /// </summary>
        public List<ProjectOperEntity> ProjectOpers { get; set; } = new List<ProjectOperEntity>();
    }

    public enum RestoreEnum
    {
        Media,
        TrackVideo,
        Audio,
        TrackVideoIndex,
        TrackAudio
    }

    public enum RefreshUIProperty
    {
        None,
        Update
    }

    public class ProjectOperEventEntity
    {
        /// <summary>
        /// The engine reports each operation by invoking this callback with the event.
        /// </summary>
        public Action<ProjectOperEntity> OnProjectOperEvent { get; set; }
    }

    public class PreviewSeekRequestEntity
    {
        public string Source { get; set; }
        /// <summary>
        /// Frame to seek the preview of Source to.
        /// </summary>
        public int Frame { get; set; }
    }

    public class PauseRequestEntity
    {
        /// <summary>
        /// Whether the pause should also report a status change.
        /// </summary>
        public bool NotifyStatus { get; set; }
        /// <summary>
        /// Called by the receiver once the pause is done.
        /// </summary>
        public Action ExecFinish { get; set; }
    }

    public class AddPreviewEvent
    {
        public string Source { get; set; }
        /// <summary>
        /// Callbacks the player calls with progress and status for Source.
        /// </summary>
        public Action<PlayProgressInfo> ProgressChanged { get; set; }
        public Action<PlayStatus> StatusChange { get; set; }
    }

    public class PlayProgressInfo
    {
        public string Source { get; set; }
        public int CurrentFrameNo { get; set; }
        /// <summary>
        /// CurrentFrameNo and TotalFrameNo are frame counts for the same Source.
        /// </summary>
        public int TotalFrameNo { get; set; }
    }

    /// <summary>
    /// Declares no members; only its type is carried.
    /// </summary>
    public class MediaAddedEntity
    {
    }
}
