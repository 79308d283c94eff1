using System.Windows;
using System.Windows.Controls;

namespace MoviePoster
{
    /// <summary>
    /// A ScrollViewer whose offsets can be animated: setting CurrentVerticalOffset or
    /// CurrentHorizontalOffset scrolls to that offset.
    /// </summary>
    public class AnimatedScrollViewer : ScrollViewer
    {
        public static readonly DependencyProperty CurrentVerticalOffsetProperty =
            DependencyProperty.Register("CurrentVerticalOffset", typeof(double), typeof(AnimatedScrollViewer),
                new PropertyMetadata(0.0, (d, e) => ((AnimatedScrollViewer)d).ScrollToVerticalOffset((double)e.NewValue)));

        public static readonly DependencyProperty CurrentHorizontalOffsetProperty =
            DependencyProperty.Register("CurrentHorizontalOffset", typeof(double), typeof(AnimatedScrollViewer),
                new PropertyMetadata(0.0, (d, e) => ((AnimatedScrollViewer)d).ScrollToHorizontalOffset((double)e.NewValue)));
    }

    /// <summary>
    /// Holds an animatable ScrollableHeightMultiplier value beside the showtimes list.
    /// </summary>
    public class ScrollViewerOffsetMediator : FrameworkElement
    {
        public static readonly DependencyProperty ScrollableHeightMultiplierProperty =
            DependencyProperty.Register("ScrollableHeightMultiplier", typeof(double), typeof(ScrollViewerOffsetMediator),
                new PropertyMetadata(0.0));
    }
}
