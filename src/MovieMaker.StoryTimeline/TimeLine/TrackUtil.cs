/*
 * Holds track constants: a text-track limit of nine and a key format.
 */
namespace MovieMaker.StoryTimeline.TimeLine
{
    /// <summary>
    /// 关于轨道的类
    /// </summary>
    class TrackUtil
    {
        internal static readonly int MAX_TEXT_TRACK = 9;

        private const string KEY_TRACK_ID = "Track{0}";
    }
}
