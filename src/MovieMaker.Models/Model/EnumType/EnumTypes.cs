/*
 * Enumerations shared by the timeline and the messenger: item kinds with alias names, message
 * tokens, playback state, transition placement and a single clip type.
 */
namespace MovieMaker.Models.Model.EnumType
{
    /// <summary>
    /// Where an item's constructor sets one name and the readers test another for the same
    /// kind of item, the names share one value.
    /// </summary>
    public enum TimeLineItemType
    {
        /// <summary>
        /// Because aliases share values, a switch can hold only one of Media and Video, and
        /// ToString may print any of the names of a value.
        /// </summary>
        Media,
        Video = Media,
        Music,
        Audio = Music,
        AudioAdd = Music,
        EnAudio = Music,
        Transition,
        Trans = Transition,
        EnTrans = Transition,
        Text,
        TextAdd = Text,
        Animation,
        Animaiton = Animation,
        Element = Animation,
        MediaBackground,
        BackgroundVideo = MediaBackground,
        /// <summary>
        /// SeparatedAudio has its own value, distinct from Music and its aliases.
        /// </summary>
        SeparatedAudio,
        Motion,
        Recorder,
        StoryBoard,
        DrawFreeStyle
    }

    /// <summary>
    /// Members carry no explicit values and count up from zero in declaration order, so inserting a
    /// name in the middle renumbers every name after it.
    /// </summary>
    public enum MessageTokenType
    {
        UpdatePreview,
        UpdateOnlineResources,
        UpdateProjectPreviewMaxTime,
        UpdateProgressTime,
        OnAspectRaitoChanged,
        AudioClipAfterTrim,
        SpeedMakeUpVisibilityAdjust,
        TextDataChange,
        COPY_TIMELINE_ITEM,
        SET_EDITING_TIMELINEITEM,
        OPENPROJECT,
        SAVEPROJECT,
        SAVEPROJECT_AS,
        CLICK_ADD_CLICK_NEW_BUTTON,
        CLICK_ADD_CLIP_TO_STORYBOARD,
        CLICK_ADD_CLIP_TO_TEXT_STORYBOARD,
        CLICK_ADD_CLIP_TO_VIDEOTRACK_STORYBOARD,
        CLICK_ADD_VIDEOTRACK_CLIP_TO_STORYBOARD,
        CLICK_ADD_MUSIC_CLIP_TO_STORYBOARD,
        CLICK_ADD_DONWLOAD_CLIP_TO_STORYBOARD,
        LIBRARY_CLICK_ADD_DONWLOAD_CLIP_TO_STORYBOARD,
        DRAG_ADD_CLIP_TO_STORYBOARD,
        CLICK_APPLAY_TO_ALL_CLIP,
        CLICK_APPLAY_TO_ALL_CLIP_ADD_AUDIO,
        CLICK_APPLAY_TO_SELECTED_CLIP,
        CLICK_APPLAY_TO_SELECTED_CLIP_ADD_AUDIO
    }

    public enum PlayStatus
    {
        Stop,
        Playing,
        Pause
    }

    /// <summary>
    /// AddTransitionContent stores one of these in its TransitionType property.
    /// </summary>
    public enum TransitionType
    {
        Between,
        In,
        Out
    }

    public enum ClipType
    {
        Reference
    }
}
