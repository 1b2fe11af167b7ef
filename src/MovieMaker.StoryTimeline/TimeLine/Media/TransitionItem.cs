/*
 * A timeline control for a transition placed between two media items in a media panel. It stores
 * the neighbouring media IDs, a thumbnail path and a ContainElement flag that marks whether a
 * transition is actually set; a non-empty ImagePath turns the flag on, and selection and editing
 * are allowed only while it is on. Its duration is the sum of the In and Out lengths of an
 * AddTransitionContent. Material lists dropped onto it are forwarded to ApiClient with a
 * transition slot index, and it keeps undo commands that ClearCommand reverses.
 */
using MovieMaker.Bll.UndoRedo;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.LogFactory;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.StoryTimeline.TimeLine.Interface;
using MovieMaker.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MovieMaker.StoryTimeline.TimeLine.Media
{
    [TemplatePart(Name = "PART_DragThumb", Type = typeof(TransitionDragThumb))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    public class TransitionItem : TimeLineItemControl, IContainElement
    {

        #region dependency property
        #region LeftParentID
        /// <summary>
        /// 左侧素材的ID
        /// </summary>
        public Guid LeftParentID
        {
            get { return (Guid)GetValue(LeftParentIDProperty); }
            set { SetValue(LeftParentIDProperty, value); }
        }
        /// <summary>
        /// DependencyProperty for LeftParentID
        /// </summary>
        public static readonly DependencyProperty LeftParentIDProperty =
            DependencyProperty.Register("LeftParentID", typeof(Guid), typeof(TransitionItem), new PropertyMetadata(Guid.Empty));
        #endregion

        #region RightParentID
        /// <summary>
        /// 右侧素材的ID
        /// </summary>
        public Guid RightParentID
        {
            get { return (Guid)GetValue(RightParentIDProperty); }
            set { SetValue(RightParentIDProperty, value); }
        }
        /// <summary>
        /// DependencyProperty for RightParentID
        /// </summary>
        public static readonly DependencyProperty RightParentIDProperty =
            DependencyProperty.Register("RightParentID", typeof(Guid), typeof(TransitionItem), new PropertyMetadata(Guid.Empty));
        #endregion

        #region ContainElement
        public bool ContainElement
        {
            get { return (bool)GetValue(ContainElementProperty); }
            set { SetValue(ContainElementProperty, value); }
        }

        /// <summary>
        /// ContainElement 的依赖属性和回调方法 
        /// </summary>
        public static readonly DependencyProperty ContainElementProperty =
            DependencyProperty.Register("ContainElement", typeof(bool), typeof(TransitionItem), new PropertyMetadata(false, OnContainElementValueChanged));

        /// <summary>
        /// 属性改变时对应的回调方法 
        /// </summary>
        private static void OnContainElementValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region ImagePath
        public string ImagePath
        {
            get { return (string)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        /// <summary>
        /// ImagePath 的依赖属性和回调方法 
        /// </summary>
        public static readonly DependencyProperty ImagePathProperty =
            DependencyProperty.Register("ImagePath", typeof(string), typeof(TransitionItem), new PropertyMetadata(string.Empty, OnImagePathValueChanged));

        /// <summary>
        /// 属性改变时对应的回调方法 
        /// </summary>
        private static void OnImagePathValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // ContainElement follows ImagePath: a null or empty path clears it and any other path
            // sets it, so CreateTransition and ReplaceTransition switch the flag through the
            // thumbnail.
            TransitionItem transitionItem = d as TransitionItem;
            if(transitionItem != null)
            {
                string newValue = transitionItem.GetValue(ImagePathProperty) as string;
                transitionItem.SetValue(TransitionItem.ContainElementProperty, !string.IsNullOrEmpty(newValue));
            }
        }
        #endregion

    #endregion

    /// <summary>
    /// 基础单位宽度
    /// </summary>
    public override double UnitSize
        {
            // Width divided by Duration gives pixels per duration unit, then scaled by
            // TimeConverter.GetMinTick(). With Width 60, Duration 30 and a minimum tick of 1 this
            // is 2. Because Width is a double, a Duration of 0 gives infinity, or NaN when Width
            // is also 0.
            get { return Width / Duration * TimeConverter.GetMinTick(); }
        }

        #region 变量
        /// <summary>
        /// Commands gathered through AddCommand; ClearCommand undoes them and empties the list.
        /// </summary>
        private List<IExecuteCommand> commandList = new List<IExecuteCommand>();
        #endregion

        #region Ctor
        /// <summary>
        /// Both parent IDs start as Guid.Empty and ContainElement as false, so a new transition
        /// counts as an empty slot until content arrives.
        /// </summary>
        public TransitionItem() : base(TimeLineItemType.Transition)
        {
            SetValue(TransitionItem.LeftParentIDProperty, Guid.Empty);
            SetValue(TransitionItem.RightParentIDProperty, Guid.Empty);
            SetValue(TransitionItem.ContainElementProperty, false);
        }
        #endregion

        #region 更新
        /// <summary>
        /// Duration is In plus Out, parsed as integers: In "10" and Out "15" set Maximum and
        /// Duration to 25. int.Parse throws on null or non-numeric text before any property
        /// changes. Unlike CreateTransition, this sets no title, data context or thumbnail.
        /// </summary>
        internal void UpdateTransitonData(AddTransitionContent transitionContent)
        {
            int inLen = int.Parse(transitionContent.In);
            int outLen = int.Parse(transitionContent.Out);
            int duration = inLen + outLen;

            Maximum = duration;
            Duration = duration;
            ContainElement = true;

            Tag = transitionContent;
        }

        /// <summary>
        /// Fills a transition from clip content: the title and data context come from RawModel, the
        /// thumbnail is set, and the duration is computed as in UpdateTransitonData. Title, Tag,
        /// DataContext and ImagePath are assigned before parsing, so a parse failure leaves them
        /// already changed.
        /// </summary>
        internal static void CreateTransition(TransitionItem in_stTransition, AddTransitionContent in_stClipContent, string in_strThumbImage)
        {
            in_stTransition.Title = in_stClipContent.RawModel.DisplayName;
            in_stTransition.Tag = in_stClipContent;
            in_stTransition.DataContext = in_stClipContent.RawModel;
            in_stTransition.ImagePath = in_strThumbImage;
            int inLen = int.Parse(in_stClipContent.In);
            int outLen = int.Parse(in_stClipContent.Out);
            int duration = inLen + outLen;
            in_stTransition.Maximum = duration;
            in_stTransition.Duration = duration;
            in_stTransition.ContainElement = true;
        }

        /// <summary>
        /// Swaps only the content and thumbnail; duration and title keep their old values. An empty
        /// thumbnail clears ContainElement through the ImagePath callback.
        /// </summary>
        internal static void ReplaceTransition(TransitionItem stTransitionItem, AddTransitionContent in_stClipContent, string thumbImage)
        {
            stTransitionItem.Tag = in_stClipContent;
            stTransitionItem.ImagePath = thumbImage;
        }



        #endregion

        #region 方法
        /// <summary>
        /// A transition reports a width of zero from this calculation.
        /// </summary>
        protected override double CalculateWidth()
        {
            return 0;
        }


        /// <summary>
        /// Transitions are not trimmed here; null is returned instead of a command list.
        /// </summary>
        protected override List<IExecuteCommand> Trim(TimeLinePanel design, HorizontalAlignment alignment, double changed)
        {
            return null;
        }

        internal override bool CanSelected()
        {
            return ContainElement;
        }
        #endregion


        /// <summary>
        /// Accepts a List&lt;MaterialModel&gt; dropped onto the transition. The drop is forwarded
        /// only when this transition sits inside a MediaPanel with media items holding content
        /// directly to its left and right. Playback is paused first, and afterwards keyboard focus
        /// is moved to the media panel, which becomes its own focus scope.
        /// </summary>
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);
            m_logger.Log(LogType.MethodInfo, $"execute transitionitem previewdrop event.");
            m_logger.Log(LogType.MethodInfo, $"drag add material to transitionitem");
            List<MaterialModel> materialList = e.Data.GetData(typeof(List<MaterialModel>)) as List<MaterialModel>;
            if (materialList != null)
            {
                MediaPanel mediaPanel = this.FindVisualParent<MediaPanel>();
                if (mediaPanel == null)
                {
                    return;
                }

                TimeLinePanel timeLinePanel = mediaPanel.GetTimeLinePanel();

                //检测目标
                int despIndex = mediaPanel.Children.IndexOf(this);
                MediaItem despLeftCtrl = mediaPanel.Children[despIndex - 1] as MediaItem;
                MediaItem despRightCtrl = mediaPanel.Children[despIndex + 1] as MediaItem;
                if (despLeftCtrl == null || !despLeftCtrl.ContainElement ||
                    despRightCtrl == null || !despRightCtrl.ContainElement)
                {
                    m_logger.Log(LogType.MethodInfo, $"drag add transition material fail.");
                    return;
                }

                timeLinePanel.Pause();

                // Converts the panel index to a slot: a transition at index 3, between media at 2
                // and 4, gives (3-1)/2 = 1.
                despIndex = (despIndex - 1) / 2;

                ApiClient.BatchAddMaterial(timeLinePanel, materialList, transIndex: despIndex);
                Keyboard.ClearFocus();
                Keyboard.Focus(mediaPanel);
                FocusManager.SetIsFocusScope(mediaPanel, true);
                FocusManager.SetFocusedElement(mediaPanel, mediaPanel);
            }
        }

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);
        }

        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);
        }

        /// <summary>
        /// The edit command is available only while a transition is set.
        /// </summary>
        protected override void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.ContainElement;
        }

        protected override void Edit(object sender, ExecutedRoutedEventArgs e)
        {
            base.Edit(sender, e);
        }



        /// <summary>
        /// 锁定当前tick
        /// </summary>
        protected override int GetCurrentTick(TimeLineItemPanel parentPanel)
        {
            // The locked tick is the middle of the transition, counted from the end of the left
            // media item. With the left item starting at 100 and lasting 50, and a transition
            // Duration of 20, it is 100+50+10-1 = 159. If the left neighbour is not media with
            // content, the fallback is the last tick of the last media item that holds content, or
            // 0 if there is none.
            int currentTick = 0;
            int index = parentPanel.Children.IndexOf(this);
            MediaItem leftItem = parentPanel.Children[index - 1] as MediaItem;
            if (leftItem != null && leftItem.ContainElement)
                currentTick = (int)(leftItem.StartTime + leftItem.Duration + Duration / 2) - 1;
            else
            {
                var item = parentPanel.Children.OfType<MediaItem>().LastOrDefault(t => t.ContainElement);
                if (item != null)
                {
                    currentTick = (int)(item.StartTime + item.Duration) - 1;
                }
            }
            return currentTick;
        }

        /// <summary>
        /// Appends in order; a command added twice is kept twice and undone twice.
        /// </summary>
        public void AddCommand(List<IExecuteCommand> commands)
        {
            commandList.AddRange(commands);
        }

        /// <summary>
        /// Undoes the stored commands in the order they were added, then empties the list, so a
        /// second call does nothing.
        /// </summary>
        public void ClearCommand()
        {
            if (commandList.Count > 0)
            {
                foreach (var command in commandList)
                {
                    command.UnExecute();
                }
            }
            commandList.Clear();
        }
    }
}
