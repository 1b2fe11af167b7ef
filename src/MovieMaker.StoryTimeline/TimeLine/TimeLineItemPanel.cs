/*
 * Lays out timeline item controls on a canvas as a gapless left-to-right strip. Each child's Left
 * is the previous child's Left plus Width, and its StartTime is the previous child's StartTime
 * plus Duration. Adding, inserting and removing keep that chain intact, either by shifting only
 * the items after a change or by rebuilding every position from zero. A change of UnitSize pushes
 * the new scale into each child before rebuilding. Time queries walk the same ordered children to
 * find an insertion index or the items overlapping a range, and measuring reports the extent of
 * the furthest child.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MovieMaker.DependencyInjection;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Infrastructure.Helpers;

namespace MovieMaker.StoryTimeline.TimeLine
{
    public class TimeLineItemPanel : Canvas
    {
        #region Dependency Properties

        /// <summary>
        /// Distance per time unit used by every child, with a default of 50. Changing it rescales
        /// all children through OnUnitSizeValueChanged.
        /// </summary>
        public static readonly DependencyProperty UnitSizeProperty =
            DependencyProperty.Register("UnitSize", typeof(double), typeof(TimeLineItemPanel),
                new PropertyMetadata(50.0, OnUnitSizeValueChanged));


        /// <summary>
        /// Raised by BeginTransaction and cleared by EndTransaction; because it is protected,
        /// derived panels can read it.
        /// </summary>
        protected bool transaction = false;

        public double UnitSize
        {
            get { return (double)GetValue(UnitSizeProperty); }
            set { SetValue(UnitSizeProperty, value); }
        }

        private static void OnUnitSizeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeLineItemPanel panel = d as TimeLineItemPanel;
            if (panel != null)
            {
                double unitSize = (double)panel.GetValue(UnitSizeProperty);
                // The rescaling goes through the virtual SetUnitSize, so derived panels can
                // override how a new scale is applied.
                panel.SetUnitSize(unitSize);
            }
        }

        /// <summary>
        /// Gives each child the new scale first and only then relays out. OfType skips any child
        /// that is not a TimeLineItemControl.
        /// </summary>
        protected virtual void SetUnitSize(double size)
        {
            System.Collections.Generic.IEnumerable<TimeLineItemControl> items = this.Children.OfType<TimeLineItemControl>();
            if (items != null)
            {
                for (int i = 0; i < items.Count(); i++)
                {
                    TimeLineItemControl itemControl = items.ElementAt(i);
                    if (itemControl != null)
                    {
                        itemControl.UnitSize = size;
                    }
                }

                // Must run after every child has the new UnitSize, because it recomputes each
                // width from Duration and that scale.
                UpdateAllStartTime();
            }
        }
        #endregion

        internal TimeLinePanel GetTimeLinePanel()
        {
            return this.FindVisualParent<TimeLinePanel>();
        }

        public void BeginTransaction()
        {
            transaction = true;
        }
        public void EndTransaction()
        {
            transaction = false;
        }

        /// <summary>
        /// Returns the right edge (Left + Width) of the child at index, which is where the next
        /// item starts. Returns 0 for an empty panel or an index at or past the end. On an empty
        /// panel AddItem passes -1, and the Count check stops it before indexing.
        /// </summary>
        protected double GetLeft(int index)
        {
            double left = 0;

            if (this.Children.Count > 0 && index < this.Children.Count)
            {
                TimeLineItemControl temp = this.Children[index] as TimeLineItemControl;
                left = temp.Left + temp.Width;
            }

            return left;
        }

        /// <summary>
        /// Returns the time at which the child at index ends (StartTime + Duration). Returns 0 for
        /// an empty panel or an index outside the children, so index -1 means starting at the
        /// beginning.
        /// </summary>
        protected double GetStartTime(int index)
        {
            double starTime = 0;
            if (this.Children.Count > 0 && index < this.Children.Count && index >= 0)
            {
                TimeLineItemControl temp = this.Children[index] as TimeLineItemControl;
                starTime = temp.StartTime + temp.Duration;
            }

            return starTime;
        }

        /// <summary>
        /// Appends at the end. For example, a last child with Left 100, Width 50, StartTime 0 and
        /// Duration 2000 puts the new item at Left 150 and StartTime 2000. Both lookups run before
        /// Children.Add, so Count - 1 still points at the previous last child.
        /// </summary>
        internal virtual void AddItem(TimeLineItemControl itemControl)
        {
            double left = GetLeft(this.Children.Count - 1);

            itemControl.UnitSize = this.UnitSize;

            itemControl.Left = left;
            itemControl.StartTime = GetStartTime(this.Children.Count - 1);
            this.Children.Add(itemControl);
            itemControl.PlaceOnCanvas();
        }

        /// <summary>
        /// Takes Left from the right edge of the item before index plus the new item's own left
        /// margin, and StartTime from that item's end. At index 0, Left is just the margin and
        /// StartTime is 0, because GetStartTime(-1) returns 0.
        /// </summary>
        internal virtual void InsertItem(int index, TimeLineItemControl itemControl)
        {
            double left = 0;
            if (index > 0)
            {
                left = GetLeft(index - 1);
            }
            itemControl.Left = left + itemControl.Margin.Left;
            itemControl.StartTime = GetStartTime(index - 1);
            this.Children.Insert(index, itemControl);
            itemControl.PlaceOnCanvas();

            // The items after the new one are shifted by rechaining them from their predecessors;
            // their widths are left as they are.
            UpdateBackTimeLineItem(itemControl);
        }

        /// <summary>
        /// Removing a child leaves a gap, so every start time and left edge is rebuilt from zero
        /// afterwards.
        /// </summary>
        internal virtual void Remove(TimeLineItemControl itemControl)
        {
            this.Children.Remove(itemControl);
            UpdateAllStartTime();
        }

        /// <summary>
        /// Removes children from the last index down, so the indices still to be visited never
        /// shift. No positions are recomputed because nothing is left.
        /// </summary>
        internal virtual void Clear()
        {
            for (int i = this.Children.Count - 1; i >= 0; i--)
            {
                this.Children.RemoveAt(i);
            }
        }

        /// <summary>
        /// Rechains only the items after itemControl. Each one starts at its predecessor's
        /// StartTime + Duration and Left + Width, working forward so each step uses an already
        /// updated predecessor. Returns without changes if itemControl is not a child.
        /// </summary>
        internal virtual void UpdateBackTimeLineItem(TimeLineItemControl itemControl)
        {
            int index = this.Children.IndexOf(itemControl);
            if (index < 0) return;
            for (int i = index + 1; i < this.Children.Count; i++)
            {
                TimeLineItemControl previous = this.Children[i - 1] as TimeLineItemControl;
                double left = previous.Left;
                var current = this.Children[i] as TimeLineItemControl;
                current.StartTime = previous.StartTime + previous.Duration;
                current.Left = left + previous.Width;
            }
        }

        /// <summary>
        /// Rebuilds the whole strip from time 0 and left 0, relying on every child being a
        /// TimeLineItemControl. StoryBoard items keep their own StartTime and Width and do not
        /// advance the running time, but they still take horizontal space. For example, durations
        /// 1000, a StoryBoard item and 500 give start times 0, unchanged and 1000.
        /// </summary>
        internal virtual void UpdateAllStartTime()
        {
            double startTime = 0;
            double left = 0;
            for (int i = 0; i < this.Children.Count; i++)
            {
                TimeLineItemControl itemControl = this.Children[i] as TimeLineItemControl;
                if (itemControl.TimeLineItemType != MovieMaker.Models.Model.EnumType.TimeLineItemType.StoryBoard)
                {
                    itemControl.StartTime = startTime;
                    itemControl.Width = TimeConverter.ConvertToDistance(itemControl.Duration, UnitSize);
                    startTime += itemControl.Duration;
                }
                itemControl.Left = left;
                left += itemControl.Width;
            }
        }
        /// <summary>
        /// Finds the child index where something at the given time belongs. A time inside an item's
        /// (start, end] or in the gap after it gives the index after that item; a time before an
        /// item's start gives that item's index. With items spanning 0 to 1000 and 1000 to 3000,
        /// time 500 gives 1 and time 5000 gives 2. An empty panel gives 0.
        /// </summary>
        internal int GetIndexByTime(int time)
        {
            int index = 0;
            int count = this.Children.Count;
            for (int i = 0; i < count; i++)
            {
                TimeLineItemControl itemControl = this.Children[i] as TimeLineItemControl;
                double itemStartTime = itemControl.StartTime;
                double itemEndTime = itemStartTime + itemControl.Duration;
                // The last child has no successor, so the gap after it extends to double.MaxValue.
                double itemNextStartTime = double.MaxValue;
                if (i + 1 < count)
                {
                    TimeLineItemControl itemNextControl = this.Children[i + 1] as TimeLineItemControl;
                    if (itemNextControl != null)
                    {
                        itemNextStartTime = itemNextControl.StartTime;
                    }
                }

                if (time > itemEndTime && time < itemNextStartTime)
                {
                    index = i + 1;
                    break;
                }
                else if (time > itemStartTime && time <= itemEndTime)
                {
                    index = i + 1;
                    break;
                }
                else if (time < itemStartTime)
                {
                    index = i;
                    break;
                }
                else
                {
                    // Reached when the time equals this item's start, or lies at or past the next
                    // item's start. The loop keeps scanning with i as the fallback index.
                    index = i;
                }

            }

            return index;
        }

        /// <summary>
        /// Collects each child whose span, truncated to whole numbers, touches [startTime,
        /// endTime): one that spans the range start, starts inside the range, or ends inside it.
        /// The third test uses &gt;=, so an item ending exactly at startTime is included; for
        /// example, a range of 1000 to 2000 picks up an item from 0 to 1000.
        /// </summary>
        internal System.Collections.Generic.List<TimeLineItemControl> GetElementsByTime(int startTime, int endTime)
        {
            System.Collections.Generic.List<TimeLineItemControl> items = new System.Collections.Generic.List<TimeLineItemControl>();
            foreach (TimeLineItemControl child in this.Children)
            {
                if (child != null)
                {
                    var currentStart = (int)(child.StartTime);
                    var currentEnd = (int)(child.StartTime + child.Duration);

                    //范围起始时间大于当前片段起始时间
                    if (currentStart <= startTime && currentEnd > startTime)
                    {
                        items.Add(child);
                    }
                    else if (currentStart >= startTime && currentStart < endTime)
                    {
                        items.Add(child);
                    }
                    else if (currentEnd >= startTime && currentEnd < endTime)
                    {
                        items.Add(child);
                    }
                }

            }
            return items;
        }


        /// <summary>
        /// Returns the smallest size that holds every child at its canvas position, measuring each
        /// child against the panel's own constraint.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {

            Size size = new Size();
            foreach (UIElement child in this.InternalChildren)
            {
                // For a UIElement these calls resolve to Canvas.GetLeft and Canvas.GetTop, not to
                // the index-based GetLeft of this class. An unset position is NaN.
                double x = GetLeft(child);
                double y = GetTop(child);

                // Canvas allows children to be positioned outside of its bounds such that
                // parts or all of the children may be invisible.
                // Thus, we need to calculate the desired size of the canvas as the max of
                // each child's position + size rather than just the max size of the children.
                x = double.IsNaN(x) ? 0 : x;
                y = double.IsNaN(y) ? 0 : y;

                // Measure the child.
                try
                {
                    // If a child's measure throws, the error is logged and the loop continues with
                    // whatever DesiredSize the child already had.
                    child.Measure(constraint);
                }
                catch (Exception ex)
                {
                    Application.Current.GetService<ILog>().Log(LogType.Error, "measure timeline item fail.", ex);
                }


                Size childSize = child.DesiredSize;
                // A child with a NaN desired dimension does not widen the panel.
                if (!double.IsNaN(childSize.Width) && !double.IsNaN(childSize.Height))
                {
                    size.Width = Math.Max(size.Width, x + childSize.Width);
                    size.Height = Math.Max(size.Height, y + childSize.Height);
                }
            }

            return size;
        }



    }
}
