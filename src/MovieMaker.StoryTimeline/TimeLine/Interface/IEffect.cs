namespace MovieMaker.StoryTimeline.TimeLine.Interface
{
    /// <summary>
    /// 特效命令
    /// </summary>
    public interface IEffect
    {
        /// <summary>
        /// 应用特效
        /// </summary>
        bool ApplyEffect { get; set; }
    }
}
