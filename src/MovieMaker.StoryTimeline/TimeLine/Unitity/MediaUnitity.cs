/*
 * Requests an image for a media item's tick range from AudioCache and passes the result to the
 * item's view model on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Media;
using MovieMaker.StoryTimeline.TimeLine.Cache;
using MovieMaker.StoryTimeline.TimeLine.Media;
using MovieMaker.Models.JsonModels;

namespace MovieMaker.StoryTimeline.TimeLine.Unitity
{
    class MediaUnitity
    {
        /// <summary>
        /// Skips items whose Tag is not an AddClipContent and items that are text effects. The
        /// ticks are scaled by the view model's SourceSpeed and truncated to int: ticks 10 to 20 at
        /// speed 1.5 request 15 to 30. The DataContext must be a MediaItemViewModule.
        /// </summary>
        public static void GetAudioImage(MediaItem item)
        {
            var content = item.Tag as AddClipContent;
            if (content == null || item.IsTextEffect)
            {
                return;
            }
            double SourceSpeed = (item.DataContext as MediaItemViewModule).SourceSpeed;
            double start = item.StartTick;
            double end = item.EndTick;
            double startPix = start * SourceSpeed;
            double endPix = end * SourceSpeed;
            var brush = Application.Current.FindResource("MediaVideoBrush") as SolidColorBrush;
            AudioCache.Instance.GetAudioImage(content.ID, content.RawModel.ID, content.RawModel.PreviewPath, (int)startPix, (int)endPix, brush, img =>
             {
                 // The result is assigned through the item's Dispatcher at Background priority.
                 // The DataContext is checked again because it may have changed by the time the
                 // callback runs.
                 item.Dispatcher.BeginInvoke(new Action(() =>
                 {
                     var itemModel = item.DataContext as MediaItemViewModule;
                     if (itemModel != null)
                     {
                         itemModel.VideoImageFile = img;
                     }
                 }), System.Windows.Threading.DispatcherPriority.Background);
             });
        }
    }
}
