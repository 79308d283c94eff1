using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace xamlSpinnersWPF
{
    /// <summary>
    /// Busy indicator for downloads: a toothed ring that keeps turning.
    /// </summary>
    public class ucSpinnerCogs : UserControl
    {
        /// <summary>
        /// The animation starts in the constructor, so the ring is already turning before the
        /// control is first shown.
        /// </summary>
        public ucSpinnerCogs()
        {
            RotateTransform turn = new RotateTransform();
            // Dash and gap lengths are multiples of the stroke thickness, so {1, 1} gives 4-pixel
            // teeth with 4-pixel gaps; the 0.5, 0.5 origin turns the ring about its own centre.
            Content = new Ellipse { Stroke = Brushes.White, StrokeThickness = 4, StrokeDashArray = new DoubleCollection { 1, 1 }, RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = turn };
            turn.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(0, 360, TimeSpan.FromSeconds(3)) { RepeatBehavior = RepeatBehavior.Forever });
        }
    }

    /// <summary>
    /// Busy indicator for loading: a broken ring that keeps turning.
    /// </summary>
    public class ucSpinnerSwirl : UserControl
    {
        public ucSpinnerSwirl()
        {
            RotateTransform turn = new RotateTransform();
            // At thickness 3, {8, 4} gives 24-pixel arcs with 12-pixel breaks.
            Content = new Ellipse { Stroke = Brushes.White, StrokeThickness = 3, StrokeDashArray = new DoubleCollection { 8, 4 }, RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = turn };
            // One turn per second, three times the speed of the cog ring.
            turn.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }
    }
}
