/*
 * Base thumb for dragging a timeline item with a floating preview. DragStarted adds a
 * DragDropAdorner and records the grab offset and the pointer's start X in the item panel,
 * DragDelta updates the end X and redraws the preview, and DragCompleted removes the preview, then
 * either hands the drag to the overridable DragDropComplete or, when nothing moved horizontally,
 * seeks the timeline to the item. Subclasses decide through CanDragDrop and read startX, endX and
 * itemOffsetX.
 */
using MovieMaker.Models.JsonModels;
using MovieMaker.StoryTimeline.TimeLine.Helper;

using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using EnumType = MovieMaker.Models.Model.EnumType;

namespace MovieMaker.StoryTimeline.TimeLine.DragDrop
{
	public class DragThumbBase : Thumb
	{
		private         DragDropAdorner dragDrop;
		protected       double          startX;
		protected       double          endX;
		private         bool            isStartCtrl;
		protected       double          itemOffsetX;

		public DragThumbBase()
		{
			// Handlers are attached only at run time, so the designer never drags.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				this.DragStarted += DragThumb_DragStarted;
				this.DragDelta += DragThumb_DragDelta;
				this.DragCompleted += DragThumb_DragCompleted;
			}
		}

		/// <summary>
		/// Audio items keep their clip data in AudioClipContent.ClipData, other items are the clip
		/// data themselves; the result is false when the item or clip data is missing.
		/// </summary>
		protected bool IsNotFound(TimeLineItemControl timeLineItem)
		{
			bool isNotFound = false;
			AddClipContent addClipContent = null;
			if (timeLineItem != null)
			{
				if (timeLineItem.TimeLineItemType == EnumType.TimeLineItemType.AudioAdd)
				{
					addClipContent = (timeLineItem.ContentData as AudioClipContent).ClipData;
				}
				else
				{
					addClipContent = timeLineItem.ContentData as AddClipContent;
				}
			}

			if (addClipContent != null)
			{
				isNotFound = addClipContent.RawModel.IsNotFound;
			}

			return isNotFound;
		}

		private bool IsDownControl()
		{
			return Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
		}

		private void DragThumb_DragStarted(object sender, DragStartedEventArgs e)
		{
			// Holding Ctrl when the drag starts turns off the preview for the whole drag, since
			// the flag is kept until DragCompleted.
			isStartCtrl = IsDownControl();
			if (isStartCtrl)
			{
				return;
			}
			TimeLineItemControl item = this.DataContext as TimeLineItemControl;
			if (item != null && CanDragDrop(item))
			{
				// Play-line updates from the item stay paused until DragCompleted turns them back
				// on.
				item.IsUpdatePlayLine = false;
				dragDrop = new DragDropAdorner(item);
				var p    = Mouse.GetPosition(item);
				dragDrop.offsetLeft = p.X;
				dragDrop.offsetTop  = p.Y;

				itemOffsetX = p.X;

				TimeLineItemPanel parent = VisualHelper.FindVisualParent<TimeLineItemPanel>(item);
				startX = Mouse.GetPosition(parent).X;
				AdornerLayer.GetAdornerLayer(item).Add(dragDrop);
			}
		}

		private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			if (isStartCtrl)
			{
				return;
			}

			TimeLineItemControl item = this.DataContext as TimeLineItemControl;
			if (item != null && dragDrop != null)
			{
				TimeLineItemPanel parent = VisualHelper.FindVisualParent<TimeLineItemPanel>(item);
				endX = Mouse.GetPosition(parent).X;
				dragDrop.InvalidateVisual();
			}
		}

		private void DragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			isStartCtrl = false;
			TimeLineItemControl item = this.DataContext as TimeLineItemControl;
			if (dragDrop != null)
			{
				var adornerLayer = AdornerLayer.GetAdornerLayer(item);
				adornerLayer.Remove(dragDrop);
				// Any other DragDropAdorner still on the item is removed as well, so no stale
				// preview remains.
				var adorners = adornerLayer.GetAdorners(item);
				if (adorners != null && adorners.Length > 0)
				{
					foreach (var adorner in adorners)
					{
						if (adorner is DragDropAdorner)
						{
							adornerLayer.Remove(adorner);
						}
					}
				}
				dragDrop = null;
			}
			// A Ctrl drag reaches this test too, with startX and endX still 0.
			if (CanDragDrop(item) && e.HorizontalChange != 0)
			{
				DragDropComplete(item, e);
			}
			else
			{
				var panel = VisualHelper.FindVisualParent<TimeLinePanel>(item);
				var time = item.GetCurrentPosition();
				panel.Seek(time);
				panel.UpdatePreviewEdit(null);
			}

			item.IsUpdatePlayLine = true;
			startX = 0;
			endX = 0;
			itemOffsetX = 0;
		}

		protected virtual bool CanDragDrop(TimeLineItemControl designerItem)
		{
			return true;
		}

		protected virtual void DragDropComplete(TimeLineItemControl designerItem, DragCompletedEventArgs e)
		{
		}
	}
}
