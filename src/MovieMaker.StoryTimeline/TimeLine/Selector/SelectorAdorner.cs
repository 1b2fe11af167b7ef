/*
 * A rubber-band selection is drawn over a panel, and when that panel is a TimeLinePanel the band
 * also selects its items. It is created with the drag start point. While the left button is held,
 * each mouse move captures the mouse, begins drag selection, updates the end point, recomputes the
 * selection and redraws. Releasing the button, seen either as a move with no button pressed or as
 * a mouse up, releases capture, removes the adorner from its layer and ends drag selection.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using MovieMaker.StoryTimeline.TimeLine.Helper;


namespace MovieMaker.StoryTimeline.TimeLine.Selector
{
    public class SelectorAdorner : Adorner
    {
        private Point? startPoint;
        private Point? endPoint;

        private Pen rubberbandPen;

        private Panel designerCanvas;



        public SelectorAdorner(Panel designerCanvas, Point? dragStartPoint)
            : base(designerCanvas)
        {
            this.designerCanvas = designerCanvas;

            this.startPoint = dragStartPoint;

            rubberbandPen = new Pen(Brushes.LightSlateGray, 1);
            // Dash array {2} with offset 1 gives equal dashes and gaps of two pen widths.
            rubberbandPen.DashStyle = new DashStyle(new double[] { 2 }, 1);
        }

        private void StartDrag()
        {
            // This is called on every move while the button is held, not only once.
            if (this.designerCanvas is TimeLinePanel designer)
            {
                designer.SelectionService.BeginDragSelection();
            }


        }
        private void EndDrag()
        {
            TimeLinePanel designer = this.designerCanvas as TimeLinePanel;
            if (designer != null)
            {
                designer.SelectionService.EndDragSelection();
            }

            if (designer == null)
                return;

            // After drag selection ends, the designer's selected clip content is cleared with
            // null.
            designer.SelectedClipContent(null);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!IsMouseCaptured)
                    CaptureMouse();
                StartDrag();

                System.Windows.Point currentPosition = e.GetPosition(this);
                // Only Y is clamped, so the band cannot reach above the panel, while X is left
                // free.
                if (currentPosition.Y < 0)
                {
                    currentPosition.Y = 0;
                }
                endPoint = currentPosition;

                UpdateSelection();
                InvalidateVisual();
            }
            else
            {
                // This handles a button released while the mouse-up was not delivered here, and it
                // mirrors OnMouseUp.
                if (IsMouseCaptured)
                    ReleaseMouseCapture();
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(designerCanvas);
                if (layer != null)
                    layer.Remove(this);
                EndDrag();
            }
            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (IsMouseCaptured) ReleaseMouseCapture();

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(designerCanvas);
            if (layer != null)
                layer.Remove(this);

            EndDrag();

            e.Handled = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            dc.DrawRectangle(Brushes.Transparent, null, new System.Windows.Rect(RenderSize));
            // Without a background the OnMouseMove event would not be fired !

            Brush fillBrush = new SolidColorBrush(Colors.LightBlue);
            // A new brush with 10% opacity is created on each render, so the band tints the items
            // without hiding them.
            fillBrush.Opacity = 0.1;
            if (startPoint.HasValue && endPoint.HasValue)
                dc.DrawRectangle(fillBrush, rubberbandPen, new System.Windows.Rect(startPoint.Value, endPoint.Value));
        }

        /// <summary>
        /// The selection is cleared and rebuilt on each move, so items that leave the band are
        /// deselected. Each item's descendant bounds are transformed into the canvas space, which
        /// is the space the band points were taken in.
        /// </summary>
        private void UpdateSelection()
        {
            TimeLinePanel designer = this.designerCanvas as TimeLinePanel;
            if(designer != null)
            {
                // With no children, the method returns before clearing, so any earlier selection
                // stays.
                if (designer.Children.Count == 0)
                    return;

                designer.SelectionService.ClearSelection();
                // Rect(Point, Point) normalizes corners, so dragging up or left still gives a
                // positive-size band.
                Rect rubberBand = new Rect(startPoint.Value, endPoint.Value);

                List<TimeLineItemPanel> items = VisualHelper.FindVisualChild<TimeLineItemPanel>(designer);
                if (items != null)
                {
                    foreach(TimeLineItemPanel panel in items)
                    {
                        for(int i = 0; i < panel.Children.Count; i++)
                        {
                            TimeLineItemControl item = panel.Children[i] as TimeLineItemControl;
                            if (item == null)
                                continue;

                            Rect itemRect = VisualTreeHelper.GetDescendantBounds(item);
                            Rect itemBounds = item.TransformToAncestor(designerCanvas).TransformBounds(itemRect);

                            // Items are selected only when they touch the band and their own
                            // CanSelected allows it.
                            if (rubberBand.IntersectsWith(itemBounds) && item.CanSelected())
                            {
                                designer.SelectionService.AddToSelection(item);
                            }
                        }
                    }
                }
            }
        }
    }
}
