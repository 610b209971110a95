using DipsStereonet;
using SkiaSharp;
using System.Drawing;

namespace StereonetRender.SKRender
{
    public static class SKExtensions
    {
        public static SKPoint ToSKPoint(this Vector2D vector2)
        {
            return new SKPoint((float)vector2.X, (float)vector2.Y);
        }

        public static SKColor ToSKColor(this Color from)
        {
            return new SKColor(from.R, from.G, from.B, from.A);
        }

        /// <summary>
        /// Divides by the canvas X scale so a pixel thickness stays the same on screen, e.g. 3 px
        /// at scale 200 becomes 0.015 units. It assumes uniform scale and no rotation.
        /// </summary>
        public static float GetThicknessFromScale(this SKMatrix mat, float thickness)
        {
            // when we add a scaling factor to the canvas, line thickness also scales, so we need to account for that
            return thickness / mat.ScaleX;
        }
    }
}
