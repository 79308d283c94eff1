// Stand-in for the WpfAnimatedGif library's ImageBehavior, written from its use in
// MoviePoster/src/MainWindow.xaml.cs (animated header banners): a plain version that shows the
// image as a still picture (its first frame) instead of animating it.
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        /// <summary>Shows the image in the Image control; null clears it.</summary>
        public static void SetAnimatedSource(Image obj, ImageSource value)
        {
            obj.Source = value;
        }

        /// <summary>A still picture has no playback speed: nothing to set.</summary>
        public static void SetAnimationSpeedRatio(Image obj, double value)
        {
        }
    }
}
