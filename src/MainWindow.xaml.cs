/*
 * Test host for the timeline. After the first render it turns command-line paths into materials
 * for the list. It then opens an .mmm project if one is given, or otherwise posts the loose media
 * and music to the timeline. The buttons, list drag, speed box and reverse send the same Messenger
 * tokens and payload shapes the editor's library and panels use.
 */
using MovieMaker.Common.Utls;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.Model.RatioModel;
using MovieMaker.StoryTimeline.TimeLine;
using MovieMaker.UICommon.EnumType;
using MVVMLight.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MovieMaker.StoryTimeline
{
    /// <summary>
    /// Hosts the timeline and hands it the files named on the command line, as the media library does.
    /// A list of materials and a few buttons stand in for the editor's media library and menu.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A file with one of these extensions becomes a Music material. Every other file becomes
        /// Media.
        /// </summary>
        private static readonly string[] AudioExtensions = { ".mp3", ".wav", ".aac", ".m4a", ".wma", ".flac", ".ogg" };
        /// <summary>
        /// Pictures are not probed with ffmpeg: their length is 0 and the file itself is their
        /// thumbnail.
        /// </summary>
        private static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };

        /// <summary>
        /// One material of each other kind the timeline takes, with the fields the timeline and the project engine read:
        /// a title goes to the main track through its TextType, and its thumbnails are cached under its ID.
        /// </summary>
        private static readonly MaterialModel[] BuiltInMaterials =
        {
            new MaterialModel { _Type = MaterialType.Text, DisplayName = "Text" },
            new MaterialModel { _Type = MaterialType.Title, DisplayName = "Title", ID = Guid.NewGuid().ToString(), Category = "Title", TextType = "Title", FpsLength = TimeConverter.ConverterToFrame(5) },
            new MaterialModel { _Type = MaterialType.Animaiton, DisplayName = "Animation", FpsLength = TimeConverter.ConverterToFrame(5) },
            new MaterialModel { _Type = MaterialType.Transition, DisplayName = "Transition", FpsLength = TimeConverter.ConverterToFrame(1) },
            new MaterialModel { _Type = MaterialType.Filter, DisplayName = "Filter" },
            new MaterialModel { _Type = MaterialType.Motion, DisplayName = "Motion" },
            new MaterialModel { _Type = MaterialType.VisualEffect, DisplayName = "Visual effect" }
        };

        public MainWindow(string[] args)
        {
            InitializeComponent();
            timeLineControl.RegisterCommand(typeof(MainWindow));
            // Relays each RefreshControllerSize flag unchanged under UPDATE_TEXTPANEL.
            Messenger.Default.Register<bool>(this, TimeLineTokenType.RefreshControllerSize, isUpdate => Messenger.Default.Send(isUpdate, TimeLineTokenType.UPDATE_TEXTPANEL));
            // Files are opened only after the first render, so the timeline is already on screen
            // when materials arrive.
            ContentRendered += (sender, e) => OpenFiles(args);
            // The CancelEventArgs goes out typed as object, so it reaches receivers registered for
            // object or for its runtime type.
            Closing += (sender, e) => Messenger.Default.Send<object>(e, MessageTokenType.SAVEPROJECT);
        }

        private void OpenFiles(string[] args)
        {
            // Splits the paths by a case-insensitive .mmm extension. For example, {"a.mp4",
            // "p.MMM", "b.mp3"} gives true: p.MMM and false: a.mp4, b.mp3. A missing key yields an
            // empty sequence, so empty args leave only the built-in entries.
            ILookup<bool, string> files = args.ToLookup(a => string.Equals(Path.GetExtension(a), ".mmm", StringComparison.OrdinalIgnoreCase));
            // Each non-project file is probed one after another, and every video or audio file
            // waits for its ffmpeg run to finish.
            List<MaterialModel> materials = files[false].Select(ToMaterial).ToList();
            library.ItemsSource = materials.Concat(BuiltInMaterials).ToList();
            // Only the first project path is used; any further .mmm paths are ignored.
            string project = files[true].FirstOrDefault();
            if (project != null)
            {
                Messenger.Default.Send(Tuple.Create(Path.GetFullPath(project), false), MessageTokenType.OPENPROJECT);
                // Opening a project skips adding the loose files to the timeline, though they stay
                // in the list.
                return;
            }
            // Media holds pictures and videos. Music holds the audio extensions.
            List<MaterialModel> media = materials.Where(m => m._Type == MaterialType.Media).ToList();
            List<MaterialModel> music = materials.Where(m => m._Type == MaterialType.Music).ToList();
            if (media.Count > 0)
            {
                Messenger.Default.Send(media, MessageTokenType.CLICK_ADD_CLIP_TO_STORYBOARD);
            }
            if (music.Count > 0)
            {
                Messenger.Default.Send(music, MessageTokenType.CLICK_ADD_MUSIC_CLIP_TO_STORYBOARD);
            }
        }

        private void OnAdd(object sender, RoutedEventArgs e)
        {
            // With nothing selected this is false, and SendSelectedMaterial then sends nothing
            // anyway.
            bool music = (library.SelectedItem as MaterialModel)?._Type == MaterialType.Music;
            SendSelectedMaterial(music ? MessageTokenType.CLICK_ADD_MUSIC_CLIP_TO_STORYBOARD : MessageTokenType.CLICK_ADD_CLIP_TO_STORYBOARD);
        }

        private void OnApplyToAll(object sender, RoutedEventArgs e)
        {
            SendSelectedMaterial(MessageTokenType.CLICK_APPLAY_TO_ALL_CLIP);
        }

        private void OnApplyToSelected(object sender, RoutedEventArgs e)
        {
            SendSelectedMaterial(MessageTokenType.CLICK_APPLAY_TO_SELECTED_CLIP);
        }

        private void OnNew(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new AspectRatioModel(), MessageTokenType.CLICK_ADD_CLICK_NEW_BUTTON);
        }

        private void OnSaveAs(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(string.Empty, MessageTokenType.SAVEPROJECT_AS);
        }

        /// <summary>
        /// Sends the selected entry of the list as the media library does: a list of one material.
        /// </summary>
        private void SendSelectedMaterial(MessageTokenType token)
        {
            // No selection, or a selection that is not a MaterialModel, sends nothing.
            if (library.SelectedItem is MaterialModel material)
            {
                Messenger.Default.Send(new List<MaterialModel> { material }, token);
            }
        }

        /// <summary>
        /// Dragging an entry of the list starts a drag whose data is a list of that one material, as the timeline's drop handlers read it.
        /// </summary>
        private void OnLibraryMouseMove(object sender, MouseEventArgs e)
        {
            // OriginalSource is the element under the pointer, and its DataContext is the list
            // entry's material. Moving over an empty area of the list starts no drag.
            if (e.LeftButton == MouseButtonState.Pressed && (e.OriginalSource as FrameworkElement)?.DataContext is MaterialModel material)
            {
                // DoDragDrop blocks until the drop ends. The data format is named after the
                // List<MaterialModel> type.
                DragDrop.DoDragDrop(library, new DataObject(typeof(List<MaterialModel>), new List<MaterialModel> { material }), DragDropEffects.Copy);
            }
        }

        private void OnSpeed(object sender, SelectionChangedEventArgs e)
        {
            // Passes the chosen item's Content, or null when the selection is not a ComboBoxItem.
            SendToSelected(TimeLineTokenType.OPERATION_SPEED, (speedBox.SelectedItem as ComboBoxItem)?.Content);
        }

        private void OnReverse(object sender, RoutedEventArgs e)
        {
            SendToSelected(TimeLineTokenType.OPERATION_REVERSE, null);
        }

        /// <summary>
        /// Sends a speed or reverse operation for the selected clip, as the editor's property panel does.
        /// </summary>
        private void SendToSelected(TimeLineTokenType token, object param)
        {
            // Takes the first timeline item in the current selection. With none, nothing is sent.
            ITimeLineItem item = timeLineControl.timeLinePanel.SelectionService.CurrentSelection.OfType<ITimeLineItem>().FirstOrDefault();
            // Reverse is sent for any selected item. A speed is sent only when
            // SpeedUtil.CanExecutedSpeed accepts the item and the value.
            if (item != null && (token == TimeLineTokenType.OPERATION_REVERSE || SpeedUtil.CanExecutedSpeed(item, param)))
            {
                Messenger.Default.Send(Tuple.Create(item, param), token);
            }
        }

        private static MaterialModel ToMaterial(string file)
        {
            // The full path keeps the material usable whatever the working directory later is.
            string path = Path.GetFullPath(file);
            string extension = Path.GetExtension(path).ToLowerInvariant();
            bool isPicture = PictureExtensions.Contains(extension);
            int length = isPicture ? 0 : ProbeLength(path);
            return new MaterialModel
            {
                ID = Guid.NewGuid().ToString(),
                _Type = AudioExtensions.Contains(extension) ? MaterialType.Music : MaterialType.Media,
                DisplayName = Path.GetFileName(path),
                Category = isPicture ? MediaType.Pictures : MediaType.Videos,
                SourceFileAddress = path,
                PreviewPath = path,
                ThumImagePath = isPicture ? path : null,
                Fps = TimeConverter.GetMinTick(),
                FpsLength = length,
                Duration = TimeConverter.ConvertToString(length)
            };
        }

        /// <summary>
        /// The file's length in frames, as ffmpeg reports its duration.
        /// </summary>
        private static int ProbeLength(string path)
        {
            // With an input and no output, ffmpeg prints the stream info to standard error and
            // exits. -nostdin keeps it from waiting on console input.
            using (var process = ProccessUtil.StartFFmpeg($"-hide_banner -nostdin -i \"{path}\""))
            {
                // Standard error is read to the end before waiting, so the process cannot stall on
                // a full pipe.
                string info = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // For example, "Duration: 00:01:30.50" parses to 90.5 seconds, which is then
                // converted to frames. No match, such as an unreadable file or "Duration: N/A",
                // gives 0.
                Match match = Regex.Match(info, @"Duration: (\d+:\d+:\d+\.\d+)");
                return match.Success ? TimeConverter.ConverterToFrame(TimeSpan.Parse(match.Groups[1].Value).TotalSeconds) : 0;
            }
        }
    }
}
