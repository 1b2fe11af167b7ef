/*
 * Handles a drag on the thumb inside a selected timeline item: audio items in the selection shift
 * by the horizontal delta, every selected item recomputes its start time, and the item panel and
 * root panel are measured again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;
using System.Windows.Media;

namespace MovieMaker.StoryTimeline.TimeLine.DragDrop
{
	/// <summary>
	/// 拖动功能
	/// </summary>
	public class DragThumb : Thumb
	{
		public DragThumb()
		{
			this.DragDelta += new DragDeltaEventHandler(this.DragThumb_DragDelta);
		}

		/// <summary>
		/// 拖动处理
		/// </summary>
		/// <param name="sender"><see cref="Thumb"/>的Drag功能的DataContext继承自<see cref="TimeLineItemControl"/></param>
		/// <param name="e"></param>
		void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			TimeLineItemControl dragItem = DataContext as TimeLineItemControl;
			var panel = VisualTreeHelper.GetParent(dragItem) as TimeLineItemPanel;
			// The root TimeLinePanel sits two visual levels above the item panel; its selection
			// service lists the items to move.
			var roolPanel = VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(panel) as FrameworkElement) as TimeLinePanel;

			if (dragItem != null && roolPanel != null && dragItem.IsSelected)
			{
				double dragItemLeft = double.MaxValue;
				double dragItemTop = double.MaxValue;
				var seleceds = roolPanel.SelectionService.CurrentSelection.OfType<TimeLineItemControl>();
				foreach (var item in seleceds)
				{
					var left = Canvas.GetLeft(item);
					var top = Canvas.GetTop(item);
					dragItemLeft = double.IsNaN(left) ? 0 : Math.Min(left, dragItemLeft);
					dragItemTop = double.IsNaN(top) ? 0 : Math.Min(top, dragItemTop);
				}
				// Clamping to minus the smallest left keeps the leftmost item at 0 or more:
				// leftmost at 30 and a change of -50 give -30. A NaN position counts as 0, which
				// allows no leftward move.
				double deltaHorizontal = Math.Max(-dragItemLeft, e.HorizontalChange);
				double deltaVertical = Math.Max(-dragItemTop, e.VerticalChange);
				foreach (var item in seleceds)
				{
					var left = Canvas.GetLeft(item);
					var top = Canvas.GetTop(item);
					if (double.IsNaN(left)) left = 0;
					if (double.IsNaN(top)) top = 0;
					if (item.TimeLineItemType == Models.Model.EnumType.TimeLineItemType.AudioAdd)
						item.Left = left + deltaHorizontal;
					item.CalcuateStartTime();
				}
				panel.InvalidateMeasure();
				roolPanel.InvalidateMeasure();
				roolPanel.InvalidateVisual();
				e.Handled = true;
			}
		}
	}
}
