/*
 * Hosts the story timeline: a WPF user control that turns commands, keyboard shortcuts and
 * messenger messages into timeline edits, most of which go to ApiClient or to timeLinePanel. Setup
 * happens in two stages. The first Loaded resolves the services, builds the zoom queue and
 * subscribes to material and project messages. RegisterCommand, called from outside, adds
 * class-wide command and input bindings. Project new, open and save share one path: the user is
 * first asked whether to save the current project, and a failed save loops through retry prompts.
 * ReSizePanel and SetOffset keep the empty filler border and the playhead tick in line with the
 * track heights and the vertical scroll.
 */
using MovieMaker.Config;
using MovieMaker.Config.Model;
using MovieMaker.DependencyInjection;
using MovieMaker.GAService.ITF;
using MovieMaker.GAService.Models;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Base;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.PropertyEditModel;
using MovieMaker.Models.Model.RatioModel;
using MovieMaker.MVVM.Messeger;
using MovieMaker.StoryTimeline.TimeLine;
using MovieMaker.StoryTimeline.TimeLine.Cache;
using MovieMaker.StoryTimeline.TimeLine.Helper;
using MovieMaker.StoryTimeline.TimeLine.Media;
using MovieMaker.StoryTimeline.TimeLine.Text;
using MovieMaker.StoryTimeline.TimeLine.Video;
using MovieMaker.StoryTimeline.VMLightEntry;
using MovieMaker.UICommon;
using MovieMaker.UICommon.Dialog;
using MovieMaker.UICommon.EnumType;
using MovieMaker.UICommon.ITF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Point = System.Windows.Point;
using UserControl = System.Windows.Controls.UserControl;
using EnumType = MovieMaker.Models.Model.EnumType;

namespace MovieMaker.StoryTimeline
{
    /// <summary>
    /// TimeLineControl.xaml 的交互逻辑
    /// </summary>
    public partial class TimeLineControl : UserControl
    {
        /// <summary>
        /// Zoom level of the timeline, 50 by default. Each change goes through
        /// OnUnitSizeValueChanged into unitSizeCache rather than straight to timeLinePanel.
        /// </summary>
        public static readonly DependencyProperty UnitSizeProperty =
        DependencyProperty.Register("UnitSize", typeof(double), typeof(TimeLineControl), new PropertyMetadata(50.0, OnUnitSizeValueChanged));
        /// <summary>
        /// Read from AppConfig once, when the type is first used. SaveProjectByRetry shuts the
        /// application down once _retryCount goes above this value.
        /// </summary>
        private static readonly int RetryMaxCount = CachedConfigContext.Current.Get<AppConfig>().SaveProjectRetryMaxCount;
        /// <summary>
        /// OnCanAddTrack enables adding a text track only while fewer than this many text panels
        /// exist.
        /// </summary>
        private const int MAX_TEXT_TRACK = 9;

        /// <summary>
        /// Built in the first Loaded with SetUnitSize as its callback. Before that it is null, so
        /// PushUnit drops any size pushed earlier.
        /// </summary>
        private CacheStack<double> unitSizeCache;
        private ILog m_logger;
        private IFileOpration m_fileOpration;
        private IGAService _gAService;
        private MessageEntry m_messageEntry;
        private IDialogService _DialogService;
        /// <summary>
        /// Counts save attempts in one retry sequence. It is set back to zero on success, when the
        /// user cancels, and before shutdown.
        /// </summary>
        private int _retryCount = 0;

        public double UnitSize
        {
            get { return (double)GetValue(UnitSizeProperty); }
            set { SetValue(UnitSizeProperty, value); }
        }

        public MediaPanel MediaPanel
        {
            get { return mediaPanel; }
        }

        public VideoPanel MediaVideoPanel
        {
            get { return mediaVideoPanel; }
        }

        /// <summary>
        /// Property-changed callback for UnitSize. It forwards the current value to PushUnit, and
        /// does nothing when d is not a TimeLineControl.
        /// </summary>
        private static void OnUnitSizeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeLineControl timeLineControl = d as TimeLineControl;
            if (timeLineControl != null)
            {
                double unitValue = (double)timeLineControl.GetValue(UnitSizeProperty);

                timeLineControl.PushUnit(unitValue);
            }
        }

        public void PushUnit(double size)
        {
            unitSizeCache?.Push(size);
        }

