/*
 * Extension form of VisualHelper.FindVisualParent, so callers can write
 * element.FindVisualParent<T>() on any DependencyObject.
 */
using MovieMaker.StoryTimeline.TimeLine.Helper;
using System.Windows;

namespace MovieMaker.StoryTimeline.TimeLine
{
    public static class VisualExtensions
    {
        public static T FindVisualParent<T>(this DependencyObject obj) where T : DependencyObject
        {
            return VisualHelper.FindVisualParent<T>(obj);
        }
    }
}
