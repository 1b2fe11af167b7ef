/*
 * Handles dropping a dragged transition onto another transition slot in a media panel. The target
 * is found by hit-testing the mouse position inside the enclosing MediaPanel. The drop goes ahead
 * only when that slot has media items holding content on both sides and is not the source itself.
 * The move is then handed to ApiClient.TransitionMove with a slot index.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MovieMaker.StoryTimeline.TimeLine.DragDrop;

namespace MovieMaker.StoryTimeline.TimeLine.Media
{
    public class TransitionDragThumb : DragThumbBase
    {
        #region 总方案   Media -> Media
        public TransitionDragThumb()
            : base()
        {
        }

        /// <summary>
        /// A transition can be dragged only while it holds content; any other item falls back to
        /// the base rule.
        /// </summary>
        protected override bool CanDragDrop(TimeLineItemControl designerItem)
        {
            TransitionItem tItem = designerItem as TransitionItem;
            if (tItem != null)
                return tItem.ContainElement;

            return base.CanDragDrop(designerItem);
        }

        protected override void DragDropComplete(TimeLineItemControl designerItem, DragCompletedEventArgs e)
        {

            if (designerItem == null)
                return;

            MediaPanel elementPanel = designerItem.FindVisualParent<MediaPanel>();
            Point elementPoint = Mouse.GetPosition(elementPanel);
            HitTestResult result = VisualTreeHelper.HitTest(elementPanel, elementPoint);
            if (result == null)
                return;

            // The hit element may be nested inside a transition's template, so walking up the
            // visual tree finds the TransitionItem that owns it.
            TransitionItem despTransitionItem = result.VisualHit.FindVisualParent<TransitionItem>();
            if (despTransitionItem == null)
                return;

            //检测目标
            int despIndex = elementPanel.Children.IndexOf(despTransitionItem);
            MediaItem despLeftCtrl = elementPanel.Children[despIndex - 1] as MediaItem;
            MediaItem despRightCtrl = elementPanel.Children[despIndex + 1] as MediaItem;
            if (despLeftCtrl == null || !despLeftCtrl.ContainElement ||
                despRightCtrl == null || !despRightCtrl.ContainElement)
            {
                return;
            }

            //目标不能是自身
            int srcIndex = elementPanel.Children.IndexOf(designerItem);
            if (srcIndex < 0 || despIndex == srcIndex)
                return;

            // With the neighbours at despIndex-1 and despIndex+1 checked as media, integer halving
            // turns the panel index into a slot number: index 3 gives 1, index 1 gives 0.
            ApiClient.TransitionMove(designerItem, despIndex / 2);

        }
        #endregion
        
    }

}