        /// <summary>
        /// Callback handed to unitSizeCache. It records a zoom use, then queues the new size for
        /// timeLinePanel at Background priority, so it runs after pending input and render work.
        /// </summary>
        private void SetUnitSize(double size)
        {
            _gAService?.RecordBehavior(new UseZoomtimeline());
            timeLinePanel.Dispatcher.BeginInvoke(new Action(() =>
            {
                timeLinePanel.UnitSize = size;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Loaded is raised again whenever the control re-enters the visual tree; this flag limits
        /// the service and messenger setup to the first time.
        /// </summary>
        private bool isFirst = true;
        /// <summary>
        /// False while an undo or redo is running; OnUndo and OnRedo return at once when they see
        /// it false.
        /// </summary>
        private bool isComplete = true;
        public TimeLineControl()
        {
            InitializeComponent();
            // In the designer the constructor stops here, so no Loaded, resize or drag-leave
            // handlers are attached.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            Loaded += TimeLineControl_Loaded;
            // Every size change recomputes the filler border height and the playhead tick offset.
            this.SizeChanged += (sender, e) =>
            {
                ReSizePanel();
            };

            // When a drag leaves the control, the drop adorner drawn by timeLinePanel is removed.
            DragDrop.AddDragLeaveHandler(this, new DragEventHandler(DragLeaveEventHandler));
        }

        private void DragLeaveEventHandler(object sender, DragEventArgs e)
        {
            timeLinePanel?.ClearAdorner();
        }

        private void TimeLineControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirst == false)
                return;

            isFirst = false;
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                // Services are resolved here, and InitRegister must run after this: its message
                // handlers use m_logger, m_fileOpration and _DialogService.
                _DialogService = Application.Current.GetService<IDialogService>();
                m_logger = Application.Current.GetService<ILog>();
                m_fileOpration = Application.Current.GetService<IFileOpration>();
                _gAService = Application.Current.GetService<IGAService>();
               
                unitSizeCache = new CacheStack<double>(this.SetUnitSize, 500);
                m_messageEntry = new MessageEntry();

                // Gives the panel the same behavior recorder so its own operations can be logged.
                timeLinePanel.GAService = _gAService;
                InitRegister();
            }
            // This subscription runs even in design mode, outside the service block above.
            mediaPanel.DeleteClipAfter += MediaPanel_DeleteClipAfter;
            // The paste command is created only if videoPanel has none, so the video track gets
            // exactly one binding to timeLinePanel's paste handlers.
            if (videoPanel.PasteCommand == null)
            {
                CommandBase videoPasteCommand = new CommandBase(timeLinePanel.OnPasteClip, timeLinePanel.OnCanPaste);
                videoPanel.AddPasteCommand(videoPasteCommand);
            }
        }

        /// <summary>
        /// Keeps the horizontal scroll at the same proportion of the scrollable width after a clip
        /// is removed. Example: offset 300 of 600 scrollable gives rate 0.5; content 2000, viewer
        /// 800 and right margin 20 give (2000-800+20+18)*0.5 = 619. An unscrollable or left-aligned
        /// view is left as it is.
        /// </summary>
        private void MediaPanel_DeleteClipAfter(MediaPanel mediaPanel, int index)
        {
            if (viewer.ScrollableWidth <= 0)
            {
                return;
            }
            if (viewer.ContentHorizontalOffset <= 0)
                return;
            double rate = viewer.ContentHorizontalOffset / viewer.ScrollableWidth;
            double newMoveWidth = mediaPanel.GetContentItemWidth() - viewer.ActualWidth
                + timeLinePanel.Margin.Right+18;//滚动条宽度
            newMoveWidth *= rate;
            viewer.ScrollToHorizontalOffset(newMoveWidth);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Only textItemsControl is invalidated; the null test is on timeLinePanel.
        /// </summary>
        private void RefreshTextPanel()
        {
            if (timeLinePanel != null)
            {
                textItemsControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// Sizes the filler border and places the playhead tick. Example: 3 text tracks count 3*44
        /// = 132. With panels of 90, 60 and 50 and a control height of 600, the filler is
        /// 600-332-60 = 208. A negative result is clamped to 10.
        /// </summary>
        private void ReSizePanel()
        {
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                double textPanelHeight = textItemsControl.Children.Count * 44;
                double h = textPanelHeight + mediaPanel.ActualHeight
                    + mediaVideoPanel.ActualHeight + videoPanel.ActualHeight;
                var emptyH = Math.Max(this.ActualHeight - h - 60, 10);
                if (!double.IsNaN(emptyH))
                {
                    EmptyBorder.Height = emptyH;
                }
                // Tick offset = filler + text tracks + two thirds of the media panel height + the
                // tick's top margin. With the example above, that is 208+132+60 plus the margin.
                var offset = emptyH + textPanelHeight + mediaPanel.ActualHeight * 2 / 3 + timeLineTick.Margin.Top;
                timeLineTick.Height = mainBorder.ActualHeight - 30;
                timeLineTick.SetOffset(offset);
                timeLineTick.InvalidateVisual();
            }
        }

        /// <summary>
        /// Registers class-level bindings, so every instance of controlType, TimeLineItemControl,
        /// TimeLineControl and ContextMenu routes these commands. The handlers belong to this
        /// instance's timeLinePanel. It also subscribes to copy and set-editing messages.
        /// </summary>
        public void RegisterCommand(Type controlType)
        {
            RoutedUICommand copyclipCommand = new RoutedUICommand("CopyClip", "CopyClip", typeof(TimeLineCommands));
            RoutedUICommand pasteclipCommand = new RoutedUICommand("PasteClip", "PasteClip", typeof(TimeLineCommands));

            // Alt+E runs the Properties command, which ItemEdit handles for controlType.
            KeyBinding trimkeyBinding = new KeyBinding(TimeLineCommands.Properties, Key.E, ModifierKeys.Alt);//改变为直接打开裁剪菜单
            KeyBinding copyeKeyBinding = new KeyBinding(copyclipCommand, Key.C, ModifierKeys.Control);
            // The parameter carries the command's name, "CopyClip" or "PasteClip", to the copy and
            // paste handlers.
            copyeKeyBinding.CommandParameter = copyclipCommand.Name;
            KeyBinding pasteKeyBinding = new KeyBinding(pasteclipCommand, Key.V, ModifierKeys.Control);
            pasteKeyBinding.CommandParameter = pasteclipCommand.Name;

            CommandManager.RegisterClassCommandBinding(controlType,
                   new CommandBinding(TimeLineCommands.AutoSize,
                   OnAutoSize,
                   OnCanAutoSize));
            CommandManager.RegisterClassCommandBinding(controlType,
                   new CommandBinding(TimeLineCommands.Undo,
                   OnUndo,
                   OnCanUndo));
            CommandManager.RegisterClassCommandBinding(controlType,
                 new CommandBinding(TimeLineCommands.Redo,
                 OnRedo,
                 OnCanRedo));
            CommandManager.RegisterClassCommandBinding(controlType,
                 new CommandBinding(TimeLineCommands.Save,
                 OnSave));
            CommandManager.RegisterClassCommandBinding(controlType,
                 new CommandBinding(TimeLineCommands.Delete,
                 timeLinePanel.OnDelete,
                 timeLinePanel.OnCanDelete));
            CommandManager.RegisterClassCommandBinding(controlType,
                 new CommandBinding(TimeLineCommands.SelectAll,
                 timeLinePanel.OnSelectAll
                 ));
            CommandManager.RegisterClassCommandBinding(controlType,
                 new CommandBinding(TimeLineCommands.Properties,
                 ItemEdit
                 ));

            CommandManager.RegisterClassCommandBinding(controlType,
                 new CommandBinding(copyclipCommand,
                 timeLinePanel.OnCopyClip,
                 timeLinePanel.OnCanCopy
                 ));

            CommandManager.RegisterClassCommandBinding(controlType,
                 new CommandBinding(pasteclipCommand,
                 timeLinePanel.OnPasteClip,
                 timeLinePanel.OnCanPaste
                 ));

            CommandManager.RegisterClassInputBinding(controlType, trimkeyBinding);


            CommandManager.RegisterClassInputBinding(controlType, copyeKeyBinding);

            CommandManager.RegisterClassInputBinding(controlType, pasteKeyBinding);

            // The same Delete, SelectAll and Alt+E bindings on TimeLineItemControl let these work
            // while a clip item has keyboard focus.
            CommandManager.RegisterClassCommandBinding(typeof(TimeLineItemControl),
                 new CommandBinding(TimeLineCommands.Delete,
                 timeLinePanel.OnDelete,
                 timeLinePanel.OnCanDelete));
            CommandManager.RegisterClassCommandBinding(typeof(TimeLineItemControl),
                 new CommandBinding(TimeLineCommands.SelectAll,
                 timeLinePanel.OnSelectAll
                 ));

            CommandManager.RegisterClassInputBinding(typeof(TimeLineItemControl), trimkeyBinding);

            CommandManager.RegisterClassCommandBinding(typeof(TimeLineControl),
                new CommandBinding(TimeLineCommands.AddTextTrack,
               OnAddTrack,
               OnCanAddTrack));

            CommandManager.RegisterClassCommandBinding(typeof(TimeLineControl),
                new CommandBinding(TimeLineCommands.DeleteTextTrack,
               OnDeleteTrack,
               OnCanDeleteTrack));

            // Context menus live in their own element tree, so add and delete track get class
            // bindings on ContextMenu too.
            CommandManager.RegisterClassCommandBinding(typeof(ContextMenu),
               new CommandBinding(TimeLineCommands.AddTextTrack,
              OnAddTrack,
              OnCanAddTrack));

            CommandManager.RegisterClassCommandBinding(typeof(ContextMenu),
                new CommandBinding(TimeLineCommands.DeleteTextTrack,
               OnDeleteTrack,
               OnCanDeleteTrack));

            CommandManager.RegisterClassCommandBinding(typeof(TimeLineItemControl),
              new CommandBinding(TimeLineCommands.Copy,
              timeLinePanel.OnCopyClip,
              timeLinePanel.OnCanCopy));

            CommandManager.RegisterClassCommandBinding(typeof(TimeLineItemControl),
              new CommandBinding(TimeLineCommands.Paste,
              timeLinePanel.OnPasteClip,
              timeLinePanel.OnCanPaste));

            // Lets other views trigger a copy through the messenger; both handler arguments are
            // null.
            Messenger.Default.Register<object>(this, EnumType.MessageTokenType.COPY_TIMELINE_ITEM,
                (args) =>
                {
                    timeLinePanel.OnCopyClip(null, null);
                });

            // Marks the given item as the one being edited in timeLinePanel.
            Messenger.Default.Register<ITimeLineItem>(this, EnumType.MessageTokenType.SET_EDITING_TIMELINEITEM,
                (currentTimeLineItem) =>
               {
                   timeLinePanel.SetEditTimeLineItem(currentTimeLineItem);
               });
        }

        private void OnCanAddTrack(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = timeLinePanel.GetTextPanel().Count < MAX_TEXT_TRACK;
        }

        private void OnAddTrack(object sender, ExecutedRoutedEventArgs e)
        {
            _gAService?.RecordBehavior(new AddTrackBtnClick());
            ApiClient.AddEmptyTrack();
        }

        private void OnCanDeleteTrack(object sender, CanExecuteRoutedEventArgs e)
        {
            // Deleting is enabled only if at least one text panel has no children, that is, an
            // empty track exists.
            bool canExecute = false;
            var textPanelList = timeLinePanel.GetTextPanel();
            if (textPanelList.Count > 0)
            {
                canExecute = textPanelList.Exists(t => t.Children.Count == 0);
            }
            e.CanExecute = canExecute;
        }

        private void OnDeleteTrack(object sender, ExecutedRoutedEventArgs e)
        {
            _gAService?.RecordBehavior(new DeleteTrackBtnClick());
            ApiClient.DeleteEmptyTrack();
        }

        /// <summary>
        /// Re-runs Properties with the single selected TimeLineItemControl as target, so the item's
        /// own binding handles it. With zero or several selected, or a selection of another type,
        /// nothing happens.
        /// </summary>
        private void ItemEdit(object sender, ExecutedRoutedEventArgs e)
        {
            if (timeLinePanel.SelectionService.CurrentSelection.Count == 1)
            {
                var item = timeLinePanel.SelectionService.CurrentSelection[0] as TimeLineItemControl;
                if (item is not null)
                {
                    TimeLineCommands.Properties.Execute(null, item);
                }
            }
        }

        /// <summary>
        /// Subscribes this control to material-adding, apply-to-all and apply-to-selected, project
        /// new/open/save, and split, trim, speed and reverse messages. Several add tokens share
        /// AddMaterialModel.
        /// </summary>
        private void InitRegister()
        {
            Messenger.Default.Register<Tuple<List<MaterialModel>, Point>>(this, EnumType.MessageTokenType.DRAG_ADD_CLIP_TO_STORYBOARD, (tup) =>
             {
                 DragAddMediaModel(tup.Item1, tup.Item2);
             });

            Messenger.Default.Register<List<MaterialModel>>(this, EnumType.MessageTokenType.CLICK_ADD_CLIP_TO_STORYBOARD, AddMaterialModel);

            Messenger.Default.Register<List<MaterialModel>>(this, EnumType.MessageTokenType.CLICK_ADD_CLIP_TO_TEXT_STORYBOARD, AddMaterialModel);

            Messenger.Default.Register<List<MaterialModel>>(this, EnumType.MessageTokenType.CLICK_APPLAY_TO_ALL_CLIP, AddMaterialModelOfApplyAll);

            Messenger.Default.Register<List<MaterialModel>>(this, EnumType.MessageTokenType.CLICK_APPLAY_TO_SELECTED_CLIP, AddMaterialModelOfApplySelected);

            Messenger.Default.Register<List<MaterialModel>>(this, EnumType.MessageTokenType.CLICK_ADD_VIDEOTRACK_CLIP_TO_STORYBOARD, AddMaterialModel);

            Messenger.Default.Register<List<MaterialModel>>(this, EnumType.MessageTokenType.CLICK_ADD_MUSIC_CLIP_TO_STORYBOARD, AddMaterialModel);

            Messenger.Default.Register<List<MaterialModel>>(this, EnumType.MessageTokenType.CLICK_ADD_DONWLOAD_CLIP_TO_STORYBOARD, AddMaterialModel);
            Messenger.Default.Register<List<MaterialModel>>(this, EnumType.MessageTokenType.CLICK_APPLAY_TO_ALL_CLIP_ADD_AUDIO, AddMaterialModelOfApplyAll);
            Messenger.Default.Register<List<MaterialModel>>(this, EnumType.MessageTokenType.CLICK_APPLAY_TO_SELECTED_CLIP_ADD_AUDIO, AddMaterialModelOfApplySelected);
            Messenger.Default.Register<List<MaterialModel>>(this, EnumType.MessageTokenType.LIBRARY_CLICK_ADD_DONWLOAD_CLIP_TO_STORYBOARD, AddMaterialModel);
            Messenger.Default.Register<List<MaterialModel>>(this, EnumType.MessageTokenType.CLICK_ADD_CLIP_TO_VIDEOTRACK_STORYBOARD, AddMaterialModel);
            Messenger.Default.Register<AspectRatioModel>(this, EnumType.MessageTokenType.CLICK_ADD_CLICK_NEW_BUTTON, CreateProject);
            Messenger.Default.Register<object>(this, EnumType.MessageTokenType.SAVEPROJECT, SaveProject);
            Messenger.Default.Register<string>(this, EnumType.MessageTokenType.SAVEPROJECT_AS, SaveProjectAs);
            Messenger.Default.Register<Tuple<string, bool>>(this, EnumType.MessageTokenType.OPENPROJECT, OpenProject);

            // Split and trim results arrive through MessengerHelper tokens rather than the default
            // messenger.
            MessengerHelper.Register<Tuple<ITimeLineItem,List<Tuple<int,int,string,string>>>>(this, TimeLineTokenType.SAVE_SPLIT, SaveSplit);
            MessengerHelper.Register<Tuple<ITimeLineItem, string,string>>(this, TimeLineTokenType.SAVE_TRIM, SaveTrim);

            MessengerHelper.Register<Tuple<ITimeLineItem, object>>(this, TimeLineTokenType.OPERATION_SPEED, ExecuteSpeed);
            MessengerHelper.Register<Tuple<ITimeLineItem, object>>(this, TimeLineTokenType.OPERATION_REVERSE, ExecuteReverse);

            MessengerHelper.Register<bool>(this, TimeLineTokenType.UPDATE_TEXTPANEL, (isUpdate) =>
            {
                RefrshTextPanelVisual();
            });
        }

        /// <summary>
        /// Invalidates the text tracks, then recomputes filler and tick layout, since a changed
        /// track count changes ReSizePanel's totals.
        /// </summary>
        internal void RefrshTextPanelVisual()
        {

            RefreshTextPanel();
            ReSizePanel();
        }

        /// <summary>
        /// Builds the clip's current speed and reverse state from its resource and a new state from
        /// the arguments, and passes both to ApiClient. mItem.Tag must be an AddClipContent.
        /// </summary>
        private void SetMedisSpeedReverse(MediaItem mItem, double speed,bool reverse=false)
        {
            AddClipContent clipTag = mItem.Tag as AddClipContent;
            SpeedEditPropertiesModel oldSpeedModel = new SpeedEditPropertiesModel
            {
                MediaIsReverse = SpeedUtil.GetIsReverse(clipTag.Resource),
                MediaSpeed = SpeedUtil.GetSpeedValue(clipTag.Resource),
                IsAudio=false
            };

            SpeedEditPropertiesModel newSpeedModel = new SpeedEditPropertiesModel
            {
                MediaIsReverse = reverse,
                MediaSpeed = speed,
                IsAudio = false
            };

            ApiClient.SetMedisSpeedReverse(clipTag, oldSpeedModel, newSpeedModel);
        }

        private void SetAudioSpeedReverse(VideoItem vItem,double speed,bool reverse=false)
        {
            ApiClient.SetAudioSpeedReverse(vItem,speed,reverse);
        }

        /// <summary>
        /// The message's second item is converted to a string and mapped through
        /// SpeedUtil.GetUpdateSpeed. The item's existing reverse flag is kept, so only the speed
        /// changes.
        /// </summary>
        private void ExecuteSpeed(System.Tuple<ITimeLineItem, object> tuple)
        {
            if (tuple.Item1 is MediaItem mItem)
            {
                double newSpeed = SpeedUtil.GetUpdateSpeed(tuple.Item2.ToString());
                bool reverse = mItem.ApplyReverseEffect;
                SetMedisSpeedReverse(mItem,newSpeed,reverse);
            }else if(tuple.Item1 is VideoItem vItem)
            {
                var newSpeed = SpeedUtil.GetUpdateSpeed(tuple.Item2.ToString());
                var reverse = vItem.ApplyReverseEffect;
                SetAudioSpeedReverse(vItem,newSpeed,reverse);
            }
        }

        /// <summary>
        /// Main-track clips are switched by ApiClient directly. For audio items, the speed is read
        /// from the clip resource so that only the reverse flag is flipped.
        /// </summary>
        private void ExecuteReverse(System.Tuple<ITimeLineItem,object> tuple)
        {
            if (tuple.Item1 is MediaItem mItem)
            {
                ApiClient.SwitchMainClipReverse(mItem);
            }else if(tuple.Item1 is VideoItem vItem)
            {
                // Requires vItem.Tag to be an AudioClipContent.
                var oldSpeed = SpeedUtil.GetSpeedValue((vItem.Tag as AudioClipContent).ClipData.Resource);
                var reverse = vItem.ApplyReverseEffect;
                SetAudioSpeedReverse(vItem,oldSpeed,!reverse);
            }
        }

        public double TimeLineMaxTime
        {
            get
            {
                return timeLinePanel.GetMaxTime();
            }
        }

        private void OnCanAutoSize(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disables auto-fit on an empty timeline, which also keeps the division in OnAutoSize
            // from using a zero max time.
            e.CanExecute = TimeLineMaxTime > 0;
        }

        /// <summary>
        /// Fits the whole timeline into the viewer. Widths of transitions up to the last MediaItem
        /// whose ContainElement is set are subtracted, plus 100 more. Example: viewer 1200 with 100
        /// of transitions leaves 1000; with a min tick of 1000 and max time 20000, UnitSize becomes
        /// 50. Results are rounded to one decimal and never go below 1.
        /// </summary>
        private void OnAutoSize(object sender, RoutedEventArgs e)
        {
            double screenWidth = viewer.ActualWidth;
            var lastMediaItem = mediaPanel.Children.OfType<MediaItem>().LastOrDefault(t => t.ContainElement);
            int lastMediaIndex = mediaPanel.Children.IndexOf(lastMediaItem);
            double transtionWidth = 0;
            for (int i = 0; i <= lastMediaIndex; i++)
            {
                if (mediaPanel.Children[i] is TransitionItem transitionItem)
                    transtionWidth += transitionItem.Width;
            }
            double actualWidth = screenWidth - transtionWidth - 100;
            double maxtime = timeLinePanel.GetMaxTime();

            double unitValue = actualWidth * TimeConverter.GetMinTick() / maxtime;
            UnitSize = Math.Max(Math.Round(unitValue, 1), 1);
        }

        private void OnCanUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ApiClient.CanUndo();
        }

        /// <summary>
        /// Pauses playback before undoing. The finally block re-enables the flag even if
        /// ApiClient.Undo throws. After the undo, it logs the elapsed time, refreshes the play line
        /// and takes focus.
        /// </summary>
        private void OnUndo(object sender, ExecutedRoutedEventArgs e)
        {
            if (!isComplete)
            {
                return;
            }
            timeLinePanel.Pause();
            isComplete = false;
            Stopwatch swatch = Stopwatch.StartNew();
            try
            {
                ApiClient.Undo();
            }
            finally
            {
                isComplete = true;
            }

            swatch.Stop();
            m_logger.Log(LogType.Info, "undo execute time:" + swatch.ElapsedMilliseconds);
            timeLineTick.PlayLine.Refresh();
            UpdateFocus();
        }

        /// <summary>
        /// Moves keyboard focus back to this control so that its class key bindings receive
        /// shortcuts after a dialog or message handler.
        /// </summary>
        private void UpdateFocus()
        {
            Keyboard.ClearFocus();
            Keyboard.Focus(this);
            FocusManager.SetIsFocusScope(this, true);
            FocusManager.SetFocusedElement(this, this);
        }

        private void OnCanRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ApiClient.CanRedo();
        }

        private void OnRedo(object sender, ExecutedRoutedEventArgs e)
        {
            if (!isComplete)
            {
                return;
            }
            timeLinePanel.Pause();
            isComplete = false;
            Stopwatch swatch = Stopwatch.StartNew();
            try
            {
                ApiClient.Redo();
            }
            finally
            {
                isComplete = true;
            }
            timeLineTick.PlayLine.Refresh();
            swatch.Stop();
            m_logger.Log(LogType.Info, "execute redo time:" + swatch.ElapsedMilliseconds);
            UpdateFocus();
        }

        /// <summary>
        /// Passes null, so SaveCurrentProject skips the "save changes?" prompt and saves directly.
        /// </summary>
        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            SaveProject(null);
        }

