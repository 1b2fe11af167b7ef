using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MovieMaker.Common.Utls
{
    public static class ImageSourceUtil
    {
        /// <summary>
        /// The image of the file, loaded so that the file is not kept open; null if it can't be read.
        /// </summary>
        public static ImageSource GetImageSource(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(Path.GetFullPath(path));
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
