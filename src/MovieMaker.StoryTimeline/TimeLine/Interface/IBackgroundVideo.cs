namespace MovieMaker.StoryTimeline.TimeLine.Interface
{
    /// <summary>
    /// 去掉音频
    /// </summary>
    interface IBackgroundVideo
    {
        /// <summary>
        /// 是否关闭音频
        /// </summary>
        bool IsCloseAudio { get; set; }

        /// <summary>
        /// 获取背景视频地址(一般用来处理声画分离)
        /// </summary>
        string VideoImagePath { get; set; }
    }
}
