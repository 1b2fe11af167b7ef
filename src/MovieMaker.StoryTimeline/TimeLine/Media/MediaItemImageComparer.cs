/*
 * Orders thumbnail images by ascending FPS, returning the difference of the two values.
 */
using System.Collections.Generic;
using MovieMaker.StoryTimeline.TimeLine.Cache;

namespace MovieMaker.StoryTimeline.TimeLine.Media
{
	public class MediaItemImageComparer : IComparer<ThumbImage>
	{
		public int Compare(ThumbImage x, ThumbImage y)
		{
			return x.FPS - y.FPS;
		}
	}
}
