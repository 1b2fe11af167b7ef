/*
 * Paints a striped track background straight into the drawing context, without child elements.
 * Rows alternate between two brushes from the bottom up, with optional border lines and centred
 * "TrackN" labels on top. A DrawingVisual is placed as an extra visual at index 0, and the real
 * Canvas children shift up by one. Measuring reports the farthest extent of the positioned
 * children. Nothing is painted in the designer, or while the size or RowHeight is zero.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MovieMaker.StoryTimeline.TimeLine
{
    public class TextPanelCanvas : Canvas
    {
        /// <summary>
        /// Extra visual child reported ahead of the Canvas children. VisualChildrenCount and
        /// GetVisualChild must both account for it.
        /// </summary>
        private DrawingVisual drawingVisual;

        public Brush FirstBackground
        {
            get { return (Brush)GetValue(FirstBackgroundProperty); }
            set { SetValue(FirstBackgroundProperty, value); }
        }

        /// <summary>
        /// Fills rows with an even index, counted from the bottom row as 0. SecondBackground fills
        /// the odd rows.
        /// </summary>
        public static readonly DependencyProperty FirstBackgroundProperty =
            DependencyProperty.Register("FirstBackground", typeof(Brush), typeof(TextPanelCanvas), new PropertyMetadata(Brushes.Transparent));

        public Brush SecondBackground
        {
            get { return (Brush)GetValue(SecondBackgroundProperty); }
            set { SetValue(SecondBackgroundProperty, value); }
        }

        public static readonly DependencyProperty SecondBackgroundProperty =
            DependencyProperty.Register("SecondBackground", typeof(Brush), typeof(TextPanelCanvas), new PropertyMetadata(Brushes.Transparent));

        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        /// <summary>
        /// The default of 0 means nothing is painted until a positive row height is set.
        /// </summary>
        public static readonly DependencyProperty RowHeightProperty =
            DependencyProperty.Register("RowHeight", typeof(double), typeof(TextPanelCanvas), new PropertyMetadata((double)0));

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextPanelCanvas), new PropertyMetadata(Brushes.Black));

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        /// <summary>
        /// Used only for the horizontal lines drawn by DrawBorder.
        /// </summary>
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(TextPanelCanvas), new PropertyMetadata(Brushes.Transparent));

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        /// <summary>
        /// Only Top and Bottom are read, as the heights of each row's top and bottom lines. Left
        /// and Right are ignored.
        /// </summary>
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(TextPanelCanvas), new PropertyMetadata(new Thickness(0)));

        public bool ShowIcon
        {
            get { return (bool)GetValue(ShowIconProperty); }
            set { SetValue(ShowIconProperty, value); }
        }

        public static readonly DependencyProperty ShowIconProperty = DependencyProperty.Register("ShowIcon", typeof(bool), typeof(TextPanelCanvas), new PropertyMetadata(false));

        public TextPanelCanvas()
        { 
            // Aliased edges keep the thin stripes and lines from blurring at fractional positions.
            this.VisualEdgeMode = EdgeMode.Aliased;
            Grid grid = new Grid();
            this.Children.Add(grid);
            drawingVisual = new DrawingVisual();
            this.AddVisualChild(drawingVisual);
        }

        /// <summary>
        /// The added 1 is the drawingVisual, which GetVisualChild returns at index 0.
        /// </summary>
        protected override int VisualChildrenCount => base.VisualChildrenCount + 1;

        protected override Visual GetVisualChild(int index)
        {
          
            if (index == 0)
            {
                return drawingVisual;
            }

            // Shifts the index down by one so the base Canvas children come after the
            // drawingVisual.
            return base.GetVisualChild(index - 1);
        }

        /// <summary>
        /// Unlike the base Canvas, which measures to zero, this returns the bounding extent of the
        /// children. A child with no Left or Top counts as being at 0. For example, a child at Left
        /// 10 with width 50 makes the width 60.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var measuredSize = new Size();
            foreach (UIElement child in InternalChildren)
            {
                double childX = Canvas.GetLeft(child);
                double childY = Canvas.GetTop(child);

                if (double.IsNaN(childX))
                    childX = 0;

                if (double.IsNaN(childY))
                    childY = 0;

                child.Measure(constraint);
                Size childSize = child.DesiredSize;

                if (!double.IsNaN(childSize.Width) && !double.IsNaN(childSize.Height))
                {
                    measuredSize.Width = Math.Max(measuredSize.Width, childX + childSize.Width);
                    measuredSize.Height = Math.Max(measuredSize.Height, childY + childSize.Height);
                }
            }
            return measuredSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Drawing(dc);
            }
        }

        private void Drawing(DrawingContext dc)
        {
            // A transparent pen means the rectangles get no visible outline. Freezing it makes it
            // unmodifiable for the rest of the render pass.
            Pen myPen = new Pen { Thickness = 1, Brush = Brushes.Transparent };

            myPen.Freeze();
            double height = ActualHeight;
            double width = ActualWidth;

            if (!double.IsNaN(height) && height != 0 && !double.IsNaN(width) && width != 0 && RowHeight > 0)
            {
                //绘制背景
                DrawBackground(dc, myPen, width, height);

                //绘制图标
                if (ShowIcon)
                {
                    DrawTick(dc, myPen, width, height);
                }
            }
        }

        private void DrawBackground(DrawingContext dc, Pen myPen, double width, double height)
        {
            int index = 0;
            // Rows are laid out upward from the bottom edge. With height 100 and RowHeight 30, y
            // takes the values 70, 40, 10 and -20, and the last row is clipped at the top.
            for (double y = height - RowHeight; y > -RowHeight; y -= RowHeight)
            {
                var back = index % 2 == 0 ? FirstBackground : SecondBackground;
                dc.DrawRectangle(back, myPen, new Rect(new Point(0, y), new Size(width, RowHeight)));

                // A row that starts exactly at the top edge gets no border lines.
                if (y != 0) DrawBorder(dc, myPen, 0, y, width, RowHeight);
                index++;
            }
        }

        private void DrawBorder(DrawingContext dc, Pen myPen, double left, double top, double width, double height)
        {
            dc.DrawRectangle(BorderBrush, myPen, new Rect(new Point(left, top), new Size(width, BorderThickness.Top)));
            // The bottom line starts one unit above the row's lower edge, so it stays inside the
            // row.
            dc.DrawRectangle(BorderBrush, myPen, new Rect(new Point(left, top + height - 1), new Size(width, BorderThickness.Bottom)));
        }

        private void DrawTick(DrawingContext dc, Pen myPen, double width, double height)
        {
            int index = 0;
            // Only rows that lie fully inside the panel get a label. With height 100 and RowHeight
            // 30, Track1, Track2 and Track3 sit at y 70, 40 and 10, numbered from the bottom.
            for (double y = height - RowHeight; y < height && y >= 0; y -= RowHeight)
            {
                var textOptions = new FormattedText($"Track{index + 1}", System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Arial"), 12, Foreground);
                
                // Covers the row with the Canvas Background, inset by one unit at the top, so it
                // paints over the stripe drawn beneath it.
                dc.DrawRectangle(this.Background, myPen, new Rect(new Point(0, y + 1), new Size(width, RowHeight - 1)));


                // Centres the label horizontally and vertically within its row.
                dc.DrawText(textOptions, new Point((width - textOptions.Width) / 2, y + (RowHeight - textOptions.Height) / 2));
                index++;
            }
        }
    }
}
