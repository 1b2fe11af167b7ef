/*
 * Sets fixed heights for the timeline's text, media and music panels from the height of the screen
 * showing the main window. Callers read the three height properties after calling
 * CalculatePanelPixel.
 */
using MovieMaker.Common.Utls;
using System.Windows;

namespace MovieMaker.StoryTimeline
{
    public class PixelUtil
    {
        int maxTextPanel;
        int maxMediaPanel;
        int maxMusicPanel;

        int minTextPanel;
        int minMediaPanel;
        int minMusicPanel;

        /// <summary>
        /// All three heights stay zero until CalculatePanelPixel runs.
        /// </summary>
        public double TextPanelHeight { get; private set; }
        public double MediaPanelHeight { get; private set; }
        public double MusicPanelHeight { get; private set; }

        /// <summary>
        /// The max and min pairs are the only pixel heights CalculatePanelPixel can assign.
        /// </summary>
        public PixelUtil()
        {
            maxTextPanel = 44;
            maxMediaPanel = 100;
            maxMusicPanel = 44;

            minTextPanel = 24;
            minMediaPanel = 60;
            minMusicPanel = 24;
        }

        /// <summary>
        /// A screen under 720 px tall gets the min set (24/60/24). Any taller screen gets the max
        /// set (44/100/44), so 768 gives 44/100/44.
        /// </summary>
        public void CalculatePanelPixel(TimeLineControl timeLineControl)
        {
            System.Drawing.Size size = ScreenUtil.GetCurrentScreenSize(Application.Current.MainWindow, true);

            if (size.Height < 720)
            {
                TextPanelHeight = minTextPanel;
                MediaPanelHeight = minMediaPanel;
                MusicPanelHeight = minMusicPanel;
            }
            else if (size.Height < 800)
            {
                TextPanelHeight = maxTextPanel;
                MediaPanelHeight = maxMediaPanel;
                MusicPanelHeight = maxMusicPanel;
            }
            else
            {
                TextPanelHeight = maxTextPanel;
                MediaPanelHeight = maxMediaPanel;
                MusicPanelHeight = maxMusicPanel;
            }
        }
    }
}
