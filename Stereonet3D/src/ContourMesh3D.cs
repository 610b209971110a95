using System;
using System.Collections.Generic;
using DipsData;
using BearingData = DipsData.BearingData;
using DipsStereonet;
using SkiaSharp;

namespace Stereonet3D
{
    /// <summary>
    /// Renders a contour level as an alpha-mask texture for the hemisphere surface shader.
    ///
    /// Each polygon is a closed trend/plunge boundary from the 2D contouring pipeline.
    /// SkiaSharp fills those boundaries onto an 8-bit single-channel texture using a
    /// stereographic projection, so each texel corresponds to a hemisphere UV pixel.
    /// </summary>
    public static class ContourMesh3D
    {
        /// <summary>
        /// Renders contour polygons into an 8-bit alpha mask texture.
        /// Interior pixels are filled; exterior pixels stay transparent.
        /// The fill is repeated one texture width to the left and right to cover wrap-around.
        /// </summary>
        /// <param name="level">Contour level value (currently unused).</param>
        /// <param name="polygons">Closed polygons from the 2D projection (trend/plunge island boundaries).</param>
        /// <param name="textureWidth">Mask texture width in texels.</param>
        /// <param name="textureHeight">Mask texture height in texels.</param>
        public static byte[] GenerateContourLevelTexture(
            double level,
            IList<IList<BearingData.TrendPlunge>> polygons,
            int textureWidth,
            int textureHeight)
        {
            // With no polygons, the result is an all-zero mask of the same size.
            if (polygons.Count == 0)
                return new byte[textureWidth * textureHeight];

            // Alpha8 gives one byte per texel, so the returned array is width*height bytes.
            using var bitmap = new SKBitmap(textureWidth, textureHeight, SKColorType.Alpha8, SKAlphaType.Opaque);
            using var canvas = new SKCanvas(bitmap);
            canvas.Clear(SKColors.Transparent);

            var fillPaint = new SKPaint
            {
                Color       = SKColors.White,
                Style       = SKPaintStyle.Fill,
                IsAntialias = true
            };

            var path = new SKPath();
            // EvenOdd makes nested polygons act as holes in the outer boundary.
            path.FillType = SKPathFillType.EvenOdd;

            foreach (var polygon in polygons)
            {
                if (polygon.Count == 0) continue;

                var (startX, startY) = MapTPToTextureCoords(polygon[0], textureWidth, textureHeight);
                path.MoveTo(startX, startY);

                for (int i = 1; i < polygon.Count; i++)
                {
                    var (x, y) = MapTPToTextureCoords(polygon[i], textureWidth, textureHeight);
                    path.LineTo(x, y);
                }

                path.Close();
            }

            canvas.DrawPath(path, fillPaint);

            using (new SKAutoCanvasRestore(canvas))
            {
                // This draws shifted copies one width left and right, so polygons crossing the
                // wrap edge fill on both sides.
                canvas.Translate(-textureWidth, 0);
                canvas.DrawPath(path, fillPaint);
            }

            using (new SKAutoCanvasRestore(canvas))
            {
                canvas.Translate(textureWidth, 0);
                canvas.DrawPath(path, fillPaint);
            }

            return bitmap.Bytes;
        }

        /// <summary>
        /// Converts a trend/plunge point to pixel coordinates in the mask texture.
        /// </summary>
        private static (float X, float Y) MapTPToTextureCoords(BearingData.TrendPlunge tp, int textureWidth, int textureHeight)
        {
            var projection = DipsStereonet.Drawing.StereographicProjection2D.BearingToLogical(
                tp,
                DipsStereonet.Drawing.StereographicProjection2D.eProjectionMethod.EQUAL_ANGLE,
                DipsStereonet.Drawing.StereographicProjection2D.eProjectionHemisphere.LOWER_HEMISPHERE);

            // The projection range -1..1 maps to 0..width. For example, X=0 with width 512 gives
            // u=256.
            float u = (float)((projection.X + 1.0) * 0.5 * textureWidth);
            float v = (float)((projection.Y + 1.0) * 0.5 * textureHeight);

            // Points are clamped inside the texture, so an outlying point lands on the border
            // texel.
            u = Math.Max(0, Math.Min(textureWidth  - 1, u));
            v = Math.Max(0, Math.Min(textureHeight - 1, v));

            return (u, v);
        }
    }
}
