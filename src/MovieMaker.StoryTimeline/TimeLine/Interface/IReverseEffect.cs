namespace MovieMaker.StoryTimeline.TimeLine.Interface
{
    /// <summary>
    /// 回放命令
    /// </summary>
    public interface IReverseEffect
    {
        /// <summary>
        /// 应用特效
        /// </summary>
        bool ApplyReverseEffect { get; set; }
    }
}
