/*
 * Draws the fixed parts of a stereonet in the unit coordinates set up by the context builders:
 * disk fill and border, inner circles, outer ticks, crosshairs with tick marks, a centre cross,
 * and compass or degree labels. Rim and crosshair positions come from the context's projection
 * function, so they follow whatever projection the context holds. Sizes meant in pixels are
 * divided by the canvas x scale.
 */
using BearingData = DipsData.BearingData;
using SkiaSharp;
using StereonetRender.SKRender.SKEntities;
using System.Drawing;

namespace StereonetRender.SKRender
{
    public static class StereonetDrawHelpers
    {
        #region public methods
        public static void DrawStereonetFill(SKRenderContext context, Color stereonetColor)
        {
            var paint = SKPaintHelper.GetFillPaint(stereonetColor, true);
            // Radius 1 at the origin is the stereonet disk in the builders' coordinates.
            context.canvas.DrawCircle(0, 0, 1, paint);
        }

        public static void DrawStereonetBorder(SKRenderContext context, Color borderColor, float borderThickness)
        {
            var borderPaint = SKPaintHelper.GetLinePaint(context, new LineFormat(borderColor, borderThickness));
            context.canvas.DrawCircle(0, 0, 1.003f, borderPaint); // slightly bigger to account for Marker rings
        }

        public static void DrawInnerCircles(SKRenderContext context, SKPaint paint, int numCircles, float maxRadius)
        {
            if (numCircles <= 0) return;

            // t is i / (numCircles + 1), so neither the centre nor maxRadius gets a circle; 3
            // circles give 0.25, 0.5 and 0.75 of maxRadius.
            for (int i = 1; i <= numCircles; i++)
            {
                // Calculate radius from outer to center
                float t = (float)i / (numCircles + 1);  // normalized in [0, 1]
                float radius = maxRadius * t;

                context.canvas.DrawCircle(0, 0, radius, paint);
            }
        }

        public static void DrawOuterTicks(SKRenderContext context,
                                          SKPaint colour,
                                          int numberOfTickDivisions,
                                          float majorTickLengthScaleFactor = 1.031f,
                                          float minorTickLengthScaleFactor = 1.018f)

        {
            // Every tickIncrement-th division from i = 0 gets the major length. With 360 divisions
            // the increment is 5, so ticks 0, 5, 10 and so on are major; with 36 every tick is
            // major.
            int tickIncrement = MajorTickIncrementFromTickIncrement(numberOfTickDivisions);

            for (int i = 0; i < numberOfTickDivisions; i++)
            {
                var tickScale = i % tickIncrement == 0 ? majorTickLengthScaleFactor : minorTickLengthScaleFactor;

                double trend = ((float)i / numberOfTickDivisions) * Math.PI * 2;
                int plunge = 0;

                var p1 = context.projectionFunction.Invoke(new BearingData.TrendPlunge(trend, plunge)).ToSKPoint();
                // Scaling p1 about the origin pushes the tick straight outward, with a length of
                // (scale − 1) times p1's distance from the centre. For a point at radius 1 with
                // the major factor, that is 0.031.
                var p2 = new SKPoint(p1.X * tickScale, p1.Y * tickScale);
                context.canvas.DrawLine(p1, p2, colour);
            }
        }

        /// <summary>
        /// Unlisted counts return 1, which makes every tick major and keeps the modulo in
        /// DrawOuterTicks from dividing by zero.
        /// </summary>
        public static int MajorTickIncrementFromTickIncrement(int tickInc)
        {
            switch (tickInc)
            {
                case 360: return 5;
                case 180: return 5;
                case 120: return 3;
                case 72: return 2;
                default: return 1;
            }
        }

        public static void DrawCrosshairs(SKRenderContext context, SKPaint colour, int numDivisions, float crossWidth)
        {

            // Dividing 5 by the canvas x scale makes each tick extend 5 pixels either side of its
            // point; at a scale of 360 that is about 0.0139 units.
            float tickHalfSize = context.canvas.TotalMatrix.GetThicknessFromScale(5);

            var tickHalfSizePoint = new SKPoint(tickHalfSize, 0);
            var tickHalfSizePointYInverted = new SKPoint(0, tickHalfSize);

            // lines
            context.canvas.DrawLine(new SKPoint(1, 0), new SKPoint(crossWidth, 0), colour);
            context.canvas.DrawLine(new SKPoint(-crossWidth, 0), new SKPoint(-1, 0), colour);
            context.canvas.DrawLine(new SKPoint(0, 1), new SKPoint(0, crossWidth), colour);
            context.canvas.DrawLine(new SKPoint(0, -crossWidth), new SKPoint(0, -1), colour);

            // Axis tick marks
            DrawCrosshairTickMarks(context, colour, numDivisions, 0, tickHalfSizePoint);
            DrawCrosshairTickMarks(context, colour, numDivisions, Math.PI, tickHalfSizePoint);
            DrawCrosshairTickMarks(context, colour, numDivisions, Math.PI / 2, tickHalfSizePointYInverted);
            DrawCrosshairTickMarks(context, colour, numDivisions, -Math.PI / 2, tickHalfSizePointYInverted);
        }

