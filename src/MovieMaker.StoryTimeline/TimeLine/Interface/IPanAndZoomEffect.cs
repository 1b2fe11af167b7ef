namespace MovieMaker.StoryTimeline.TimeLine.Interface
{
    /// <summary>
    /// 画中画命令
    /// </summary>
    public interface IPanAndZoomEffect
    {
        /// <summary>
        /// 画中画应用特效
        /// </summary>
        bool ApplyPanAndZoomEffect { get; set; }
    }
}
