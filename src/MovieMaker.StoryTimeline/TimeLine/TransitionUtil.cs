/*
 * Static helpers that keep the media clips next to a TransitionItem in step with its
 * AddTransitionContent. In a MediaPanel a transition sits at index, with the left clip at index −
 * 1 and the right clip at index + 1. AppTransition pulls the left clip's EndTick in by In and/or
 * pushes the right clip's StartTick on by Out. ChangedDuration applies the reverse change and
 * reports it through UpdateReleationItem. Text and Motion items whose ParentID is the right clip
 * have their Offset shifted by the same Out amount. GetTransitionFrame reads the neighbouring
 * transitions to give a clip its overlap at each end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.StoryTimeline.TimeLine.Media;

namespace MovieMaker.StoryTimeline.TimeLine
{
    class TransitionUtil
    {
        /// <summary>
        /// Expects clips on both sides of index and integer strings in In and Out; int.Parse throws
        /// on anything else. Example: Between with In = 10 and Out = 15, left ticks 0–100 and right
        /// ticks 200–300 gives left 0–90 (Duration 90) and right 215–300 (Duration 85). The right
        /// clip's Text and Motion items get Offset − 15.
        /// </summary>
        public static void AppTransition(MediaPanel mPanel, TransitionItem transitionItem, int index, IList<TimeLineItemControl> itemsList)
        {
            AddTransitionContent content = transitionItem.Tag as AddTransitionContent;
            int transIn = int.Parse(content.In);
            int transOut = int.Parse(content.Out);
            TimeLineItemControl leftControl = mPanel.Children[index - 1] as TimeLineItemControl;
            TimeLineItemControl rightControl = mPanel.Children[index + 1] as TimeLineItemControl;
            TimeLineItemControl currentControl = mPanel.Children[index] as TimeLineItemControl;
            switch (content.TransitionType)
            {
                // In trims only the left clip, by In ticks.
                case TransitionType.In:
                    int moveLeft = transIn;
                    leftControl.EndTick = leftControl.EndTick - moveLeft;
                    leftControl.Duration = leftControl.EndTick - leftControl.StartTick;
                    mPanel.Update(index - 1, index + 1, itemsList);
                    break;
                case TransitionType.Between:
                    leftControl.EndTick = leftControl.EndTick - transIn;
                    leftControl.Duration = leftControl.EndTick - leftControl.StartTick;
                    mPanel.Update(index - 1, index + 1, itemsList);
                    int moveRight = transOut;
                    rightControl.StartTick = rightControl.StartTick + moveRight;
                    rightControl.Duration = rightControl.EndTick - rightControl.StartTick;
                    mPanel.Update(index - 1, index + 1, itemsList);
                    UpdateText(rightControl.ID, itemsList, -transOut);
                    break;
                // Out trims only the right clip, by Out ticks, and shifts its Text and Motion
                // items back by the same amount.
                case TransitionType.Out:
                    rightControl.StartTick = rightControl.StartTick + transOut;
                    rightControl.Duration = rightControl.EndTick - rightControl.StartTick;
                    mPanel.Update(index - 1, index + 1, itemsList);
                    UpdateText(rightControl.ID, itemsList, -transOut);
                    break;
            }
        }

        /// <summary>
        /// Reverses what AppTransition applied. The left clip gets In ticks back on its end and the
        /// right clip gets Out ticks back on its start. Each change is passed to
        /// UpdateReleationItem as a pixel distance, negative for a left-edge move. When
        /// addTransition is given, its values are used instead of the Tag's. The transition's
        /// commands are cleared at the end.
        /// </summary>
        public static void ChangedDuration(MediaPanel mPanel, TransitionItem transitionItem, IList<TimeLineItemControl> itemsList, AddTransitionContent addTransition = null)
        {
            int index = mPanel.Children.IndexOf(transitionItem);
            // Catches both a transition missing from the panel (−1) and one at position 0 with no
            // left neighbour. The right neighbour at index + 1 is expected to exist.
            if (index < 1)
            {
                return;
            }
            double changed = 0;
            AddTransitionContent content = transitionItem.Tag as AddTransitionContent;
            if (addTransition != null)
            {
                content = addTransition;
            }
            TimeLineItemControl leftControl = mPanel.Children[index - 1] as TimeLineItemControl;
            TimeLineItemControl rightControl = mPanel.Children[index + 1] as TimeLineItemControl;
            int transIn = int.Parse(content.In);
            int transOut = int.Parse(content.Out);
            switch (content.TransitionType)
            {
                case TransitionType.In:
                    // The pixel distance is truncated to a whole number before being passed on.
                    changed = (int)TimeConverter.ConvertToDistance(transIn, leftControl.UnitSize);
                    leftControl.EndTick = leftControl.EndTick + transIn;
                    leftControl.Duration = leftControl.EndTick - leftControl.StartTick;
                    leftControl.UpdateReleationItem(itemsList, HorizontalAlignment.Right, changed);
                    break;
                case TransitionType.Between:
                    int moveLeft = transIn;
                    changed = (int)TimeConverter.ConvertToDistance(moveLeft, leftControl.UnitSize);
                    leftControl.EndTick = leftControl.EndTick + moveLeft;
                    leftControl.Duration = leftControl.EndTick - leftControl.StartTick;
                    leftControl.UpdateReleationItem(itemsList, HorizontalAlignment.Right, changed);
                    int moveRight = transOut;
                    changed = (int)TimeConverter.ConvertToDistance(moveRight, rightControl.UnitSize);
                    // Moving the right clip's start earlier lengthens it: StartTick 215 with Out
                    // 15 returns to 200, and Duration grows by 15.
                    rightControl.StartTick = rightControl.StartTick - transOut;
                    rightControl.Duration = rightControl.EndTick - rightControl.StartTick;
                    rightControl.UpdateReleationItem(itemsList, HorizontalAlignment.Left, -changed);
                    UpdateText(rightControl.ID, itemsList, transOut);
                    break;
                case TransitionType.Out:
                    changed = (int)TimeConverter.ConvertToDistance(transOut, leftControl.UnitSize);
                    rightControl.StartTick = rightControl.StartTick - transOut;
                    rightControl.Duration = rightControl.EndTick - rightControl.StartTick;
                    rightControl.UpdateReleationItem(itemsList, HorizontalAlignment.Left, -changed);
                    UpdateText(rightControl.ID, itemsList, transOut);
                    break;
            }
            transitionItem.ClearCommand();
        }

        /// <summary>
        /// Adds duration to the Offset of every Text or Motion item whose ParentID is mItemID.
        /// Other item types and a null list are left alone.
        /// </summary>
        private static void UpdateText(Guid mItemID,IList<TimeLineItemControl> itemsList,int duration)
        {
            IEnumerable<TimeLineItemControl> rList=itemsList?.Where(t => t.ParentID == mItemID);
            if (rList != null)
            {
                foreach (var item in rList)
                {
                    if (item.TimeLineItemType==TimeLineItemType.Text ||
                        item.TimeLineItemType==TimeLineItemType.Motion)
                    {
                        item.Offset += duration;
                    }
                }
            }
        }

        /// <summary>
        /// Sets inFrame from a left transition of type Out or Between, using its Out value, and
        /// outFrame from a right transition of type In or Between, using its In value. Example: a
        /// left Between with Out "12" and a right In with In "8" give 12 and 8. Neighbours that are
        /// not active transitions, have another type or have no AddTransitionContent leave the
        /// caller's values unchanged. The clip must lie inside a MediaPanel.
        /// </summary>
        public static void GetTransitionFrame(TimeLineItemControl itemControl, ref int inFrame, ref int outFrame)
        {
            MediaPanel parentPanel = itemControl.FindVisualParent<MediaPanel>();
            int index = parentPanel.Children.IndexOf(itemControl);
            if (index >0)
            {
                TransitionItem leftTransition = parentPanel.Children[index - 1] as TransitionItem;
                if (leftTransition != null && leftTransition.ContainElement)
                {
                    AddTransitionContent leftContent = leftTransition.Tag as AddTransitionContent;
                    if (leftContent != null)
                    {
                        // 转换时间到帧
                        int leftKey = TimeConverter.ConverterToFrame(leftContent.Duration);
                        switch (leftContent.TransitionType)
                        {
                            case TransitionType.Out:
                                inFrame = int.Parse(leftContent.Out);
                                break;
                            case TransitionType.Between:
                                inFrame = int.Parse(leftContent.Out);
                                break;
                        }
                    }
                }
            }
            // The right lookup is bounds-checked, so the last clip in the panel gets no outFrame
            // change.
            TransitionItem rightTransition = index + 1 < parentPanel.Children.Count ? parentPanel.Children[index + 1] as TransitionItem : null;
            if (rightTransition != null && rightTransition.ContainElement)
            {
                AddTransitionContent rightContent = rightTransition.Tag as AddTransitionContent;
                if (rightContent != null)
                {
                    // 转换时间到帧
                    int rightKey = TimeConverter.ConverterToFrame(rightContent.Duration);
                    switch (rightContent.TransitionType)
                    {
                        case TransitionType.In:
                            outFrame = int.Parse(rightContent.In);
                            break;
                        case TransitionType.Between:
                            outFrame = int.Parse(rightContent.In);
                            break;
                    }
                }
            }
        }
    }
}
