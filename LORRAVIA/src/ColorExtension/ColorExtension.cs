/*
 * Converts WPF colors for rendering and for HSL edits. ToOpenGLColor premultiplies the channels by
 * alpha into an opaque float array, and ChangeColorBrightness blends channels toward black or
 * white. Desaturate goes out to HSL through ToHSL, clamps the saturation and comes back through
 * FromHSL, which writes into the caller's Color by reference.
 */
using System;
using System.Windows;

namespace LORRAVIA.ColorExtension
{
    public static class ColorExtension
    {
        public static float[] ToOpenGLColor(this System.Windows.Media.Color _color)
        {
            // Channels are scaled by ScA and divided by 256, so R=255 at full alpha gives about
            // 0.996, and half alpha halves each channel.
            float A = _color.ScA;
            float R = A * _color.R / 256;
            float G = A * _color.G / 256;
            float B = A * _color.B / 256;
            return new float[] { R, G, B, 1 }; //A is deliberately neglected, not serving any purpose which  can simply be controlled by changing transparency of the desired object 
        }

        /// Convert the current System.Windows.Media.Color into the HSL color space representation
        public static ColorHSL ToHSL(this System.Windows.Media.Color color)
        {
            return ColorHSL.FromColor(color);
        }
        public static System.Windows.Media.Color ChangeColorBrightness(System.Windows.Media.Color color, float correctionFactor)
        {

            float red = color.R;
            float green = color.G;
            float blue = color.B;

            // A factor in -1..1 keeps channels within 0..255. For example, -0.25 scales R=200 to
            // 150, while 0.5 moves R=100 halfway to 255, giving 177.5, which the byte cast
            // truncates to 177.
            if (correctionFactor < 0)
            {
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }

            return System.Windows.Media.Color.FromArgb(color.A, (byte)red, (byte)green, (byte)blue);
        }

        public static System.Windows.Media.Color Desaturate(this System.Windows.Media.Color color, double saturation)
        {
            var c = color.ToHSL();
            c.Saturation = Math.Min(1.0, Math.Max(0.0, saturation));
            var returnColor = default(System.Windows.Media.Color);
            // FromHSL sets alpha to 255, so the input color's alpha is not carried over.
            returnColor.FromHSL(c);
            return returnColor;
        }

        /// <summary>
        /// Hue is a 0..1 fraction of the circle. A saturation of zero yields gray with every
        /// channel equal to lightness, so 0.5 becomes 128.
        /// </summary>
        public static void FromHSL(this ref System.Windows.Media.Color color, ColorHSL hsl)
        {
            double r, g, b;

            if (hsl.Saturation == 0)
            {
                r = g = b = hsl.Lightness;
            }
            else
            {
                var q = hsl.Lightness < 0.5 ? hsl.Lightness * (1 + hsl.Saturation) : hsl.Lightness + hsl.Saturation - hsl.Lightness * hsl.Saturation;
                var p = 2 * hsl.Lightness - q;

                r = HueToRGB(p, q, hsl.Hue + (1.0 / 3.0));
                g = HueToRGB(p, q, hsl.Hue);
                b = HueToRGB(p, q, hsl.Hue - (1.0 / 3.0));
            }

            // Scaling by 256 would turn a channel of 1 into 256, so Math.Min caps it at 255 before
            // the byte cast.
            color.R = (byte)Math.Min(255, 256 * r);
            color.G = (byte)Math.Min(255, 256 * g);
            color.B = (byte)Math.Min(255, 256 * b);
            color.A = 255; // opacity is left to the shaders
        }

        /// <summary>
        /// t is wrapped by one period only, which is enough for hue offsets of ±1/3 around 0..1.
        /// With p=0, q=0.5 and hue 0, red gets q while green and blue get p.
        /// </summary>
        static double HueToRGB(double p, double q, double t)
        {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1.0 / 6.0) return p + (q - p) * 6.0 * t;
            if (t < 0.5) return q;
            if (t < 2.0 / 3.0) return p + (q - p) * (2.0 / 3.0 - t) * 6.0;
            return p;
        }

    }
}
