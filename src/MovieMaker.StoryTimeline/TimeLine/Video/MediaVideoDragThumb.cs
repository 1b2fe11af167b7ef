/*
 * Handles the end of a drag for a media video item. When the dragged item is selected inside a
 * TimeLinePanel, it hit-tests the mouse there and takes the mouse x in the video panel's
 * coordinates. It then scans the media panel for the first media item that holds content and whose
 * horizontal span covers that x; text-effect media end the handling. From the found media item it
 * looks up the video panel item whose ParentID matches its ID.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MovieMaker.StoryTimeline.TimeLine.DragDrop;
using MovieMaker.StoryTimeline.TimeLine.Media;

namespace MovieMaker.StoryTimeline.TimeLine.Video
{
    public class MediaVideoDragThumb : DragThumbBase
    {
        public MediaVideoDragThumb()
            : base()
        {
        }



        protected override void DragDropComplete(TimeLineItemControl designerItem, DragCompletedEventArgs e)
        {
            VideoPanel despVideoCanvas = designerItem.FindVisualParent<VideoPanel>();
            TimeLinePanel design = designerItem.FindVisualParent<TimeLinePanel>();

            if (designerItem != null && design != null && designerItem.IsSelected)
            {

                Point selectElementPoint = Mouse.GetPosition(design);
                design.GetTextPanel();
                HitTestResult resultM = VisualTreeHelper.HitTest(design, selectElementPoint);
                if (resultM == null)
                    return;

                Point selectVideoPoint = Mouse.GetPosition(despVideoCanvas);
                MediaItem mItem = null;
                var items = design.GetMediaPanel().Children.OfType<MediaItem>();
                if (items != null)
                {
                    double ptl = selectVideoPoint.X;
                    foreach (MediaItem item in items)
                    {
                        double left = Canvas.GetLeft(item);
                        // Both edges are inclusive, so an x exactly on a shared edge matches
                        // whichever item comes first in the panel's children.
                        if (ptl >= left && ptl <= left + item.Width && item.ContainElement)
                        {
                            mItem = item;
                            break;
                        }
                    }
                }
                if (mItem == null || mItem.IsTextEffect)
                    return;
                var videoItem = despVideoCanvas.Children.OfType<TimeLineItemControl>().FirstOrDefault(t => t.ParentID == mItem.ID);
            }
        }
    }
}
