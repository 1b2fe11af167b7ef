/*
 * Draws the timeline ruler. For each media item on the TimeLinePanel's media panel that has
 * ContainTime, start-time labels go into this canvas's own DrawingVisual and matching vertical
 * lines go into the linked TimeLineTickCanvas. The last item also gets an end marker, and an extra
 * marker is added at the panel's max time when that time falls well inside an item. The canvas
 * also creates the TimeLinePlayItem playhead on demand as a child whose height follows this
 * canvas. Drawing runs in OnRender, so TimeLinePanel must be set before the first render outside
 * the designer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MovieMaker.StoryTimeline.TimeLine.Media;
using MovieMaker.Infrastructure.Helpers;

namespace MovieMaker.StoryTimeline.TimeLine
{
    public class TimeLineTick : Canvas
    {
        private Typeface fontTypeface;
        private double fontSize;
        /// <summary>
        /// Horizontal offset added to each media item's canvas Left to place its tick line and
        /// label.
        /// </summary>
        private double left = 6.0;
        /// <summary>
        /// Holds the time labels and is redrawn on every render.
        /// </summary>
        private DrawingVisual drawingVisual;
        private TimeLinePlayItem playItem;

        /// <summary>
        /// Both brushes default to Transparent, so ticks and labels stay invisible until a style or
        /// binding sets them.
        /// </summary>
        public static readonly DependencyProperty TickTextBrushProperty
            = DependencyProperty.Register("TickTextBrush", typeof(System.Windows.Media.Brush), typeof(TimeLineTick),
                  new PropertyMetadata(System.Windows.Media.Brushes.Transparent));

        public System.Windows.Media.Brush TickTextBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(TickTextBrushProperty); }
            set { SetValue(TickTextBrushProperty, value); }
        }

        public static readonly DependencyProperty TickLineBrushProperty
            = DependencyProperty.Register("TickLineBrush", typeof(System.Windows.Media.Brush), typeof(TimeLineTick),
                  new PropertyMetadata(System.Windows.Media.Brushes.Transparent));

        public System.Windows.Media.Brush TickLineBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(TickLineBrushProperty); }
            set { SetValue(TickLineBrushProperty, value); }
        }

        /// <summary>
        /// Supplies the media panel and the max time that the ticks are drawn from.
        /// </summary>
        public static readonly DependencyProperty TimeLinePanelProperty
            = DependencyProperty.Register("TimeLinePanel", typeof(TimeLinePanel), typeof(TimeLineTick), new PropertyMetadata(null));

        public TimeLinePanel TimeLinePanel
        {
            get { return (TimeLinePanel)GetValue(TimeLinePanelProperty); }
            set { SetValue(TimeLinePanelProperty, value); }
        }

        /// <summary>
        /// Receives the tick lines. When it is null, the null-conditional calls skip line drawing,
        /// and GetTickLineHeight is not evaluated either.
        /// </summary>
        public static readonly DependencyProperty TimeLineTickCanvasProperty
           = DependencyProperty.Register("TimeLineTickCanvas", typeof(TimeLineTickCanvas), typeof(TimeLineTick), new PropertyMetadata(null));

        public TimeLineTickCanvas TimeLineTickCanvas
        {
            get { return (TimeLineTickCanvas)GetValue(TimeLineTickCanvasProperty); }
            set { SetValue(TimeLineTickCanvasProperty, value); }
        }

        public TimeLineTick()
        {
            // Aliased edge mode keeps the 1-pixel tick lines sharp instead of anti-aliased.
            this.VisualEdgeMode = EdgeMode.Aliased;

            var panel = new Grid();
            this.Children.Add(panel);

            drawingVisual = new DrawingVisual();
            this.AddVisualChild(drawingVisual);

            var fontFamily = new System.Windows.Media.FontFamily("ArialMT");
            var fontStyle = new FontStyle();
            var fontWeight = new FontWeight();
            var fontStretch = new FontStretch();

            // Uses the default style, weight and stretch values with the ArialMT family, at 14
            // units for every label.
            fontTypeface = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);
            fontSize = 14;     // text font size
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return base.VisualChildrenCount;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0) return drawingVisual;
            return base.GetVisualChild(index);
        }

        /// <summary>
        /// Reading this property creates the playhead and adds it as a child on first access.
        /// </summary>
        public TimeLinePlayItem PlayLine
        {
            get
            {
                ShowPlayLine();
                return playItem;
            }
        }

        /// <summary>
        /// The desired size is the bounding box of the children at their Canvas Left and Top, with
        /// unset (NaN) positions treated as 0. For example, a child at left 20 with a desired width
        /// of 5 gives a width of 25.
        /// </summary>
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
        /// Does nothing until the playhead has been created through PlayLine, SetOffset or
        /// ShowPlayLine.
        /// </summary>
        internal void SetPlayLineStartTime(double startTime)
        {
            if (playItem != null)
            {
                playItem.StartTime = startTime;
            }
        }

        public void SetOffset(double splitTop)
        {
            ShowPlayLine();
            PlayLine?.SetSplitOffset(splitTop);
        }

        /// <summary>
        /// Creates the playhead only once, starting at offset 0 and time 0. Its Height is bound to
        /// this canvas's ActualHeight so it spans the whole ruler.
        /// </summary>
        private void ShowPlayLine()
        {
            if (playItem == null)
            {
                playItem = new TimeLinePlayItem();
                playItem.OffsetX = 0;
                playItem.StartTime = 0;
                var bindingHeight = new System.Windows.Data.Binding("ActualHeight") { Source = this };
                playItem.SetBinding(HeightProperty, bindingHeight);

                Children.Add(playItem);
            }
        }

        /// <summary>
        /// Called only inside dcTickLine?. calls, so it runs only when TimeLineTickCanvas is set.
        /// </summary>
        double GetTickLineHeight()
        {
            return TimeLineTickCanvas.ActualHeight;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // In the designer the panel and its media are not present, so drawing is skipped.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            DrawTickLine();
        }

        /// <summary>
        /// The pen is frozen because it is not changed after creation. Both drawing contexts are
        /// closed at the end, which commits the labels and lines.
        /// </summary>
        private void DrawTickLine()
        {
            var pen = new Pen()
            {
                Thickness = 1,
                Brush = TickLineBrush,
            };
            pen.Freeze();

            // RenderOpen replaces whatever the visual drew on the previous render.
            DrawingContext dcText = drawingVisual.RenderOpen();

            MediaPanel mediaPanel = TimeLinePanel.GetMediaPanel();
            List<double> offsetX = new List<double>();

            // 创建 TickLine DrawingContext
            DrawingContext dcTickLine = TimeLineTickCanvas?.OpenDrawingContext();

            IEnumerable<MediaItem> items = mediaPanel.Children.OfType<MediaItem>();
            if (items != null && items.Count() > 0)
            {
                var elements = items.Where(t => t.ContainTime);
                // The panel's max time, used below to place one extra marker inside the media item
                // that contains it.
                double lastEffectItemTime = this.TimeLinePanel.GetMaxTime();
                int i = 0;
                foreach (var item in elements)
                {
                    // Draw each line
                    double posX = left + Canvas.GetLeft(item);

                    if (item.ContainTime)
                    {
                        var formattedTextIn = new FormattedText(TimeConverter.ConvertToString(item.StartTime), CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, fontTypeface, fontSize, TickTextBrush);
                        var endTime = item.StartTime + item.Duration;
                        var formattedTextOut = new FormattedText(TimeConverter.ConvertToString(endTime), CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, fontTypeface, fontSize, TickTextBrush);
                        // The start label and line are drawn for every item except the last. For
                        // the last item they are drawn only when its centred start and end labels
                        // do not overlap. Example: posX 100, width 40 and labels 30 wide give 140
                        // - 15 - 115 = 10 > 0, so both are shown.
                        double lineEndPosX = posX + item.Width;

                        // 最后一个media的开始时间与结束时间重合时，不绘制开始时间
                        if ((i == elements.Count() - 1 && lineEndPosX - formattedTextOut.Width / 2 - (posX + formattedTextIn.Width / 2) > 0) ||
                            i < elements.Count() - 1)
                        {
                            // 绘制时间刻度线，最后一个media开始刻度线
                            dcTickLine?.DrawLine(pen, new Point(posX, 0), new Point(posX, GetTickLineHeight()));

                            offsetX.Add(posX);
                            // Draw each tick
                            dcText.DrawText(formattedTextIn, new Point(posX - formattedTextIn.Width / 2, 12));
                        }

                        // 绘制最后一个media结束刻度线
                        if (i == elements.Count() - 1)
                        {
                            dcTickLine?.DrawLine(pen, new Point(lineEndPosX, 0), new Point(lineEndPosX, GetTickLineHeight()));

                            offsetX.Add(lineEndPosX);
                            // The end label is centred 5 pixels left of the end line. All labels
                            // sit at y = 12.
                            lineEndPosX = lineEndPosX - 5;
                            dcText.DrawText(formattedTextOut, new Point(lineEndPosX - formattedTextOut.Width / 2, 12));
                        }

                        // 每10秒绘制时间刻度线的临界值
                        int intervalTime = 10;
                        var lastEffectItemOffset = lastEffectItemTime - item.StartTime;
                        // The max-time marker is drawn only when it lies more than 10 time units
                        // after the item start and more than 10 before its end. For an item from 0
                        // to 60, a max of 30 is drawn and a max of 55 is not.
                        if ((item.StartTime + intervalTime < lastEffectItemTime && lastEffectItemTime < endTime - intervalTime))
                        {
                            // The marker x is the item's start x plus the time offset converted to
                            // pixels with the item's UnitSize.
                            var lastEffectItemTimePositionX = posX + TimeConverter.ConvertToDistance(lastEffectItemOffset, item.UnitSize);

                            // 绘制时间刻度线
                            dcTickLine?.DrawLine(pen, new Point(lastEffectItemTimePositionX, 0), new Point(lastEffectItemTimePositionX, GetTickLineHeight()));

                            offsetX.Add(lastEffectItemTimePositionX);
                            var formattedTextInLast = new FormattedText(TimeConverter.ConvertToString(lastEffectItemTime), CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, fontTypeface, fontSize, TickTextBrush);
                            lastEffectItemTimePositionX = lastEffectItemTimePositionX - formattedTextInLast.Width / 2;
                            double textPointLeft = posX + formattedTextIn.Width / 2;
                            // The marker line is always drawn, but its label appears only when it
                            // fits between the start label's right half and a point left of the
                            // end label.
                            double textPointRight = lineEndPosX - formattedTextOut.Width - formattedTextInLast.Width / 2;

                            // 进行坐标大小判断，如果过大，则不绘制
                            if (lastEffectItemTimePositionX > textPointLeft && lastEffectItemTimePositionX < textPointRight)
                            {
                                // Draw each tick
                                dcText.DrawText(formattedTextInLast, new Point(lastEffectItemTimePositionX, 12));
                            }
                        }
                    }
                    // i counts only the items with ContainTime, so it lines up with
                    // elements.Count() when finding the last item.
                    i++;
                }
            }

            if (dcTickLine != null) { dcTickLine.Close(); }
            dcText.Close();
        }
    }
}
