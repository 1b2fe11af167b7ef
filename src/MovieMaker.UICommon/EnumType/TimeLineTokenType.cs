/*
 * Tokens for the timeline's messenger messages; with MVVM Light, a message sent with one token
 * reaches only recipients registered with an equal token.
 */
namespace MovieMaker.UICommon.EnumType
{
    /// <summary>
    /// Messenger tokens of the timeline.
    /// </summary>
    public enum TimeLineTokenType
    {
        EditOpen,
        SelectedTimeLineItem,
        SetManagerToolSetting,
        SeletedChange,
        RefreshControllerSize,
        PorgressUpdate,
        UpdateCropEditPanel,
        UpdateVMAudioCropEditPanel,
        VisualEffectsChanged,
        SAVE_SPLIT,
        SAVE_TRIM,
        OPERATION_SPEED,
        OPERATION_REVERSE,
        UPDATE_TEXTPANEL
    }
}
