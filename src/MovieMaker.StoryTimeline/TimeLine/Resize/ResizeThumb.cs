/*
 * Dragging the left or right edge of a timeline item trims it, and HorizontalAlignment says which
 * edge this thumb is. DragStarted attaches a ResizeAdorner, records StartX in panel coordinates
 * and pauses playback. DragDelta updates the outline and moves or seeks the play line to preview
 * the new edge. DragCompleted removes the outline, snaps the pixel offset to whole time units and
 * queues the trim through ExecuteTrim. StartX is shared across these handlers, and items whose
 * source clip is marked not found are refused at every step.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using MovieMaker.StoryTimeline.TimeLine.Media;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.JsonModels;


namespace MovieMaker.StoryTimeline.TimeLine.Resize
{
    public class ResizeThumb : Thumb
    {
        ResizeAdorner resizeAdorner;
        double StartX;
        double EndX;

        public ResizeThumb()
        {
            this.DragStarted += new DragStartedEventHandler(this.ResizeThumb_DragStarted);
            this.DragDelta += new DragDeltaEventHandler(this.ResizeThumb_DragDelta);
            this.DragCompleted += new DragCompletedEventHandler(this.ResizeThumb_DragCompleted);

        }

        /// <summary>
        /// Audio items keep their clip inside AudioClipContent.ClipData; other items use
        /// ContentData directly as AddClipContent. When no clip content is found, the item counts
        /// as found.
        /// </summary>
        private bool IsNotFound(TimeLineItemControl timeLineItem)
        {
            bool isRawModelNotFound = false;
            AddClipContent addClip = null;

            if (timeLineItem.TimeLineItemType == TimeLineItemType.EnAudio)
            {
                addClip = (timeLineItem.ContentData as AudioClipContent).ClipData;
            }
            else
            {
                addClip = (timeLineItem.ContentData as AddClipContent);
            }

            if (addClip != null)
            {
                isRawModelNotFound = addClip.RawModel.IsNotFound;
            }

            return isRawModelNotFound;
        }

        /// <summary>
        /// The first BeginInvoke queues the work on this thumb's dispatcher. Inside it, TrimSize is
        /// queued again on the item's dispatcher, so the trim runs after the current drag-completed
        /// handling has finished. The tuple holds the panel, the edge and the snapped signed pixel
        /// distance.
        /// </summary>
        void ExecuteTrim(Tuple<TimeLinePanel, HorizontalAlignment, double> tuple)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.DataContext is TimeLineItemControl timeLineItem)
                {
                    timeLineItem.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        timeLineItem.TrimSize(tuple.Item1, tuple.Item2, tuple.Item3);
                    }));


                }
            }));
        }
        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (this.DataContext is TimeLineItemControl timeLineItem)
            {
                if (IsNotFound(timeLineItem) == true)
                {
                    e.Handled = true;
                    return;
                }


                // Turned off for the drag and turned back on in DragCompleted.
                timeLineItem.IsUpdatePlayLine = false;
                resizeAdorner = new ResizeAdorner(timeLineItem);
                AdornerLayer.GetAdornerLayer(timeLineItem).Add(resizeAdorner);
                // StartPoint is in item coordinates for drawing the outline. StartX is in panel
                // coordinates for measuring the offset, and it must use the same space as EndX.
                resizeAdorner.StartPoint = Mouse.GetPosition(timeLineItem);
                TimeLineItemPanel panel = timeLineItem.FindVisualParent<TimeLineItemPanel>();
                StartX = Mouse.GetPosition(panel).X;
                panel?.GetTimeLinePanel()?.Pause();
                e.Handled = true;
            }


        }
        /// <summary>
        /// DraggingThumb’s DragDelta event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this.DataContext is TimeLineItemControl timeLineItem)
            {
                // Deltas are ignored until a DragStarted has created an adorner.
                if (resizeAdorner != null)
                {
                    if (IsNotFound(timeLineItem) == true)
                    {
                        e.Handled = true;
                        return;
                    }
                    resizeAdorner.EndPoint = Mouse.GetPosition(timeLineItem);
                    TimeLineItemPanel panel = timeLineItem.FindVisualParent<TimeLineItemPanel>();
                    EndX = Mouse.GetPosition(panel).X;
                    resizeAdorner.InvalidateVisual();

                    // A positive offset means the pointer has moved right since the drag began.
                    double offset = EndX - StartX;
                    // The left edge is moving right, so the play line follows the new left edge at
                    // Left + offset. For audio over an empty transition, it seeks to the previous
                    // clip's last frame instead.
                    if (offset > 0 && this.HorizontalAlignment == HorizontalAlignment.Left)
                    {
                        TimeLinePanel designer = timeLineItem.FindVisualParent<TimeLinePanel>();
                        if (designer != null)
                        {
                            double left = timeLineItem.Left + offset;
                            if (timeLineItem.TimeLineItemType == TimeLineItemType.EnAudio)
                            {
                                double start = GetStartTime(designer, left, false);

                                // A result of 0 means no empty transition lies under the point, so
                                // a real time of 0 is handled the same way.
                                if (start != 0)
                                {
                                    designer.TimeLineTick.PlayLine.CalcuatePlayLine(start);
                                    designer.Seek((int)start);
                                }
                                else
                                {
                                    designer.TimeLineTick.PlayLine.Move(left, false);
                                }
                            }
                            else
                            {
                                designer.TimeLineTick.PlayLine.Move(left, false);
                            }

                        }

                    }
                    else
                    {
                        // This branch covers the left edge moved left or not at all, and the right
                        // edge in either direction.
                        TimeLinePanel designer = timeLineItem.FindVisualParent<TimeLinePanel>();
                        if (designer != null)
                        {
                            if (this.HorizontalAlignment == HorizontalAlignment.Right)
                            {
                                if (offset > 0)
                                {
                                    // The right edge is being extended, so the play line stays on
                                    // the item's last frame: start 100 and duration 50 give 149.
                                    double start = timeLineItem.StartTime + timeLineItem.Duration - 1;
                                    designer.TimeLineTick.PlayLine.CalcuatePlayLine(start);
                                    designer.Seek((int)start);
                                }
                                else
                                {
                                    // The right edge is moving inward, so the new edge is Left +
                                    // Width + offset: Left 200, Width 80 and offset −30 give 250.
                                    double left = timeLineItem.Left + timeLineItem.Width + offset;
                                    if (timeLineItem.TimeLineItemType == TimeLineItemType.EnAudio)
                                    {
                                        double start = GetStartTime(designer, left, true);

                                        if (start != 0)
                                        {
                                            designer.TimeLineTick.PlayLine.CalcuatePlayLine(start);
                                            designer.Seek((int)start);
                                        }
                                        else
                                        {
                                            designer.TimeLineTick.PlayLine.Move(left, false);
                                        }
                                    }
                                    else
                                    {
                                        designer.TimeLineTick.PlayLine.Move(left, false);
                                    }
                                }
                               
                            }
                            else
                            {
                                // The left edge is moving outward, so the play line stays on the
                                // item's start time; at offset 0 it sits at Left.
                                if (offset < 0)
                                {
                                 
                                    designer.TimeLineTick.PlayLine.CalcuatePlayLine(timeLineItem.StartTime);
                                    designer.Seek((int)timeLineItem.StartTime);
                                }
                                else
                                {
                                    designer.TimeLineTick.PlayLine.Move(timeLineItem.Left + offset, false);
                                }
                            }


                        }
                    }

                }

            }

        }

        /// <summary>
        /// The media panel is scanned for the first TransitionItem whose horizontal span contains
        /// left. If that transition holds no element, its neighbour gives the time: for a left
        /// edge, the previous child's last frame (StartTime + Duration − 1); for a right edge, the
        /// next child's StartTime. The result is 0 when no empty transition matches.
        /// </summary>
        private double GetStartTime(TimeLinePanel design,double left, bool isRight)
        {
            double dStart = 0;
            var children =  design.GetMediaPanel().Children.OfType<TimeLineItemControl>();
            if(children != null)
            {
                foreach(TimeLineItemControl timeLineItemControl  in children)
                {
                    if(timeLineItemControl is TransitionItem)
                    {
                        TransitionItem transitionItem = timeLineItemControl as TransitionItem;
                        if(left >= transitionItem.Left && left<= transitionItem.Left + transitionItem.Width)
                        {
                            if(transitionItem.ContainElement == false)
                            {
                                int index = design.GetMediaPanel().Children.IndexOf(transitionItem);
                                if (isRight == false)
                                {
                                    var preMediaItem = design.GetMediaPanel().Children[index - 1] as TimeLineItemControl;
                                    dStart = preMediaItem.StartTime + preMediaItem.Duration - 1;
                                }
                                else
                                {
                                    var nextMediaItem = design.GetMediaPanel().Children[index + 1] as TimeLineItemControl;

                                    dStart = nextMediaItem.StartTime;

                                }
                                break;
                            }

                        }
                    }
                }


            }
            return dStart;
        }

        /// <summary>
        /// DraggedThumb's DragCompleted event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this.DataContext is TimeLineItemControl timeLineItem)
            {
                if (IsNotFound(timeLineItem) == true)
                {
                    e.Handled = true;
                    return;
                }


                // The points are cleared before removal, so a later render of this adorner draws
                // nothing.
                if (resizeAdorner != null)
                {
                    resizeAdorner.StartPoint = null;
                    resizeAdorner.EndPoint = null;
                    AdornerLayer.GetAdornerLayer(timeLineItem).Remove(resizeAdorner);
                }

                TimeLinePanel designer = timeLineItem.FindVisualParent<TimeLinePanel>();
                // Only selected items are trimmed; for unselected ones the adorner is still
                // removed.
                if (timeLineItem != null && designer != null && timeLineItem.IsSelected)
                {
                    if (this.HorizontalAlignment == HorizontalAlignment.Left)
                    {
                        // After a left-edge drag, the play line goes back to the item's current
                        // left edge.
                        designer.GetPlayLine().Move(timeLineItem.Left, false);
                    }

                    TimeLineItemPanel panel = timeLineItem.FindVisualParent<TimeLineItemPanel>();
                    // This local EndX, not the field, holds the release position that the final
                    // offset is based on.
                    double EndX = Mouse.GetPosition(panel).X;
                    timeLineItem.IsUpdatePlayLine = true;

                    double offset = EndX - StartX;
                    if (offset != 0)
                    {
                        // The offset goes to time units, is truncated to int and comes back to
                        // pixels, so the trim snaps to whole units. A converted value of 3.7 keeps
                        // 3 units, and a drag under one unit gives 0, so no trim is made.
                        double distance = TimeConverter.ConvertToDistance((int)TimeConverter.ConvertFromDistance(offset, panel.UnitSize), panel.UnitSize);
                        if (distance != 0)
                        {
                            ExecuteTrim(new Tuple<TimeLinePanel, HorizontalAlignment, double>(designer,this.HorizontalAlignment, distance));
                        }
                    }
                    else
                    {
                        // A release with no movement only seeks to the item's start and refreshes
                        // the preview with no clip.
                        designer?.Seek((int)timeLineItem.StartTime);
                        designer?.UpdatePreviewEdit(null);
                    }
                    // Trimming a transition changes what is drawn around it, so the whole designer
                    // is redrawn.
                    if (timeLineItem.TimeLineItemType == TimeLineItemType.EnTrans)
                    {
                        designer.InvalidateVisual();
                    }

                    e.Handled = true;

                }


            }

            // The reset also runs when the DataContext is not a TimeLineItemControl, but not after
            // the not-found early return.
            StartX = 0;
            EndX = 0;
        }

    }
}
