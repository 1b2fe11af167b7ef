/*
 * Contract exposing one settable flag about an item's container element.
 */
namespace MovieMaker.StoryTimeline.TimeLine.Interface
{
    interface IContainElement
    {
        /// <summary>
        /// Item中的容器元素
        /// </summary>
        bool ContainElement { get; set; }
    }
}
