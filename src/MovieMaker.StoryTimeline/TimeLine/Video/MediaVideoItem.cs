/*
 * A timeline item for background video media. It exposes a thumbnail path and an audio-off flag as
 * dependency properties and binds the timeline Audio command. When unloaded, it removes its audio
 * entry from the shared AudioCache if its Tag holds AudioClipContent. Width comes from the base
 * calculation and is applied only once the control is loaded, and trimming yields no commands.
 */
using MovieMaker.Bll.UndoRedo;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.StoryTimeline.TimeLine.Cache;
using MovieMaker.StoryTimeline.TimeLine.DragDrop;
using MovieMaker.StoryTimeline.TimeLine.Interface;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MovieMaker.StoryTimeline.TimeLine.Video
{
    [TemplatePart(Name = "PART_DragThumb", Type = typeof(DragThumbBase))]
    [TemplatePart(Name = "PART_ResizeDecorator", Type = typeof(Control))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    public class MediaVideoItem : TimeLineItemControl, IBackgroundVideo
    {
        public string VideoImagePath
        {
            get { return (string)GetValue(VideoImagePathProperty); }
            set { SetValue(VideoImagePathProperty, value); }
        }

        public static readonly DependencyProperty VideoImagePathProperty =
            DependencyProperty.Register("VideoImagePath", typeof(string), typeof(MediaVideoItem), new PropertyMetadata(string.Empty));

        public bool IsCloseAudio
        {
            get { return (bool)GetValue(IsCloseAudioProperty); }
            set { SetValue(IsCloseAudioProperty, value); }
        }
        public static readonly DependencyProperty IsCloseAudioProperty =
            DependencyProperty.Register("IsCloseAudio", typeof(bool), typeof(MediaVideoItem), new PropertyMetadata(false));

        public MediaVideoItem()
            : base(TimeLineItemType.MediaBackground)
        {
            CommandBindings.Add(new CommandBinding(TimeLineCommands.Audio, AudioClick));

            this.Unloaded += MediaVideoItem_Unloaded;
        }

        /// <summary>
        /// Removes the cache entry keyed by ClipData.ID; a Tag of any other type leaves the cache
        /// untouched.
        /// </summary>
        private void MediaVideoItem_Unloaded(object sender, RoutedEventArgs e)
        {
            var material = Tag as AudioClipContent;
            if (material != null)
            {
                AudioCache.Instance.Remove(material.ClipData.ID);
            }
        }

        private void AudioClick(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Width is applied only when the control is loaded and the computed width is zero or more;
        /// a negative result keeps the current Width.
        /// </summary>
        internal override void PlaceOnCanvas()
        {
            if (IsLoaded)
            {
                double width = CalculateWidth();
                if (width >= 0)
                {
                    Width = width;
                }
            }
        }

        /// <summary>
        /// Returns the base width unchanged but calls GetAudioImage on the way, so every width
        /// recalculation also runs it.
        /// </summary>
        protected override double CalculateWidth()
        {
            double width = base.CalculateWidth();
            GetAudioImage();
            return width;
        }

        private void GetAudioImage()
        {
        }

        protected override System.Collections.Generic.List<IExecuteCommand> Trim(TimeLinePanel design, HorizontalAlignment alignment, double changed)
        {
            return null;
        }


    }
}
