// Stand-in for the TransitionEffects shader library, written from its use in 008_MoviePoster/src
// (MainWindow.xaml.cs, secondaryWindow.xaml.cs, PosterController.cs, Transitions.cs): plain effects with
// the members the windows set and animate. No pixel shader is loaded, so the new image simply
// replaces the old one while Progress runs from 0 to 1.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace TransitionEffects
{
    public abstract class TransitionEffect : ShaderEffect
    {
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(double), typeof(TransitionEffect), new UIPropertyMetadata(0.0));

        /// <summary>The image being transitioned from.</summary>
        public Brush OldImage { get; set; }

        public string Name { get; set; }
    }

    public abstract class RandomizedTransitionEffect : TransitionEffect
    {
        public double RandomSeed { get; set; }
    }

    public class FadeTransitionEffect : TransitionEffect
    {
        protected override Freezable CreateInstanceCore()
        {
            return new FadeTransitionEffect();
        }
    }

    public class ShrinkTransitionEffect : TransitionEffect
    {
        protected override Freezable CreateInstanceCore()
        {
            return new ShrinkTransitionEffect();
        }
    }
}
