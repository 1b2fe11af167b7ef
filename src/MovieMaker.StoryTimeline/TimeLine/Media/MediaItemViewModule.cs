/*
 * Holds the display state of one timeline media item: a picture flag, a default image path, a
 * video image path, speed text, a numeric source speed and a list of per-thumbnail view models.
 * ClearArea walks that list and resets every thumbnail's area flag.
 */
using System.Collections.ObjectModel;
using MovieMaker.MVVM;

namespace MovieMaker.StoryTimeline.TimeLine.Media
{
	public class MediaItemViewModule : ViewModelBase
	{
		/// <summary>
		/// Starts at 1.0, and its setter raises no change notification.
		/// </summary>
		private double sourceSpeed = 1.0;

		private bool _IsPicture;

		private string _DefaultImage;

		private string _VideoImageFile;

		private string _SpeedValue = string.Empty;

		private ObservableCollection<MediaItemImageViewModel> moduleCollection;

		public bool IsPicture
		{
			get
			{
				return _IsPicture;
			}
			set
			{
				_IsPicture = value;
				OnPropertyChanged(() => IsPicture);
			}
		}

		public string DefaultImage
		{
			get
			{
				return _DefaultImage;
			}
			set
			{
				_DefaultImage = value;
				OnPropertyChanged(() => DefaultImage);
			}
		}

		public string VideoImageFile
		{
			get
			{
				return _VideoImageFile;
			}
			set
			{
				_VideoImageFile = value;
				OnPropertyChanged(() => VideoImageFile);
			}
		}

		public double SourceSpeed
		{
			get
			{
				return sourceSpeed;
			}
			set
			{
				sourceSpeed = value;
			}
		}

		public string SpeedValue
		{
			get
			{
				return _SpeedValue;
			}
			set
			{
				_SpeedValue = value;
				OnPropertyChanged(() => SpeedValue);
			}
		}

		public ObservableCollection<MediaItemImageViewModel> ModuleCollection
		{
			get
			{
				return moduleCollection;
			}
			// Replacing the collection raises no notification, and a null can be assigned here.
			set
			{
				moduleCollection = value;
			}
		}

		public MediaItemViewModule()
		{
			// Starts empty rather than null, so bindings and ClearArea work at once.
			moduleCollection = new ObservableCollection<MediaItemImageViewModel>();
		}

		public void ClearArea()
		{
			// Guards against a null collection assigned through ModuleCollection.
			if (moduleCollection != null)
			{
				foreach (MediaItemImageViewModel item in moduleCollection)
				{
					// Items already false are left alone.
					if (item.IsArea)
					{
						item.IsArea = false;
					}
				}
			}
		}
	}
}
