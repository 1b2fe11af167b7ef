/*
 * While a timeline item is being trimmed, a 2-pixel outline is drawn over it to mark the span
 * between the drag start and the current pointer. ResizeThumb sets StartPoint and EndPoint in the
 * item's coordinates and calls InvalidateVisual. Nothing is drawn unless both points are set and
 * the item is selected.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace MovieMaker.StoryTimeline.TimeLine.Resize
{
    internal class ResizeAdorner : Adorner
    { 
        TimeLineItemControl timeLineItem;
        TimeLineItemPanel panel;
        Brush trimLineBrush;

        private Point? startPoint;
        private Point? endPoint;

        public ResizeAdorner(TimeLineItemControl adornedElement) : base(adornedElement)
        {
            // The brush is looked up through this adorner's resource chain when it is built, so
            // the same brush is used for the whole drag.
            trimLineBrush = this.FindResource("ReSizeBorderBrush") as Brush;
            timeLineItem = adornedElement;
            panel = VisualTreeHelper.GetParent(adornedElement) as TimeLineItemPanel;

        }
        public Point? StartPoint { get => startPoint; set => startPoint = value; }
        public Point? EndPoint { get => endPoint; set => endPoint = value; }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (startPoint.HasValue && endPoint.HasValue)
            {
                if(timeLineItem.IsSelected == true)
                {
                    // Min and Abs let the outline work when dragging leftwards: start X 50 and end
                    // X 20 give a rectangle at 20 with width 30.
                    double left = Math.Min(startPoint.Value.X, endPoint.Value.X);
                    double distance = Math.Abs(endPoint.Value.X - startPoint.Value.X);
                    // Y starts at 1 and the height is reduced by 2, which keeps the rectangle one
                    // pixel in from the item's top and bottom edges.
                    drawingContext.DrawRectangle(Brushes.Transparent,
                        new Pen(trimLineBrush, 2), new System.Windows.Rect(left, 1, distance, this.AdornedElement.RenderSize.Height - 2));
                }
            }

        }


    }
}
