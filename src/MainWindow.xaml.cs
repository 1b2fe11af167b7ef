using MovieMaker.Common.Utls;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model.EnumType;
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

namespace MovieMaker.StoryTimeline
{
    /// <summary>
    /// Hosts the timeline and hands it the files named on the command line, as the media library does.
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly string[] AudioExtensions = { ".mp3", ".wav", ".aac", ".m4a", ".wma", ".flac", ".ogg" };
        private static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };

        public MainWindow(string[] args)
        {
            InitializeComponent();
            timeLineControl.RegisterCommand(typeof(MainWindow));
            Messenger.Default.Register<bool>(this, TimeLineTokenType.RefreshControllerSize, isUpdate => Messenger.Default.Send(isUpdate, TimeLineTokenType.UPDATE_TEXTPANEL));
            ContentRendered += (sender, e) => OpenFiles(args);
            Closing += (sender, e) => Messenger.Default.Send<object>(e, MessageTokenType.SAVEPROJECT);
        }

        private void OpenFiles(string[] args)
        {
            string project = args.FirstOrDefault(a => string.Equals(Path.GetExtension(a), ".mmm", StringComparison.OrdinalIgnoreCase));
            if (project != null)
            {
                Messenger.Default.Send(Tuple.Create(Path.GetFullPath(project), false), MessageTokenType.OPENPROJECT);
                return;
            }
            List<MaterialModel> materials = args.Select(ToMaterial).ToList();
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

        private void OnSpeed(object sender, SelectionChangedEventArgs e)
        {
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
            ITimeLineItem item = timeLineControl.timeLinePanel.SelectionService.CurrentSelection.OfType<ITimeLineItem>().FirstOrDefault();
            if (item != null && (token == TimeLineTokenType.OPERATION_REVERSE || SpeedUtil.CanExecutedSpeed(item, param)))
            {
                Messenger.Default.Send(Tuple.Create(item, param), token);
            }
        }

        private static MaterialModel ToMaterial(string file)
        {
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
            using (var process = ProccessUtil.StartFFmpeg($"-hide_banner -nostdin -i \"{path}\""))
            {
                string info = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Match match = Regex.Match(info, @"Duration: (\d+:\d+:\d+\.\d+)");
                return match.Success ? TimeConverter.ConverterToFrame(TimeSpan.Parse(match.Groups[1].Value).TotalSeconds) : 0;
            }
        }
    }
}
