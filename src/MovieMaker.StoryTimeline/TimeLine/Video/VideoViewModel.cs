/*
 * View model for a video item's thumbnail path, source speed and speed text. ImagePath and
 * SpeedValue raise change notifications; SourceSpeed defaults to 1.0 and raises none when set.
 */
using MovieMaker.MVVM;

namespace MovieMaker.StoryTimeline.TimeLine.Video
{
    public class VideoViewModel : ViewModelBase
    {
        public string ImagePath
        {
            get { return imagePath; }
            set
            {
                imagePath = value;
                OnPropertyChanged("ImagePath");
            }
        }
        public double SourceSpeed
        {
            get { return sourceSpeed; }
            set { sourceSpeed = value; }
        }

        private double sourceSpeed = 1.0;
        private string imagePath;
        /// <summary>
        /// Starts as an empty string, not null.
        /// </summary>
        private string _SpeedValue = string.Empty;
        public string SpeedValue
        {
            get { return _SpeedValue; }
            set
            {
                _SpeedValue = value;
                OnPropertyChanged(() => this.SpeedValue);
            }
        }
    }
}
