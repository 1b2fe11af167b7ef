/*
 * Handles drag and drop for video items on the timeline. Items for which IsNotFound returns true
 * cannot be dragged; otherwise the base rule decides. On drop, a selected item inside a
 * TimeLinePanel is moved to the start time worked out from the mouse x in the video panel, through
 * ApiClient.AudioMove.
 */
using MovieMaker.Bll.UndoRedo;
using MovieMaker.StoryTimeline.TimeLine.DragDrop;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MovieMaker.StoryTimeline.TimeLine.Video
{
    public class VideoDragThumb : DragThumbBase
    {
        #region Move
        private IExecuteCommand Move(TimeLineItemPanel in_timeLineItemPanel, TimeLineItemControl in_audioControl, int time)
        {
            return null;
        }
        #endregion

        protected override bool CanDragDrop(TimeLineItemControl designerItem)
        {
            if (IsNotFound(designerItem))
            {
                return false;
            }
            return base.CanDragDrop(designerItem);
        }

        protected override void DragDropComplete(TimeLineItemControl designerItem, DragCompletedEventArgs e)
        {
            TimeLinePanel design = designerItem.FindVisualParent<TimeLinePanel>();
            if (design != null && designerItem.IsSelected)
            {
                VideoPanel panel = designerItem.FindVisualParent<VideoPanel>();
                if (design.GetMediaPanel() != null)
                {
                    VideoItem control = designerItem as VideoItem;

                    Point targetPoint = Mouse.GetPosition(panel);
                    // The grab offset is taken off the mouse x and the result clamped at 0: a
                    // mouse at 250 with an offset of 30 gives 220. If x equals the item's current
                    // Left, nothing is sent.
                    double x = Math.Max(targetPoint.X - itemOffsetX, 0);
                    if ((x - designerItem.Left) == 0)
                        return;

                    //检查是否有条件移动(碰撞检查 并不返回 不修改数据库数据）
                    double toTime = -1;

                    // A negative toTime after this call, including the -1 preset if it is left
                    // unchanged, cancels the move.
                    design.CalcuateStartTime(x, ref toTime);
                    if (toTime < 0)
                        return;

                    // The cast drops the fractional part, so 12.7 becomes 12.
                    ApiClient.AudioMove(control, (int)toTime);
                }
            }


        }
    }
}
