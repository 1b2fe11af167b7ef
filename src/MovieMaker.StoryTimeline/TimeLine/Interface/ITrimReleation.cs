using System.Windows;

namespace MovieMaker.StoryTimeline.TimeLine.Interface
{
    /// <summary>
    /// 修剪关联(目前主要是转场时使用)
    /// </summary>
    public interface ITrimReleation
    {
        /// <summary>
        /// 修剪关联的元素 
        /// </summary>
        void TrimReleationItem(HorizontalAlignment alignment, double changed);
    }
}