        /// <summary>
        /// Ignores anything but a MediaItem and an empty list of split segments.
        /// </summary>
        private void SaveSplit(Tuple<ITimeLineItem,List<Tuple<int,int,string,string>>> tuple)
        {
            MediaItem item = tuple.Item1 as MediaItem;
            if (item == null || tuple.Item2.Count == 0)
            {
                return;
            }

            ApiClient.MediaFullSplit(item.Tag as AddClipContent,tuple.Item2);
        }

        private void SaveTrim(Tuple<ITimeLineItem, string,string> tuple)
        {
            //获取裁剪值
            MediaItem item = tuple.Item1 as MediaItem;
            if (null == item)
            {
                return;
            }

            // int.Parse throws if either trim bound is not an integer string.
            int begin = int.Parse(tuple.Item2);
            int end = int.Parse(tuple.Item3);
            ApiClient.MediaFullTrim(item,begin,end);
        }

        /// <summary>
        /// Inserts dropped materials at the drop point. The logging, focus and timing still run
        /// when dataList is null.
        /// </summary>
        private void DragAddMediaModel(List<MaterialModel> dataList, Point mediaPnelPoint)
        {
            Stopwatch swatch = Stopwatch.StartNew();
            if (dataList != null)
            {
                timeLinePanel.Pause();
                TimeLine.Media.MediaPanel mediaPanel = timeLinePanel.GetMediaPanel();
                var item = mediaPanel.GetMediaItemByPoint(mediaPnelPoint);
                double currentTime = timeLinePanel.GetMaxTime();
                int? addIndex = null, addVideoIndex = null;
                double? timeValue = 0;

                if (item != null && !item.PlaceholderMedia)
                {
                    // The media panel's Children also hold TransitionItem entries, as OnAutoSize
                    // shows. Halving the child index gives the insert position; for example, index
                    // 4 gives position 2. Placeholder items and drops on no item leave addIndex
                    // null.
                    addIndex = mediaPanel.Children.IndexOf(item) / 2;
                }
                // Audio gets a start time from the mouse X, clamped to zero or more. On an empty
                // timeline the time stays 0. The video-track index is then looked up by that time.
                if (dataList.Any(m => m._Type == MaterialType.Audio))
                {
                    if (currentTime != 0)
                    {
                        //钳制拖入位置
                        Double tValue = 0;
                        var mouseX = (mediaPnelPoint.X > 0 ? mediaPnelPoint.X : 0);
                        this.timeLinePanel.CalcuateStartTime(mouseX, ref tValue);
                        timeValue = tValue;
                    }
                    addVideoIndex = this.videoPanel.GetIndexByTime((int)timeValue);
                }

                ApiClient.BatchAddMaterial(timeLinePanel, dataList, addIndex, (int)timeValue, null, addVideoIndex);
            }
            UpdateFocus();
            swatch.Stop();
            m_logger.Log(LogType.Info, $"add MaterialModel:{swatch.ElapsedMilliseconds}");
        }

