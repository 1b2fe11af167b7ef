namespace MovieMaker.StoryTimeline.TimeLine.Interface
{
    /// <summary>
    /// 文本特效:用在文本编辑界面 操作字体,字号,字间距,字行距 等
    /// </summary>
    public interface ITextEffect
    {
        /// <summary>
        /// 文本(故事秀)效果特效命令
        /// </summary>
        bool IsTextEffect { get; set; }

        /// <summary>
        /// 片头或者片尾的"故事秀"自定义编辑区域控制命令
        /// </summary>
        bool IsTitleEffect { get; set; }
    }
}
