/*
 * Drag thumb for items on the text track. When a drag of a selected item ends, it finds the text
 * track under the mouse and converts the pointer's horizontal position into a timeline time. It
 * then hands the move to ApiClient, choosing the text or the animation call by the item's type.
 * IsNotFound filters first whether a drag may start, and the base class makes the final decision.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory.ITF;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using MovieMaker.DependencyInjection;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.StoryTimeline.TimeLine.Helper;

namespace MovieMaker.StoryTimeline.TimeLine.Text
{
    public class TextDragThumb : DragDrop.DragThumbBase
    {
        IUserOperateData m_userOperateData;
        ILog m_logger;

        public TextDragThumb()
        {
            // In the designer the services are not resolved, so both fields stay null there.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            m_logger = Application.Current.GetService<ILog>();
            m_userOperateData = Application.Current.GetService<IUserOperateData>();
        }

        protected override bool CanDragDrop(TimeLineItemControl designerItem)
        {
            if (IsNotFound(designerItem))
                return false;
            return base.CanDragDrop(designerItem);
        }

        private Bll.UndoRedo.IExecuteCommand AnimationMove(TimeLineItemPanel in_targetItemPanel, TimeLineItemControl in_animationItemControl, int time)
        {
            // TrackID is null when the target panel is missing or is not a TextPanel, and that
            // null is passed on to ApiClient.
            var trackId = (in_targetItemPanel as TextPanel)?.TrackID;
            ApiClient.AnimationMove(in_animationItemControl, time, trackId);
            // No undo command is built here; the move is carried out entirely by ApiClient, and
            // callers get null.
            return null;
        }

        private Bll.UndoRedo.IExecuteCommand TextMove(TimeLineItemPanel timeLineItemPanel, TimeLineItemControl textControl, int time)
        {
            var trackId = (timeLineItemPanel as TextPanel)?.TrackID;
            ApiClient.TextMove(textControl, time,trackId);
            return null;
        }

        protected override void DragDropComplete(TimeLineItemControl designerItem, DragCompletedEventArgs e)
        {
            var sourcePanel = VisualHelper.FindVisualParent<TextPanel>(designerItem);
            var timeLinePanel = VisualHelper.FindVisualParent<TimeLinePanel>(designerItem);
            if (designerItem != null && timeLinePanel != null && designerItem.IsSelected)
            {
                var mousePosition = Mouse.GetPosition(timeLinePanel);
                var results = VisualTreeHelper.HitTest(timeLinePanel, mousePosition);
                if(results == null)
                    return;

                // The target track is the TextPanel holding the hit visual, so a drop onto another
                // text row changes the track; it is null when the hit lies outside any TextPanel.
                var targetItemPanel = VisualHelper.FindVisualParent<TextPanel>(results.VisualHit);
                var ctlPosition = Mouse.GetPosition(sourcePanel);
                // The pointer's x within the source panel, less itemOffsetX from the base class,
                // is clamped at 0 before conversion; e.g. pointer at 250 with offset 40 gives x
                // 210. The resulting time is truncated to int.
                double x = System.Math.Max((ctlPosition.X - itemOffsetX), 0);
                double time = 0;
                timeLinePanel.CalcuateStartTime(x, ref time);
                // Items of any other type are ignored, so their drop has no effect.
                if (designerItem.TimeLineItemType == TimeLineItemType.Text)
                    TextMove(targetItemPanel, designerItem, (int) time);
                else if(designerItem.TimeLineItemType == TimeLineItemType.Animation)
                    AnimationMove(targetItemPanel, designerItem, (int)time);
            }
        }
    }
}