        /// <summary>
        /// Adds materials without a position. The same handler serves several click and download
        /// tokens.
        /// </summary>
        private void AddMaterialModel(List<MaterialModel> dataList)
        {
            Stopwatch swatch = Stopwatch.StartNew();
            if (dataList != null)
            {
                timeLinePanel.Pause();
                m_logger.Log(LogType.Operation, $"click + add video or music material {dataList.Count},get thumb:{swatch.ElapsedMilliseconds}");
                ApiClient.BatchAddMaterial(timeLinePanel, dataList, null);
            }
            UpdateFocus();
            swatch.Stop();
            m_logger.Log(LogType.Info, $"add MaterialModel:{swatch.ElapsedMilliseconds}");
        }

        /// <summary>
        /// Only the first Filter and the first Transition in the list are applied, to every clip
        /// (flag false). Unlike the selected variant, playback is not paused first.
        /// </summary>
        private void AddMaterialModelOfApplyAll(List<MaterialModel> dataList)
        {
            if (dataList != null)
            {
                m_logger.Log(LogType.Operation, $"click Apply All add effect/transition material {dataList.Count}");
                var item = dataList.Find(t => t._Type == MaterialType.Filter);
                if (item != null)
                {
                    ApiClient.MediaEffectApplyAll(timeLinePanel, item, false);
                }
                item = dataList.Find(t => t._Type == MaterialType.Transition);
                if (item != null)
                {
                    ApiClient.TransitionApplyAll(timeLinePanel, item, false);
                }
            }
            UpdateFocus();
        }

