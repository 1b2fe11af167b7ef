/*
 * Turns image paths into WPF ImageSources and keeps a cache of 90×90 thumbnail files.
 * GetThumbImage names a cache subfolder after a hash of the image's directory and writes the
 * thumbnail there once. It returns the thumbnail's path, or an empty string when the source is
 * missing or cannot be read.
 */
using MovieMaker.DependencyInjection;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace MovieMaker.StoryTimeline.TimeLine.Helper
{
    public class ImageSourceHelper
    {
        /// <summary>
        /// 获取缩略图的宽度
        /// </summary>
        public const int THUM_IMAGE_WIDTH = 90;

        /// <summary>
        /// 获取缩略图的高度
        /// </summary>
        public const int THUM_IMAGE_HEIGHT = 90;

        /// <summary>
        /// 获取图像路径
        /// </summary>
        /// <param name="imgPath">图像路径</param>
        /// <param name="isThumb">是否缩略图</param>
        /// <returns>ImageSource</returns>
        public static ImageSource GetImageSource(string imgPath, bool isThumb)
        {
            return MovieMaker.Common.Utls.ImageSourceUtil.GetImageSource(imgPath);
        }

        public static string GetThumbImage(string imgPath)
        {
            if (!File.Exists(imgPath))
                return string.Empty;
            string imgName = Path.GetFileName(imgPath);
            string folder;
            using (SHA256 sha = new SHA256CryptoServiceProvider())
            {
                // The subfolder name is the 64-character uppercase hex SHA-256 of the full
                // directory path in UTF-8. Same-named images from different folders therefore get
                // separate cache files, while all images from one folder share one subfolder.
                folder = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Path.GetDirectoryName(Path.GetFullPath(imgPath))))).Replace("-", "");
            }
            string tempPath = Path.Combine(MovieMaker.Common.Utls.PathUtils.MediaCachePath, folder);
            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);
            string newFileName = Path.Combine(tempPath, imgName);
            // An existing cached file is returned as is, without comparing it to the source image.
            if (!File.Exists(newFileName))
            {
                try
                {
                    using (Bitmap image = (Bitmap)System.Drawing.Image.FromFile(imgPath))
                    {
                        // GetThumbnailImage scales to exactly 90 by 90, whatever the source's
                        // aspect ratio.
                        using (Image tempImage = image.GetThumbnailImage(THUM_IMAGE_WIDTH, THUM_IMAGE_HEIGHT, null, System.IntPtr.Zero))
                        {
                            tempImage.Save(newFileName);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Any load or save failure is logged and reported as an empty string, the same
                    // result as a missing source.
                    Application.Current.GetService<ILog>().Log(LogType.Error, "get thumb(" + imgPath + ") fail", ex);
                    return string.Empty;
                }
            }
            return newFileName;
        }
    }
}
