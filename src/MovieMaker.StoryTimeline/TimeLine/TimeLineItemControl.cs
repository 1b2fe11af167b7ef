/*
 * A WPF timeline clip control that keeps its timing in dependency properties and turns that timing
 * into a pixel Width. The properties are StartTime, Duration, Maximum, StartTick, EndTick and
 * UnitSize, and the conversion runs through CalculateWidth and PlaceOnCanvas on load and whenever
 * Duration or UnitSize changes. Mouse handlers pass clicks to the enclosing TimeLinePanel's
 * SelectionService: a plain click selects, Ctrl toggles and Shift selects a range. On release or
 * double-click the handlers also seek the play line to the clip's tick. Several virtual members
 * with empty or null-returning bodies serve as hooks for derived clip types. TrimSize calls the
 * virtual Trim and then raises the direct TrimAfter routed event.
 */
using MovieMaker.Bll.UndoRedo;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.StoryTimeline.TimeLine.DragDrop;
using MovieMaker.StoryTimeline.TimeLine.Interface;
using MovieMaker.UICommon.EnumType;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace MovieMaker.StoryTimeline.TimeLine
{
    public class TimeLineItemControl : ContentView, ITimeLineItem, ISelectable, IScale
    {
        #region Properties
        /// <summary>
        /// Backing field for ID. Both constructors assign it directly, so UpdateReleationItemID
        /// does not run for the initial value.
        /// </summary>
        private Guid id;
        /// <summary>
        /// Only the constructor assigns this, so the type is fixed once the control is created.
        /// </summary>
        private TimeLineItemType timeLineItemType = TimeLineItemType.Media;

        /// <summary>
        /// Setting ID after construction passes the new value to the virtual UpdateReleationItemID
        /// hook, which derived clips can use to re-point related items.
        /// </summary>
        public Guid ID { get => id; set { id = value;UpdateReleationItemID(value); } }
        public Guid ParentID
        {
            get { return (Guid)GetValue(ParentIDProperty); }
            set { SetValue(ParentIDProperty, value); }
        }
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public double StartTime
        {
            get { return (double)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }



        public double Duration
        {
            get { return (double)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public bool PlaceholderMedia
        {
            get;
            set;
        }

        /// <summary>
        /// Upper bound on the clip's length in time units, with a default of 1.0. CalculateWidth
        /// converts it to distance and caps the width at that value, unless ParentID supplies the
        /// cap instead.
        /// </summary>
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double StartTick
        {
            get { return (double)GetValue(StartTickProperty); }
            set { SetValue(StartTickProperty, value); }
        }
        public double EndTick
        {
            get { return (double)GetValue(EndTickProperty); }
            set { SetValue(EndTickProperty, value); }
        }
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        /// <summary>
        /// Scale passed to TimeConverter for every time-to-distance conversion, with a default of
        /// 50. Changing it re-sizes the control through ZoomInOut and PlaceOnCanvas.
        /// </summary>
        public virtual double UnitSize
        {
            get { return (double)GetValue(UnitSizeProperty); }
            set { SetValue(UnitSizeProperty, value); }
        }

        public TimeLineItemType TimeLineItemType
        {
            get { return timeLineItemType; }
        }

        /// <summary>
        /// Canvas.Left of the control. Negative values are ignored, so the previous position stays
        /// in place.
        /// </summary>
        public Double Left
        {

            get
            {
                return Canvas.GetLeft(this);
            }
            set
            {
                if (value >= 0)
                {
                    Canvas.SetLeft(this, value);
                }
                // Whatever value IsUpdatePlayLine had before, the setter leaves it true on exit.
                IsUpdatePlayLine = false;
                if (timeLineItemType != TimeLineItemType.Recorder)
                {
                    TimeLinePanel mPanel = this.FindVisualParent<TimeLinePanel>();
                }
                IsUpdatePlayLine = true;
            }
        }

        /// <summary>
        /// Exposes the element's Tag as the clip's payload. TransitionUtil reads an
        /// AddTransitionContent from the Tag of transition items.
        /// </summary>
        public object ContentData
        {
            get { return Tag; }
        }

        /// <summary>
        /// Direct routing strategy, so only handlers attached to this control receive the event.
        /// TrimSize raises it after Trim.
        /// </summary>
        public event RoutedEventHandler TrimAfter
        {
            add { AddHandler(TrimAfterEvent, value); }
            remove { RemoveHandler(TrimAfterEvent, value); }
        }

        protected virtual void OnTrimAfter(RoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        /// <summary>
        /// TransitionUtil.UpdateText shifts this value on Text and Motion items whose ParentID is a
        /// media clip when that clip's start tick moves.
        /// </summary>
        public int Offset
        {
            get;
            set;
        }

        public bool ContainTime
        {
            get;
            set;
        }

        #endregion
        #region DependencyProperties
        /// <summary>
        /// Defaults to Guid.Empty. A non-empty value makes CalculateWidth take its cap from the
        /// parent media item's Duration instead of Maximum.
        /// </summary>
        public static readonly DependencyProperty ParentIDProperty = DependencyProperty.Register("ParentID", typeof(Guid), typeof(TimeLineItemControl));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(TimeLineItemControl), new PropertyMetadata(string.Empty));
        /// <summary>
        /// The change callback for StartTime has an empty body, so changing StartTime alone neither
        /// moves nor re-sizes the control.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register("StartTime", typeof(double), typeof(TimeLineItemControl), new PropertyMetadata(0.0, OnStartTimeValueChanged));
        /// <summary>
        /// Every change of Duration re-runs PlaceOnCanvas through OnTimeValueChanged.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(double), typeof(TimeLineItemControl), new PropertyMetadata(default(double), OnTimeValueChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(TimeLineItemControl), new PropertyMetadata(1.0, OnMaximumValueChanged));
        public static readonly DependencyProperty StartTickProperty = DependencyProperty.Register("StartTick", typeof(double), typeof(TimeLineItemControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty EndTickProperty = DependencyProperty.Register("EndTick", typeof(double), typeof(TimeLineItemControl), new PropertyMetadata(0.0));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(TimeLineItemControl), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty UnitSizeProperty = DependencyProperty.Register("UnitSize", typeof(double), typeof(TimeLineItemControl), new PropertyMetadata(50.0, OnUnitSizeChanaged));
        private static readonly RoutedEvent TrimAfterEvent = EventManager.RegisterRoutedEvent("TrimAfter", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TimeLineItemControl));
        #endregion



        /// <summary>
        /// Makes default style lookup use this type as the key, so the control's template comes
        /// from a style keyed by TimeLineItemControl.
        /// </summary>
        static TimeLineItemControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeLineItemControl), new FrameworkPropertyMetadata(typeof(TimeLineItemControl)));
        }

        /// <summary>
        /// Runs when the new Maximum is below the current Duration, or when Duration is still 0,
        /// and then recomputes EndTick and Duration from StartTick. Example: Maximum 100 and
        /// StartTick 30 give start = max(100 − 30, 0) = 70 and end = min(70 + 30, 100) = 100, so
        /// EndTick becomes 100 and Duration becomes 70. Setting Duration here triggers
        /// OnTimeValueChanged and so PlaceOnCanvas.
        /// </summary>
        private static void OnMaximumValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeLineItemControl item = d as TimeLineItemControl;
            if (item != null)
            {
                double max = (double)item.GetValue(MaximumProperty);
                double duration = (double)item.GetValue(DurationProperty);
                if (duration > max || duration == 0)
                {
                    double start = Math.Max(max - (double)item.GetValue(StartTickProperty), 0);
                    double end = Math.Min(start + (double)item.GetValue(StartTickProperty), max);
                    item.SetValue(EndTickProperty, end);
                    item.SetValue(DurationProperty, start);
                }
            }
        }
        private static void OnStartTimeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        private static void OnTimeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeLineItemControl item = d as TimeLineItemControl;
            if (item != null)
            {
                item.PlaceOnCanvas();
            }
        }
        /// <summary>
        /// A zoom change goes UnitSize, then ZoomInOut, then PlaceOnCanvas, which recomputes Width
        /// at the new scale.
        /// </summary>
        private static void OnUnitSizeChanaged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeLineItemControl item = d as TimeLineItemControl;
            if (item != null)
            {
                item.ZoomInOut();
            }
        }


        /// <summary>
        /// Generates a new Guid and is the only constructor that binds TimeLineCommands.Properties
        /// and hooks Loaded. Controls built with the Guid overload get neither. Sizing waits for
        /// Loaded because PlaceOnCanvas returns early until the control is loaded.
        /// </summary>
        public TimeLineItemControl(TimeLineItemType itemType)
            : this(Guid.NewGuid(), itemType)
        {
            IsUpdatePlayLine = true;
            CommandBindings.Add(new CommandBinding(TimeLineCommands.Properties, Edit, CanEdit));
            this.Loaded += new RoutedEventHandler(TimeLineItemControl_Loaded);
        }

        /// <summary>
        /// Skips sizing in the designer. Otherwise it gives the first PlaceOnCanvas call a chance
        /// to succeed, since Duration or UnitSize changes made before loading were ignored.
        /// </summary>
        void TimeLineItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            if (IsLoaded)
            {
                PlaceOnCanvas();
            }
        }

        /// <summary>
        /// The base clip reports the Properties command as unavailable. Subclasses can override
        /// this to enable Edit.
        /// </summary>
        protected virtual void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
        }
        /// <summary>
        /// Broadcasts EditOpen = true through MessengerHelper rather than opening an editor
        /// directly.
        /// </summary>
        protected virtual void Edit(object sender, ExecutedRoutedEventArgs e)
        {
           MessengerHelper.Send<bool>(TimeLineTokenType.EditOpen, true);
        }


        /// <summary>
        /// Assigns the id field rather than the ID property, so the UpdateReleationItemID hook is
        /// not invoked for this value.
        /// </summary>
        public TimeLineItemControl(Guid id,TimeLineItemType itemType) : base()
        {
            IsUpdatePlayLine = true;
            this.id = id;
            timeLineItemType = itemType;
        }

        private void ZoomInOut()
        {
            PlaceOnCanvas();
        }
        internal virtual void UpdateReleationItemID(Guid id)
        {

        }


        /// <summary>
        /// Hook that returns the undo/redo commands for items related to this clip after an edge
        /// moves by changed pixels. The base returns null, so callers must accept null.
        /// </summary>
        internal virtual List<IExecuteCommand> UpdateReleationItem(IList<TimeLineItemControl> itemsList, HorizontalAlignment alignment, double changed)
        {
            return null;
        }


        /// <summary>
        /// Removes only DragDropAdorner instances attached to this control and leaves other
        /// adorners in place. It returns early when no adorner layer exists above the control.
        /// </summary>
        private void ClearAdornerLayer()
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
            if (adornerLayer == null)
            {
                return;
            }
            Adorner[] adorners = adornerLayer.GetAdorners(this);
            if (adorners != null)
            {
                foreach (Adorner adorner in adorners)
                {
                    if (adorner is DragDropAdorner)
                    {
                        adornerLayer.Remove(adorner);
                    }
                }
            }
        }

        /// <summary>
        /// Selection happens on the tunnelling preview pass, before child elements see the press.
        /// e.Handled is set to false so the press keeps routing to other handlers.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            ClearAdornerLayer();
            TimeLinePanel mPanel = this.FindVisualParent<TimeLinePanel>();
            if (mPanel != null)
            {
                IContainElement containElement = this as IContainElement;
                // The modifier checks use equality, so Ctrl+Shift matches neither branch and falls
                // through to plain-click selection.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    //if already selected, then unselect
                    if (IsSelected)
                    {
                        mPanel.SelectionService.RemoveFromSelection(this);
                    }
                    //else select it
                    else
                    {
                        mPanel.SelectionService.AddToSelection(this);
                    }
                }
                else if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    SelectedShift(mPanel);
                }
                else
                {
                    // A plain click on an unselected clip replaces the selection only if
                    // CanSelected allows it. On a clip that is already selected it calls
                    // SingleSelection instead.
                    if (!IsSelected)
                    {
                        if (CanSelected())
                        {
                            mPanel.SelectionService.SelectItem(this);
                        }
                    }
                    else
                    {
                        mPanel.SelectionService.SingleSelection(this);
                    }

                }
                // For an IContainElement clip whose ContainElement is false, the selection ends up
                // cleared, whatever the branches above did.
                if (containElement != null && !containElement.ContainElement)
                {
                    mPanel.SelectionService.ClearSelection();
                }
                // Keyboard focus is taken only when the left button is not the one pressed, for
                // example on a right-click.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    Focus();
                }
            }
            e.Handled = false;
        }

        /// <summary>
        /// For clips inside a TimeLineItemPanel, this pauses playback and seeks to GetCurrentTick
        /// before sending EditOpen. IContainElement clips with ContainElement false are skipped.
        /// The Properties command is executed afterwards whether or not a panel was found.
        /// </summary>
        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDoubleClick(e);
            TimeLineItemPanel parentPanel = this.FindVisualParent<TimeLineItemPanel>();
            if (parentPanel != null)
            {
                IContainElement containElement = this as IContainElement;
                if (containElement == null || (containElement != null && containElement.ContainElement))
                {
                    TimeLinePanel timeLinePanel = parentPanel.GetTimeLinePanel();
                    int currentTick = GetCurrentTick(parentPanel);
                    timeLinePanel.Pause();
                    timeLinePanel.Seek(currentTick);

                    MessengerHelper.Send<bool>(TimeLineTokenType.EditOpen, true);
                }
            }
            TimeLineCommands.Properties.Execute(null, this);
        }


        /// <summary>
        /// Hook consulted by plain-click selection and by Shift range selection. The base allows
        /// every clip.
        /// </summary>
        internal virtual bool CanSelected()
        {
            return true;
        }

        /// <summary>
        /// The getter is private, so outside code can only switch the mouse-up seek on or off. The
        /// DefaultValue attribute does not assign anything; both constructors set the value to
        /// true.
        /// </summary>
        [DefaultValue(true)]
        public bool IsUpdatePlayLine
        {
            private get; set;
        }

        /// <summary>
        /// On release, seeks the play line to this clip's tick when IsUpdatePlayLine is set, using
        /// the same ContainElement rule as double-click. It then clears the panel's selected clip
        /// content with null.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            TimeLinePanel mPanel = this.FindVisualParent<TimeLinePanel>();
            if (IsUpdatePlayLine)
            {
                TimeLineItemPanel parentPanel = this.FindVisualParent<TimeLineItemPanel>();
                int currentTick = GetCurrentTick(parentPanel);
                if (parentPanel != null)
                {
                    IContainElement containElement = this as IContainElement;
                    if (containElement == null || (containElement != null && containElement.ContainElement))
                    {
                        mPanel.Seek(currentTick);
                    }
                }
            }
            mPanel?.SelectedClipContent(null);
        }

        public int GetCurrentPosition()
        {
            TimeLineItemPanel parentPanel = this.FindVisualParent<TimeLineItemPanel>();
            return GetCurrentTick(parentPanel);
        }
        /// <summary>
        /// Truncates StartTime to an int. IContainElement clips that are not Media and have
        /// ContainElement false land one tick earlier. Example: StartTime 120.7 gives 120 normally
        /// and (int)119.7 = 119 in that case.
        /// </summary>
        protected virtual int GetCurrentTick(TimeLineItemPanel parentPanel)
        {
            int currentTick = 0;
            IContainElement containElement = this as IContainElement;
            if (containElement != null)
            {
                currentTick = (int)(StartTime + (timeLineItemType == TimeLineItemType.Media ? 0:(containElement.ContainElement == true? 0 :-1)));
            }
            else
            {
                currentTick = (int)StartTime;
            }
            return currentTick;
        }
        /// <summary>
        /// Shift-click range selection across track panels. The last entry of the current selection
        /// is the anchor. The selection is cleared and both the anchor and this clip are located as
        /// (track index, child index). Every selectable clip between them in reading order is
        /// added: the rest of the first track, all of each middle track and the start of the last
        /// track. The anchor is added after the others. An empty selection just adds this clip.
        /// </summary>
        private void SelectedShift(TimeLinePanel parentPanel)
        {
            if (parentPanel.SelectionService.CurrentSelection.Count > 0)
            {
                int count = parentPanel.SelectionService.CurrentSelection.Count - 1;
                if (count < 0)
                {
                    return;
                }
                List<TimeLineItemPanel> itemPanelList = parentPanel.GetAllTimeLineItemPanel();
                TimeLineItemControl firstItem = parentPanel.SelectionService.CurrentSelection[count] as TimeLineItemControl;
                parentPanel.SelectionService.ClearSelection();
                int pIndex = 0, iIndex = 0;
                CalcuateIndex(parentPanel, itemPanelList, firstItem, out pIndex, out iIndex);
                int pIndex2 = 0, iIndex2 = 0;
                CalcuateIndex(parentPanel, itemPanelList, this, out pIndex2, out iIndex2);
                // Orders the two positions so the loop runs forward. Example: an anchor at (1,4)
                // and a click at (3,2) cover tracks 1 to 3, from child 4 on track 1 to child 2 on
                // track 3. Anchor and click on the same track at children 5 and 1 cover children 1
                // to 5.
                int startIndex = pIndex2 > pIndex ? pIndex : pIndex2 == pIndex ? Math.Min(pIndex, pIndex2) : pIndex2;
                int endIndex = pIndex2 > pIndex ? pIndex2 : pIndex2 == pIndex ? Math.Max(pIndex, pIndex2) : pIndex;
                int sChildIndex = pIndex2 > pIndex ? iIndex : pIndex2 == pIndex ? Math.Min(iIndex, iIndex2) : iIndex2;
                int eChildIndex = pIndex2 > pIndex ? iIndex2 : pIndex2 == pIndex ? Math.Max(iIndex, iIndex2) : iIndex;

                for (int i = startIndex; i <= endIndex; i++)
                {
                    TimeLineItemPanel panel = itemPanelList[i];
                    // The + 1 makes the end child inclusive. Middle tracks run from 0 to
                    // Children.Count, and when start and end are the same track both limits apply.
                    int startChildIndex = i == startIndex ? sChildIndex : 0, endChildIndex = i == endIndex ? eChildIndex + 1 : panel.Children.Count;
                    for (int j = startChildIndex; j < endChildIndex; j++)
                    {
                        TimeLineItemControl itemControl = panel.Children[j] as TimeLineItemControl;
                        if (itemControl != null && itemControl.CanSelected() && itemControl != firstItem)
                            parentPanel.SelectionService.AddToSelection(itemControl);
                    }
                }
                parentPanel.SelectionService.AddToSelection(firstItem);
            }
            else
            {
                parentPanel.SelectionService.AddToSelection(this);
            }
        }
        /// <summary>
        /// The control must sit directly inside a TimeLineItemPanel, because its immediate visual
        /// parent is taken as the track. The track index comes from the panel's position in
        /// itemPanelList.
        /// </summary>
        private void CalcuateIndex(TimeLinePanel parentPanel, List<TimeLineItemPanel> itemPanelList, TimeLineItemControl itemControl, out int panelStartIndex, out int itemStartIndex)
        {
            TimeLineItemPanel itemPanel=VisualTreeHelper.GetParent(itemControl) as TimeLineItemPanel;
            panelStartIndex = parentPanel.GetPanelIndex(itemPanelList, itemPanel);
            itemStartIndex = itemPanel.Children.IndexOf(itemControl);
        }

        /// <summary>
        /// Climbs exactly three visual levels (Panel, Border, TimeLinePanel) and calls
        /// SelectedReleation only if that shape matches. Any other nesting does nothing.
        /// </summary>
        public void UpdateSelectedReleation()
        {
            if (VisualTreeHelper.GetParent(this) is Panel controlPanel)
            {
                if (VisualTreeHelper.GetParent(controlPanel) is Border border)
                {
                    if (VisualTreeHelper.GetParent(border) is TimeLinePanel mPanel)
                    {
                        SelectedReleation(mPanel);
                    }
                }
            }
        }
        protected virtual void SelectedReleation(TimeLinePanel timeLinePanel)
        {
        }

        internal void CalcuateStartTime()
        {
           ReCalcuateStartTime();
        }

        protected virtual void ReCalcuateStartTime()
        {
        }

        /// <summary>
        /// Ripples start times to the clips after this one in the same track: each following clip
        /// starts where its predecessor ends. Example: this clip at 100 with Duration 50 puts the
        /// next clip at 150, and if that one lasts 30, the one after it at 180. IContainElement
        /// clips with ContainElement false keep their StartTime, but the chain continues from their
        /// own StartTime + Duration. Every child is expected to be a TimeLineItemControl.
        /// </summary>
        protected virtual void CalcuateBackItemStartTime()
        {
            TimeLineItemPanel parentPanel = VisualTreeHelper.GetParent(this) as TimeLineItemPanel;
            if (parentPanel != null)
            {
                int currentIndex = parentPanel.Children.IndexOf(this);
                if (currentIndex >=0)
                {
                    for (int i = currentIndex + 1; i < parentPanel.Children.Count; i++)
                    {
                        
                        TimeLineItemControl preControl = parentPanel.Children[i - 1] as TimeLineItemControl;
                        double time = preControl.StartTime + preControl.Duration;
                        TimeLineItemControl itemControl = parentPanel.Children[i] as TimeLineItemControl;
                        IContainElement containElement = itemControl as IContainElement;
                        if (containElement == null || containElement.ContainElement)
                        {
                            itemControl.SetValue(StartTimeProperty, time);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only sizes the control and never sets its position. A width of 0, which includes
        /// CalculateWidth's failure result, leaves Width unchanged.
        /// </summary>
        internal virtual void PlaceOnCanvas()
        {
            if (!IsLoaded)
            {
                return;
            }
            double width = CalculateWidth();
            if (width > 0)
            {
                // An exception from assigning Width is swallowed, and the redraw below still runs.
                try
                {
                    Width = width;
                }
                catch
                {
                }

                TimeLineItemPanel parentPanel = this.FindVisualParent<TimeLineItemPanel>();
                if (parentPanel != null)
                {
                    // Media clips also invalidate the TimeLinePanel so it redraws after the size
                    // change.
                    if (TimeLineItemType == TimeLineItemType.Media)
                    {
                        parentPanel.GetTimeLinePanel().InvalidateVisual();
                    }
                }

            }
        }


        /// <summary>
        /// Width is the Duration distance raised to at least MinWidth and then capped at the
        /// Maximum distance, so the cap wins when it is below MinWidth. Clips with a ParentID take
        /// the cap from that media item's Duration, looked up through the TimeLinePanel's media
        /// panel. Any exception returns 0.
        /// </summary>
        protected virtual double CalculateWidth()
        {
            try
            {

                double duration = (double)GetValue(DurationProperty);
                double max = (double)GetValue(MaximumProperty);
                if (ParentID != Guid.Empty)
                {
                    TimeLineItemPanel parentPanel = this.FindVisualParent<TimeLineItemPanel>();
                    if (parentPanel != null)
                    {
                        max = parentPanel.GetTimeLinePanel().GetMediaPanel().GetMediaItemByID(ParentID).Duration;
                    }
                }
                double width =TimeConverter.ConvertToDistance(duration, UnitSize);
                return Math.Min(TimeConverter.ConvertToDistance(max, UnitSize), Math.Max(width, MinWidth));
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Runs the virtual Trim, then raises TrimAfter even when Trim returned null. It hands back
        /// Trim's command list, which may be null.
        /// </summary>
        internal List<IExecuteCommand> TrimSize(TimeLinePanel design, HorizontalAlignment alignment, double changed)
        {
            List<IExecuteCommand> commandList = Trim(design, alignment, changed);
            OnTrimAfter(new RoutedEventArgs(TrimAfterEvent, this));
            return commandList;
        }

        protected virtual List<IExecuteCommand> Trim(TimeLinePanel design, HorizontalAlignment alignment, double changed)
        {
            return null;
        }

        public int GetChangedTime(HorizontalAlignment alignment, double changed)
        {
            return CalculateTime(alignment, changed);
        }
        /// <summary>
        /// Converts a pixel change into time units at the current UnitSize and truncates toward
        /// zero. The base ignores alignment.
        /// </summary>
        protected virtual int CalculateTime(HorizontalAlignment alignment, double changed)
        {
            return (int)TimeConverter.ConvertFromDistance(changed, UnitSize);
        }
    }
}
