/*
 * One-way WPF converter that formats a double time value as text using the shared infrastructure
 * TimeConverter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace MovieMaker.StoryTimeline.TimeLine.Converter
{
    /// <summary>
    /// 时间转字符串转换
    /// </summary>
    public class TimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue)
            {
                try
                {
                    // A null or non-double value makes the unboxing cast throw, and the catch
                    // turns that into an empty string, the same result as UnsetValue.
                    return MovieMaker.Infrastructure.Helpers.TimeConverter.ConvertToString((double)value);
                }
                catch
                {
                }
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
