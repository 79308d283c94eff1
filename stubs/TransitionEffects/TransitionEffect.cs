// Stand-in for the TransitionEffects shader library, written from its use in MoviePoster/src
// (MainWindow.xaml.cs, secondaryWindow.xaml.cs, PosterController.cs, Transitions.cs): effects with
// the members the windows set and animate. Each effect runs a pass-through pixel shader that draws
// the element unchanged, so the new image simply replaces the old one while Progress runs from 0 to 1.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace TransitionEffects
{
    public abstract class TransitionEffect : ShaderEffect
    {
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(double), typeof(TransitionEffect), new UIPropertyMetadata(0.0));

        /// <summary>The element drawn through the effect (sampler 0).</summary>
        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(TransitionEffect), 0);

        // ps_2_0: dcl t0.xy; dcl_2d s0; texld r0, t0, s0; mov oC0, r0; end.
        private static readonly uint[] passThroughTokens =
        {
            0xFFFF0200,
            0x0200001F, 0x80000000, 0xB0030000,
            0x0200001F, 0x90000000, 0xA00F0800,
            0x03000042, 0x800F0000, 0xB0E40000, 0xA0E40800,
            0x02000001, 0x800F0800, 0x80E40000,
            0x0000FFFF
        };

        // The tokens as the shader's little-endian bytes, made once for every effect.
        private static readonly byte[] passThrough = passThroughTokens.SelectMany(BitConverter.GetBytes).ToArray();

        protected TransitionEffect()
        {
            PixelShader shader = new PixelShader();
            shader.SetStreamSource(new MemoryStream(passThrough));
            PixelShader = shader;
            UpdateShaderValue(InputProperty);
        }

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