        /// <summary>
        /// Same as apply-to-all, but the true flag limits effects and transitions to the selected
        /// clips.
        /// </summary>
        private void AddMaterialModelOfApplySelected(List<MaterialModel> dataList)
        {
            if (dataList != null)
            {
                timeLinePanel.Pause();
                m_logger.Log(LogType.Operation, $"click Apply Selected  add effect/transition material {dataList.Count}");
                var item = dataList.Find(t => t._Type == MaterialType.Filter);
                if (item != null)
                {
                    ApiClient.MediaEffectApplyAll(timeLinePanel, item, true);
                }
                item = dataList.Find(t => t._Type == MaterialType.Transition);
                if (item != null)
                {
                    ApiClient.TransitionApplyAll(timeLinePanel, item, true);
                }
            }
            UpdateFocus();
        }

        /// <summary>
        /// Returns without saving if nothing changed. userCancel is true only when the prompt is
        /// dismissed without an answer or the file dialog returns no name. Answering No, or an
        /// empty timeline, leaves it false, so callers go on.
        /// </summary>
        private void SaveCurrentProject(bool notifyProjectChange, out bool userCancel)
        {
            userCancel = false;
            bool newPorject = ApiClient.IsNewProject();
            bool isChanged = ApiClient.ProjectChanged();
            int totalFrame = timeLinePanel.TimeLineTick.PlayLine.TotalFrame;
            if (isChanged == false)
                return;
            string fileName = "";
            // A true notifyProjectChange asks before saving; a false one saves a changed project
            // straight away.
            if (notifyProjectChange)
            {
                //当帧数为0时，时间轴是空白的，此时直接退出；
                if (totalFrame == 0)
                    return;
                //询问是否保存当前项目文件
                var dialogOption = new DialogOptions()
                {
                    DialogTitle = "Save the project",
                    Buttons = ButtonType.YesNo,
                    DialogMessage = "The project has been modified. Do you want to save the changes?"
                };
                var dialogResult = _DialogService?.ShowMessageDialog(dialogOption);
                //如果弹出框没有结果返回，用户取消了操作
                if (dialogResult == null)
                {
                    userCancel = true;
                    return;
                }
                //当点击了Nos时不保存
                if (dialogResult == false)
                {
                    return;
                }
            }

            //打开保存对话框  
            if (newPorject)
            {
                // Only new projects need a file name. Existing ones pass an empty name and
                // ApiClient saves them in place.
                fileName = m_fileOpration.SaveFileByCommDialog(null, "Project File|*.mmm", "Save Project", null, ".mmm");
                if (string.IsNullOrEmpty(fileName))
                {
                    userCancel = true;
                    return;
                }
            }

            SaveProjectByRetry(fileName);
        }

