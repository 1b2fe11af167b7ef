/*
 * Media items on the timeline are dragged with this thumb, and it decides whether a drag may start
 * and where a drop lands. A drag is refused when the base class's IsNotFound check fails for the
 * item; otherwise media items may be dragged only when they hold an element. On release, the panel
 * is hit-tested under the mouse to find the target media item. When the target accepts the drop
 * and differs from the source, the item is moved to a timeline index derived from the target's
 * child index.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory.ITF;
using MovieMaker.StoryTimeline.TimeLine.DragDrop;
using System.ComponentModel;
using MovieMaker.DependencyInjection;

namespace MovieMaker.StoryTimeline.TimeLine.Media
{
    public class MediaDragThumb : DragThumbBase
    {
        private readonly ILog m_logger;

        private readonly IUserOperateData m_userOperateData;

        /// <summary>
        /// In designer mode the services are not resolved, so both fields stay null there.
        /// </summary>
        public MediaDragThumb()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            m_logger = Application.Current.GetService<ILog>();
            m_userOperateData = Application.Current.GetService<IUserOperateData>();
        }

        protected override bool CanDragDrop(TimeLineItemControl designerItem)
        {
            MediaItem media = designerItem as MediaItem;
            if (IsNotFound(media) == true)
                return false;
            // Items that are not MediaItem fall back to the base class rule.
            if (media != null)
                return media.ContainElement;
            else
                return base.CanDragDrop(designerItem);
        }

        protected override void DragDropComplete(TimeLineItemControl designerItem, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            MediaPanel panel = designerItem.FindVisualParent<MediaPanel>();

            Point ptContent = Mouse.GetPosition(panel);
            // Hit-testing at the pointer finds the item under the drop point rather than the
            // dragged item's own position.
            HitTestResult htr = VisualTreeHelper.HitTest(panel, ptContent);
            if (htr == null)  //在空白处停止拖放
                return;

            MediaItem mediaItem = htr.VisualHit.FindVisualParent<MediaItem>();
            if (mediaItem == null)
                return;

            // This equals ContainElement || DefaultFirst: the drop is accepted on an item that
            // holds an element, or on an empty one flagged DefaultFirst.
            if (mediaItem.ContainElement || (!mediaItem.ContainElement && mediaItem.DefaultFirst))
            {
                int oldIndex = panel.Children.IndexOf(designerItem);
                int newIndex = panel.Children.IndexOf(mediaItem);

                // A negative oldIndex means the dragged item is not a child of this panel, so
                // nothing is moved; the same index means it was dropped on itself.
                if (oldIndex >= 0 && oldIndex != newIndex)
                {
                    MoveMedia(designerItem, newIndex);
                }
            }
        }

        private void MoveMedia(TimeLineItemControl in_timeLineItemControl, int in_iIndex)
        {
            // Integer division maps two adjacent child indices to one timeline index, e.g.
            // children 4 and 5 both give 2.
            int iNewTimeLineIndex = in_iIndex/2;
            ApiClient.MediaMove(in_timeLineItemControl, iNewTimeLineIndex);
        }

    }
}
