namespace MovieMaker.StoryTimeline.VMLightEntry
{
    /// <summary>
    /// 时间线的消息入口. TimeLineControl 加载时创建并持有; 时间线的消息由 TimeLineControl 自己注册,
    /// 这里没有另外要接收的消息.
    /// </summary>
    public class MessageEntry
    {
    }
}