        /// <summary>
        /// Each failure increments _retryCount. While the count is within RetryMaxCount, the user
        /// can retry (OK recurses) or give up (count reset). Example with a maximum of 3: the
        /// fourth failed attempt in a row shows the final dialog and shuts the application down.
        /// </summary>
        private void SaveProjectByRetry(string fileName, bool isSaveAs = false)
        {
            _retryCount++;
            if (ApiClient.SaveProject(fileName, isSaveAs))
            {
                _retryCount = 0;
            }
            else if (_retryCount > RetryMaxCount)
            {
                m_logger.Log(LogType.Info, $"save project retry count:{_retryCount} is more than max:{RetryMaxCount}");
                DialogOptions dialogOption = new()
                {
                    DialogTitle = "Save failed",
                    Buttons = ButtonType.Ok,
                    DialogMessage = "The project file could not be saved."
                };
                _DialogService?.ShowMessageDialog(dialogOption);

                m_logger.Log(LogType.Info, $"save project retry count:{_retryCount} is more than max:{RetryMaxCount},app close");
                _retryCount = 0;

                // Shutdown follows the unsaved-project message; no further save is tried.
                Application.Current.Shutdown();
            }
            else
            {
                var dialogOption = new DialogOptions()
                {
                    DialogTitle = "Save failed",
                    Buttons = ButtonType.OkCancel,
                    DialogMessage = "The project file could not be saved, please try again."
                };
                var dialogResult = _DialogService?.ShowMessageDialog(dialogOption);
                // A null result, as when no dialog service exists, is treated like Cancel.
                if (dialogResult == true)
                {
                    SaveProjectByRetry(fileName, isSaveAs);
                    return;
                }
                _retryCount = 0;
            }
        }

