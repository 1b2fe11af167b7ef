/*
 * Lays out realized timeline items in one row of 90 × 90 slots, each at x = 90 × the item's index
 * in the owning ItemsControl's Items. Children whose DataContext is no longer in Items are
 * removed.
 */
using System.Windows;
using System.Windows.Controls;

namespace MovieMaker.StoryTimeline.TimeLine
{
    public class TimeLineVirtualizingStackPanel : VirtualizingStackPanel
    {
        #region arrange

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            UIElementCollection children = InternalChildren;
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            for (int i = 0; i < children.Count; i++)
            {
                UIElement element = children[i];
                int index = itemsControl.Items.IndexOf(((FrameworkElement)element).DataContext);
                if (index > -1)
                {
                    // Example: Items index 3 is placed at x = 270.
                    element.Arrange(new Rect(90*index, 0, 90, 90));
                }
                else
                {
                    RemoveInternalChildRange(i, 1);
                    // Removing the child shifts later children down, so the same slot is examined
                    // again.
                    i--;
                }
            }
            return arrangeSize;
        }



        #endregion
    }
}