        public static void DrawCrosshairTickMarks(SKRenderContext context, SKPaint colour, int numDivisions, double trend, SKPoint tickHalfSize)
        {
            for (int i = 0; i < numDivisions; i++)
            {
                // Plunge steps by a quarter turn divided by numDivisions, from 0 up to just below
                // π/2, so no tick is placed at plunge π/2. 9 divisions give 0 to 80 degrees in
                // 10-degree steps.
                double perPoint = ((float)i / numDivisions) * Math.PI / 2;
                var inter = context.projectionFunction.Invoke(new BearingData.TrendPlunge(trend, perPoint));

                context.canvas.DrawLine(inter.ToSKPoint() - tickHalfSize, inter.ToSKPoint() + tickHalfSize, colour);
            }
        }

        public static void DrawCenterCross(SKRenderContext context, SKPaint colour, float crossWidth)
        {
            context.canvas.DrawLine(new SKPoint(crossWidth, 0), new SKPoint(-crossWidth, 0), colour);
            context.canvas.DrawLine(new SKPoint(0, crossWidth), new SKPoint(0, -crossWidth), colour);
        }

        public static void DrawLabels(SKRenderContext context, Color color, float fontSize, string fontName, 
                                                bool showNorth, bool showSouth, bool showEast, bool showWest)
        {
            // The text size is fontSize times the canvas x scale, so 0.05 at a scale of 360 gives
            // 18.
            SKPaint paint = SKPaintHelper.GetTextPaint(context, new TextFormat(eTextAlignment.Center, color, fontName, fontSize * context.canvas.TotalMatrix.ScaleX));
            SKRect nMeasure = paint.GetTextPath("X", 0, 0).Bounds;
            float verticalCenter = nMeasure.Height * 0.5f;

            // Letters sit 1.02 plus one measured letter height from the centre, beyond the rim at
            // 1.
            float TextScaleFactor = 1.02f + nMeasure.Height;

            context.canvas.Save();
            // Moving down by half the letter height centres glyphs on their anchor, and the y flip
            // makes text upright; after the flip negative y is up, hence N at −TextScaleFactor.
            // Save and Restore keep both changes local.
            context.canvas.Translate(0, -verticalCenter);
            context.canvas.Scale(1, -1);
            if (showNorth) { context.canvas.DrawText("N", 0, -TextScaleFactor, paint); }
            if (showSouth) { context.canvas.DrawText("S", 0, TextScaleFactor, paint); }
            if (showEast) { context.canvas.DrawText("E", TextScaleFactor, 0, paint); }
            if (showWest) { context.canvas.DrawText("W", -TextScaleFactor, 0, paint); }

            context.canvas.Restore();
        }

        public static void DrawDegreeLabels(SKRenderContext context, int numberOfTickDivisions, Color color, float fontSize, string fontName)
        {
            int tickIncrement = DegreeLabelTickIncrementFromTickIncrement(numberOfTickDivisions);
            // Zero divisions draws no labels.
            if (tickIncrement == 0) return;

            SKPaint paint = SKPaintHelper.GetTextPaint(context, new TextFormat(eTextAlignment.Center, color, fontName, fontSize * context.canvas.TotalMatrix.ScaleX));

            SKRect nMeasure = paint.GetTextPath("X", 0, 0).Bounds;
            float verticalCenter = nMeasure.Height * 0.5f;

            float TextScaleFactor = 1.02f + nMeasure.Height;

            context.canvas.Save();
            context.canvas.Translate(0, -verticalCenter);
            context.canvas.Scale(1, -1);

            int degree = 0;
            // Integer division: a label count that does not divide 360 leaves the degree values
            // off from the label positions.
            int degreeInc = 360 / tickIncrement;
            for (int i = 0; i < tickIncrement; i++)
            {
                // Labels start at trend π and step backward by a full turn divided by the label
                // count, the opposite direction to DrawOuterTicks.
                double trend = -(float)i / tickIncrement * Math.PI * 2 + Math.PI;
                var v = context.projectionFunction(new BearingData.TrendPlunge(trend, 0)).ToSKPoint();
                var txt = degree.ToString();
                // The x offset grows with each label's own width, so wider numbers are pushed
                // further out sideways.
                float textWidthScaleFactor = 1.02f + paint.GetTextPath(txt, 0, 0).Bounds.Width;
                context.canvas.DrawText(txt, (float)v.X * textWidthScaleFactor, (float)v.Y * TextScaleFactor, paint);

                degree += degreeInc;
            }

            context.canvas.Restore();
        }

        /// <summary>
        /// Returns the number of degree labels for a division count. Unlisted counts get one label
        /// per division, and 0 yields none; 120 gives 12 labels 30 degrees apart.
        /// </summary>
        public static int DegreeLabelTickIncrementFromTickIncrement(int tickInc)
        {
            switch (tickInc)
            {
                case 360: return 36;
                case 180: return 36;
                case 120: return 12;
                case 72: return 36;
                case 40: return 4;
                case 36: return 36;
                case 24: return 12;
                case 8: return 4;
                default: return tickInc;
            }
        }
        #endregion
    }
}