        /// <summary>
        /// Clears the clipboard, then runs the save prompt and project creation on the main
        /// window's dispatcher. A cancelled save keeps the current project.
        /// </summary>
        private void CreateProject(AspectRatioModel ratioModel)
        {
            m_logger.Log(LogType.Info, "start execute new project");
            ClipboardHelper.Instance.Clear();
            Application.Current.MainWindow.Dispatcher.Invoke(() =>
            {
                SaveCurrentProject(true, out bool userCancel);

                if (userCancel == true)
                {
                    return;
                }

                ApiClient.CreateProject(ratioModel);
            });
        }

        /// <summary>
        /// Same save-first flow as CreateProject. A missing file is only logged, after the current
        /// project may already have been saved.
        /// </summary>
        private void OpenProject(System.Tuple<string, bool> tuple)
        {
            m_logger.Log(LogType.Info, "start execute open project");
            ClipboardHelper.Instance.Clear();
            string fileName = tuple.Item1;
            bool isAutoSave = tuple.Item2;
            Application.Current.MainWindow.Dispatcher.Invoke(() =>
            {
                SaveCurrentProject(true, out bool userCancel);

                if (userCancel == true)
                {
                    return;
                }
                
                m_logger.Log(LogType.Info, "open project file " + fileName);

                if (File.Exists(fileName) == false)
                {
                    m_logger.Log(LogType.Info, "project file " + fileName + " not exist");
                    return;
                }

                OpenProject(fileName, isAutoSave);
            });
        }

