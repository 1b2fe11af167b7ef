using MovieMaker.StoryTimeline.TimeLine.Media;

namespace MovieMaker.StoryTimeline.TimeLine.Interface
{
    /// <summary>
    /// 移动关联(目前主要是音画分离时使用)
    /// </summary>
    interface IMoveReleation
    {
        /// <summary>
        /// 移动关联的元素
        /// </summary>
        void MoveItem(MediaItem mItem);
    }
}
