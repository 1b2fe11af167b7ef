/*
 * Contracts for timeline items, which expose their kind, start and end ticks, maximum and content,
 * and for selectable elements.
 */
using MovieMaker.Models.Model.EnumType;

namespace MovieMaker.Models.Interfaces
{
    public interface ITimeLineItem
    {
        TimeLineItemType TimeLineItemType { get; }
        double StartTick { get; }
        double EndTick { get; }
        double Maximum { get; }
        object ContentData { get; }
    }

    public interface ISelectable
    {
        bool IsSelected { get; set; }
        void UpdateSelectedReleation();
    }
}
