/*
 * A canvas that owns one DrawingVisual whose content is drawn from outside through
 * OpenDrawingContext; TimeLineTick opens it on each render to draw the tick lines and then closes
 * it. The visual is exposed as visual child 0, ahead of the regular children, and measuring sizes
 * the canvas to the bounding box of its children.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MovieMaker.StoryTimeline.TimeLine
{
    public class TimeLineTickCanvas : Canvas
    {
        private DrawingVisual drawingVisual;

        public TimeLineTickCanvas()
        {
            // Aliased edges keep the 1-pixel tick lines sharp.
            this.VisualEdgeMode = EdgeMode.Aliased;
            Grid panel = new Grid();
            Children.Add(panel);
            drawingVisual = new DrawingVisual();
            AddVisualChild(drawingVisual);
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return base.VisualChildrenCount + 1;
            }
        }

        /// <summary>
        /// Index 0 is the drawing visual, so base indexes shift down by one, matching the extra
        /// count above.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index == 0) return drawingVisual;
            return base.GetVisualChild(index - 1);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = new Size();
            foreach (UIElement child in InternalChildren)
            {
                if (child == null) { continue; }

                double x = GetLeft(child);
                double y = GetTop(child);

                x = double.IsNaN(x) ? 0 : x;
                y = double.IsNaN(y) ? 0 : y;

                /* Measure each of the Children */
                child.Measure(constraint);

                Size desiredSize = child.DesiredSize;
                if (!double.IsNaN(desiredSize.Width) && !double.IsNaN(desiredSize.Height))
                {
                    size.Width = Math.Max(size.Width, x + desiredSize.Width);
                    size.Height = Math.Max(size.Height, y + desiredSize.Height);
                }
            }

            return size;
        }

        /// <summary>
        /// Each call returns a new context that replaces the visual's previous drawing once it is
        /// closed, so the caller must Close it.
        /// </summary>
        public DrawingContext OpenDrawingContext()
        {
            return drawingVisual.RenderOpen();
        }
    }
}
