/*
 * Draws the drag preview for a timeline item: a half-transparent picture of the item that follows
 * the cursor, placed so the grabbed point stays under the pointer.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;


using EnumType = MovieMaker.Models.Model.EnumType;

namespace MovieMaker.StoryTimeline.TimeLine.DragDrop
{
	public class DragDropAdorner : Adorner
	{
		private TimeLineItemControl mDraggedElement;

		/// <summary>
		/// Where inside the item the pointer was when the drag began; DragThumbBase sets them.
		/// </summary>
		public double offsetLeft;
		public double offsetTop;

		public DragDropAdorner(TimeLineItemControl adornedElement) : base(adornedElement)
		{
			mDraggedElement       = adornedElement;
			// With hit testing off the preview never takes mouse input from the elements beneath
			// it.
			this.IsHitTestVisible = false;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			if (this.AdornedElement != null)
			{
				//获取鼠标坐标
				var p = default(Win32.POINT);
				if (Win32.GetCursorPos(ref p))
				{
					var oP = this.PointFromScreen(new Point(p.X, p.Y));
					AdornedElement.PointFromScreen(oP);

					Rect oRect = Rect.Empty;
					// Text items get a fixed 40 x 30 box centred on the item's footprint: for a
					// 120 x 50 item it is shifted by (120 - 40) / 2 = 40 and (50 - 30) / 2 = 10.
					if (this.mDraggedElement.TimeLineItemType == EnumType.TimeLineItemType.TextAdd)
					{
						const int minWith = 40;
						const int minHeight = 30;

						var w = (mDraggedElement.ActualWidth - minWith)  / 2;
						var h = (mDraggedElement.ActualHeight - minHeight)  / 2;

						oRect = new Rect(oP.X - offsetLeft + w, oP.Y - offsetTop + h, minWith, minHeight);
					}
					else
					{
						oRect = new Rect(oP.X - offsetLeft, oP.Y - offsetTop, mDraggedElement.ActualWidth, mDraggedElement.ActualHeight);
					}

					drawingContext.PushOpacity(0.5);

					if (mDraggedElement.TryFindResource(SystemColors.HighlightBrushKey) is Brush oFillBrush)
					{
						drawingContext.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Transparent, 0.0), oRect);
					}
					drawingContext.DrawRectangle(
							new VisualBrush(mDraggedElement),
							new Pen(Brushes.Transparent, 0.0),
							oRect);
				}
			}
		}

		private void UpdateLocation()
		{
			var oLayer = this.Parent as AdornerLayer;
			if (oLayer != null)
				oLayer.Update(this.AdornedElement);
		}
	}
}