        /// <summary>
        /// Restores inside a loading wait. .Result blocks that callback until RestoreProject
        /// finishes. Any Code other than 1 shows result.Msg.
        /// </summary>
        private void OpenProject(string projectFile, bool isAutoSave)
        {
            Loading.ShowSTAThreadLoadingWait(Application.Current.GetService<IShowModalBox>(), () =>
            {
                var result = ApiClient.RestoreProject(projectFile, isAutoSave).Result;
                if (result.Code != 1)
                {
                    _DialogService?.ShowMessageDialog(new DialogOptions() { Buttons = ButtonType.Ok, DialogMessage = result.Msg });
                }
            }, "Preparing projects...");
        }

        /// <summary>
        /// A null args, from the Save command, saves without a prompt. Any other message argument
        /// prompts first.
        /// </summary>
        private void SaveProject(object args)
        {
            bool userCancel = false;
            SaveCurrentProject(args != null, out userCancel);
            if (userCancel == true)
            {
                // On cancel, the triggering event is stopped: a routed command is marked handled,
                // and a CancelEventArgs, such as a window closing, is cancelled.
                if (args is ExecutedRoutedEventArgs)
                {
                    var t = args as ExecutedRoutedEventArgs;
                    if (t != null)
                    {
                        t.Handled = true;
                    }
                }
                else if (args is System.ComponentModel.CancelEventArgs)
                {
                    var t = args as System.ComponentModel.CancelEventArgs;
                    if (t != null)
                    {
                        t.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Always asks for a new file name. An empty name ends quietly; otherwise saving goes
        /// through the same retry path with isSaveAs set.
        /// </summary>
        private void SaveProjectAs(string args)
        {
            string fileName = m_fileOpration.SaveFileByCommDialog(null, "Project File|*.mmm", "Save Project", null, ".mmm");
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            SaveProjectByRetry(fileName, true);
        }

        /// <summary>
        /// Scrolls the track area to the given vertical offset and recomputes the filler as in
        /// ReSizePanel. Subtracting the offset keeps the tick line on the media track.
        /// </summary>
        public void SetOffset(double offset)
        {
            timeLineScrollViewer?.ScrollToVerticalOffset(offset);

            double tracksHeight = textItemsControl.Children.Count * 44;
            double h = tracksHeight + mediaPanel.ActualHeight
                + mediaVideoPanel.ActualHeight + videoPanel.ActualHeight;
            var emptyH = Math.Max(this.ActualHeight - h - 60, 10);
            if (!double.IsNaN(emptyH))
            {
                EmptyBorder.Height = emptyH;
            }
            // Uses DesiredSize of the media panel, where ReSizePanel uses ActualHeight. Example:
            // 132 tracks, filler 208, media 90, offset 50 gives 132+208+60-50 = 350.
            double lineOffset = tracksHeight + emptyH
                + mediaPanel.DesiredSize.Height * 2 / 3 - offset;
            if (!double.IsNaN(lineOffset))
            {
                timeLineTick.SetOffset(lineOffset);
                // Pushing these borders and the tick down by the offset keeps them at the same
                // on-screen place while the content scrolls.
                infoBorder.Margin = new Thickness(0, offset, 0, 0);
                myBorder.Margin = new Thickness(0, offset, 0, 0);

                timeLineTick.Margin = new Thickness(0, offset, 0, 0);
                timeLineTick.Height = mainBorder.ActualHeight - 30;
            }
        }

        /// <summary>
        /// Follows the viewer's vertical offset on every scroll change.
        /// </summary>
        private void timeLineScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            SetOffset(viewer.VerticalOffset);
        }

        /// <summary>
        /// Copies each wheel event into a MouseWheel raised on viewer, so scrolling works wherever
        /// the pointer is inside the control. The original event is not marked handled.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            var args = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            args.RoutedEvent = UIElement.MouseWheelEvent;
            args.Source = viewer;
            viewer.RaiseEvent(args);
        }

        /// <summary>
        /// Only writes to the console: the track ID when a TextPanel was right-clicked, otherwise
        /// the source's type name.
        /// </summary>
        private void textItemsControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var textPanel = e.Source as TextPanel;
            if (textPanel == null)
            {
                Console.WriteLine("MouseRightButtonUp:" + e.Source.GetType().Name);
                return;
            }
            Console.WriteLine("MouseRightButtonUp:" + textPanel.TrackID);
        }
    }
}
