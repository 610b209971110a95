/*
 * Builds SkiaSharp paints from the renderer's line, fill and text formats. Widths, dash lengths,
 * blur radii and font sizes are passed through GetThicknessFromScale with the canvas's current
 * total matrix, so each result depends on the transform active when it is requested. Each call
 * returns a new paint.
 */
using System;
using System.Drawing;
using SkiaSharp;
using StereonetRender.BaseRender;

namespace StereonetRender.SKRender.SKEntities
{
    public static class SKPaintHelper
    {
        public static readonly SKPaint EmptyPaint = new()
        {
            Color = SKColor.Empty
        };

        public static readonly LineFormat EditEntityLineFormat = new(Color.Red, 3, true, true);
        public static readonly FillFormat EditEntityFillFormat = new(false, Color.White, true);

        public static SKPaint GetLinePaint(SKRenderContext context, LineFormat lineFormat)
        {
            // Line width, dash pattern and antialiasing all come from the LineFormat. A dashed
            // line alternates 10 on and 5 off, both scaled and starting at phase 0.
            var lineThickness = context.canvas.TotalMatrix.GetThicknessFromScale(lineFormat.LineWidth);
            return new SKPaint()
            {
                Color = lineFormat.LineColor.ToSKColor(),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = lineThickness,
                IsAntialias = lineFormat.IsAntialias,
                PathEffect = lineFormat.Dash ? SKPathEffect.CreateDash([context.canvas.TotalMatrix.GetThicknessFromScale(10f), context.canvas.TotalMatrix.GetThicknessFromScale(5f)], 0) : null,
            };
        }

        /// <summary>
        /// The stroke is 1.5 times wider, with a solid blur of 0.75 times the width that keeps the
        /// stroke opaque and adds a halo. Example: LineWidth 2 gives stroke 3 and blur 1.5 before
        /// scaling.
        /// </summary>
        public static SKPaint GetSelectedLinePaint(SKRenderContext context, LineFormat lineFormat)
        {
            var lineThickness = context.canvas.TotalMatrix.GetThicknessFromScale(lineFormat.LineWidth * 1.5f);
            var blurSize = context.canvas.TotalMatrix.GetThicknessFromScale(lineFormat.LineWidth * 0.75f);
            return new SKPaint()
            {
                Color = lineFormat.LineColor.ToSKColor(),
                MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Solid, blurSize),
                IsStroke = true,
                StrokeWidth = lineThickness
            };
        }

        /// <summary>
        /// Keeps the normal width but applies a normal blur of 1.5 times the width, which softens
        /// the whole stroke into a glow.
        /// </summary>
        public static SKPaint GetHighlightLinePaint(SKRenderContext context, LineFormat lineFormat)
        {
            var lineThickness = context.canvas.TotalMatrix.GetThicknessFromScale(lineFormat.LineWidth);
            var blurSize = context.canvas.TotalMatrix.GetThicknessFromScale(lineFormat.LineWidth * 1.5f);
            return new SKPaint()
            {
                Color = lineFormat.LineColor.ToSKColor(),
                MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, blurSize),
                IsStroke = true,
                StrokeWidth = lineThickness
            };
        }

        /// <summary>
        /// The FillFormat overload takes colour and antialiasing from the format, while the Color
        /// and SKColor overloads default to antialiased.
        /// </summary>
        public static SKPaint GetFillPaint(FillFormat fillFormat) => new()
        {
            Color = fillFormat.FillColor.ToSKColor(),
            Style = SKPaintStyle.Fill,
            IsAntialias = fillFormat.IsAntialias,
        };

        public static SKPaint GetFillPaint(Color color, Boolean isAntiAlias = true) => new()
        {
            Color = color.ToSKColor(),
            Style = SKPaintStyle.Fill,
            IsAntialias = isAntiAlias,
        };

        public static SKPaint GetFillPaint(SKColor color, Boolean isAntiAlias = true) => new()
        {
            Color = color,
            Style = SKPaintStyle.Fill,
            IsAntialias = isAntiAlias,
        };

        public static SKPaint GetTextPaint(SKRenderContext context, TextFormat textFormat)
        {
            return new SKPaint()
            {
                Typeface = SKTypeface.FromFamilyName(
            textFormat.FontName,
            textFormat.Bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal,
            SKFontStyleWidth.Normal,
            textFormat.Italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright),
                TextSize = context.canvas.TotalMatrix.GetThicknessFromScale(textFormat.FontSize),
                TextAlign = ToSKTextAlign(textFormat.TextAlignment),
                Color = textFormat.TextColor.ToSKColor(),
                IsAntialias = true
            };
        }

        /// <summary>
        /// Only the three listed alignments are mapped; any other value throws when a text paint is
        /// built.
        /// </summary>
        private static SKTextAlign ToSKTextAlign(eTextAlignment alignment) => alignment switch
        {
            eTextAlignment.Left => SKTextAlign.Left,
            eTextAlignment.Center => SKTextAlign.Center,
            eTextAlignment.Right => SKTextAlign.Right,
            _ => throw new NotImplementedException($"Unsupported text alignment: {alignment}")
        };
    }
}
