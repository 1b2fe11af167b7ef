/*
 * Contract for timeline parts whose unit size can be read and changed.
 */
namespace MovieMaker.StoryTimeline.TimeLine
{
    interface IScale
    {
        /// <summary>
        /// 改变Unit大小
        /// </summary>
        double UnitSize { get; set; }
    }
}
