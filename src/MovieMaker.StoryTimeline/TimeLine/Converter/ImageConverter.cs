/*
 * WPF binding converter that turns a non-empty path string into an image source through
 * ImageSourceHelper, passing true as its second argument when no converter parameter is given.
 */
using System;
using System.Windows.Data;
using System.Globalization;

using System.Windows;

using MovieMaker.StoryTimeline.TimeLine.Helper;


namespace MovieMaker.StoryTimeline.TimeLine.Converter
{
	/// <summary>
	/// 图片路径转图片源转换
	/// </summary>
	public class ImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value != null && value != DependencyProperty.UnsetValue && !string.IsNullOrEmpty((string)value))
			{
				try
				{
					return ImageSourceHelper.GetImageSource((string)value, parameter == null);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
				}
			}
			// UnsetValue on empty input or a failed load lets the binding fall back to its own
			// defaults.
			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
