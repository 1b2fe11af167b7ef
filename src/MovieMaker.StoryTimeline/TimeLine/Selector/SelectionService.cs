/*
 * Keeps the list of selected timeline items for one panel and keeps each item's IsSelected flag in
 * step with that list. After most changes it broadcasts a selection-changed message that carries
 * the selected ITimeLineItem entries and the play line's start time. Between BeginDragSelection
 * and EndDragSelection, additions skip that broadcast, and EndDragSelection then sends one message
 * for the whole batch. GetSelectedMembers looks for child controls nested inside Border panels
 * whose ParentID matches a given control's ID.
 */
using MovieMaker.Models.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TimeLineItemType = MovieMaker.Models.Model.EnumType.TimeLineItemType;

namespace MovieMaker.StoryTimeline.TimeLine.Selector
{
    public class SelectionService
    {
        /// <summary>
        /// While true, AddToSelection skips the broadcast, but RemoveFromSelection and
        /// ClearSelection still send it.
        /// </summary>
        private bool isDragSelection;
        private Panel parentPanel;
        private List<ISelectable> currentSelection;

        /// <summary>
        /// The list is created on first read, so callers never get null.
        /// </summary>
        public List<ISelectable> CurrentSelection
        {
            get
            {
                if (currentSelection == null)
                {
                    currentSelection = new List<ISelectable>();
                }
                return currentSelection;
            }
        }

        public SelectionService(Panel panel)
        {
            this.parentPanel = panel;
        }

        public void BeginDragSelection()
        {
            if (!isDragSelection)
            {
                isDragSelection = true;
            }
        }

        public void EndDragSelection()
        {
            if (isDragSelection)
            {
                isDragSelection = false;
                // Refreshes only if a drag was in progress, so an unmatched call sends nothing.
                RefreshSelectedItem();
            }
        }

        internal bool SelectItem(ISelectable item)
        {
            SingleSelection(item);
            // After SingleSelection this is always true, because AddToSelection has just put item
            // in the list.
            return this.CurrentSelection.Contains(item);
        }

        internal bool AddToSelection(ISelectable item)
        {
            item.IsSelected = true;
            // IsSelected is set even for an item already in the list, but UpdateSelectedReleation
            // runs only when the item is first inserted, so duplicates are never added.
            if (!this.CurrentSelection.Contains(item))
            {
                CurrentSelection.Add(item);
                item.UpdateSelectedReleation();
            }

            if (!isDragSelection)
            {
                RefreshSelectedItem();
            }

            return true;
        }

        internal void RemoveFromSelection(ISelectable item)
        {
            item.IsSelected = false;
            this.CurrentSelection.Remove(item);
            RefreshSelectedItem();
        }

        internal void ClearSelection()
        {
            this.CurrentSelection.ForEach(item =>
            {
                item.IsSelected = false;
            });
            this.CurrentSelection.Clear();
            RefreshSelectedItem();
        }

        internal void SingleSelection(ISelectable item)
        {
            // Walks backwards so RemoveAt does not shift entries not yet visited; item itself is
            // kept, e.g. [A, B, C] selecting B leaves [B].
            for (int i = CurrentSelection.Count - 1; i >= 0; i--)
            {
                if (CurrentSelection[i] != item)
                {
                    CurrentSelection[i].IsSelected = false;
                    CurrentSelection.RemoveAt(i);
                }
            }
            AddToSelection(item);
        }

        private void RefreshSelectedItem()
        {
            // Only entries that implement ITimeLineItem are sent.
            var list = CurrentSelection.OfType<ITimeLineItem>().ToList();
            var playLine = (parentPanel as TimeLinePanel).GetPlayLine();
            MessengerHelper.Send(MovieMaker.UICommon.EnumType.TimeLineTokenType.SeletedChange, System.Tuple.Create(list, playLine.StartTime));
            playLine.SendToolMessage();
        }

        internal void SelectAll()
        {
            // ClearSelection reads the property, so the list exists before the field is used
            // directly below; it broadcasts an empty selection.
            ClearSelection();
            // Only direct children that implement ISelectable are added, and
            // UpdateSelectedReleation is not called for them.
            currentSelection.AddRange(parentPanel.Children.OfType<ISelectable>());
            currentSelection.ForEach(item =>
            {
                item.IsSelected = true;
            });
        }

        internal IList<ISelectable> GetSelectedMembers(ISelectable item)
        {
            IList<ISelectable> list = new List<ISelectable>();
            // Any item that is not a TimeLineItemControl yields an empty list.
            if (item is TimeLineItemControl itemControl)
            {
                // Searches one level deep: each Border child whose Child is a Panel, then that
                // panel's direct children.
                var bordList = parentPanel.Children.OfType<Border>();
                foreach (Border border in bordList)
                {
                    if (border.Child is Panel panel)
                    {
                        if (panel.Children.Count > 0)
                        {
                            for (int i = 0; i < panel.Children.Count; i++)
                            {
                                if (panel.Children[i] is TimeLineItemControl control)
                                {
                                    // Members are controls whose ParentID equals this item's ID,
                                    // excluding DrawFreeStyle items.
                                    if (control.ParentID == itemControl.ID && control.TimeLineItemType != TimeLineItemType.DrawFreeStyle)
                                    {
                                        list.Add(control);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }
    }
}
