/*
 * Holds one thumbnail's FPS, image path and area flag for binding.
 */
using MovieMaker.MVVM;

namespace MovieMaker.StoryTimeline.TimeLine.Media
{
	public class MediaItemImageViewModel : ViewModelBase
	{
		private int fps;

		private string _Image;

		private bool isArea;

		public int FPS
		{
			get
			{
				return fps;
			}
			set
			{
				fps = value;
			}
		}

		public string Image
		{
			get
			{
				// Each read blocks the calling thread for 10 milliseconds before returning the
				// path.
				System.Threading.Thread.Sleep(10);
				return _Image;
			}
			set
			{
				// Only Image raises change notification; FPS and IsArea setters don't refresh
				// bound views.
				_Image = value;
				OnPropertyChanged("Image");
			}
		}

		public bool IsArea
		{
			get
			{
				return isArea;
			}
			set
			{
				isArea = value;
			}
		}
	}
}
