/*
 * Draws contour bands from a spherical binning strategy. On every draw it evaluates ValueFunc for
 * each bin, asks the strategy for contour rings at each configured level, and draws each level's
 * fill and/or outline in list order. ColorFunc supplies each level's colour. Nothing is cached
 * between draws, so changes in bin values appear on the next draw. Visibility changes mark the
 * drawable dirty only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DipsData.BearingData;
using DipsData.BinningStrategy;
using DipsStereonet;
using DipsStereonet.Drawing;
using SkiaSharp;
using StereonetRender.BaseRender;

namespace StereonetRender.SKRender.SKEntities;

public class SKBinningEntity<TBin> : SKEntityBase
{
    private ISphericalBinningStrategy<TBin> binningStrat;
    private Func<TBin, double> ValueFunc;
    private Func<double, System.Drawing.Color> ColorFunc;
    private List<double> contourLevels;
    private bool drawLines;
    private bool drawFill;
    private bool isVisible = true;

    public SKBinningEntity(
        ISphericalBinningStrategy<TBin> binningStrat,
        Func<TBin, double> ValueFunc,
        Func<double, System.Drawing.Color> ColorFunc,
        List<double> contourLevels,
        bool drawLines,
        bool drawFill)
    {
        this.binningStrat = binningStrat;
        this.ValueFunc = ValueFunc;
        this.ColorFunc = ColorFunc;
        this.contourLevels = contourLevels;
        this.drawLines = drawLines;
        this.drawFill = drawFill;
    }

    public override bool IsVisible
    {
        get => isVisible;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isVisible, value, drawableDirtyDriver);
    }

    public override eDrawingLayer DrawingLayer => eDrawingLayer.Contours;

    protected override void DrawEntSK(SKRenderContext context)
    {
        // With no levels, nothing is drawn and the bins are not evaluated.
        if (contourLevels.Count == 0) return;

        // Builds the bin-to-value map passed to GenerateContourPolygons. A bin returned twice
        // keeps the value from its last visit.
        Dictionary<TBin, double> WriteData()
        {
            var tempBinningData = new Dictionary<TBin, double>();

            foreach (var bin in binningStrat.GetAllBins())
            {
                tempBinningData[bin] = ValueFunc(bin);
            }

            return tempBinningData;
        }

        var data = WriteData();

        // ToList runs ColorFunc and GenerateContourPolygons once per level. The list is read again
        // by later Skip lookups, so evaluating it once avoids repeating that work.
        var levels = contourLevels.Select(level => (Color: ColorFunc(level), Polygons: binningStrat.GenerateContourPolygons(level, data))).ToList();

        for (var i = 0; i < levels.Count; i++)
        {
            var (color, contourPolygons) = levels[i];

            // An empty level draws nothing itself. It can still be picked as the clear level for a
            // lower level, and its empty ring list then cuts no holes.
            if (contourPolygons.Count == 0) continue;

            if (drawFill)
            {
                // A clear level above (out of range, not filled) paints nothing over this level's
                // fill, so its rings are cut out of it as holes.
                var clear = levels.Skip(i + 1).FirstOrDefault(l => l.Color.A == 0).Polygons ?? [];
                // With even-odd filling, an area inside this level's outer ring and a clear
                // level's inner ring is covered twice, so it stays unfilled and leaves a band.
                // Only the first clear level above is used. If there is none, the default tuple's
                // null Polygons becomes an empty list.
                RenderFilledContours([.. contourPolygons, .. clear], color, context);
            }

            if (drawLines)
            {
                // When fills are on, outlines are black so they stand out from the fill colour.
                // Each level's lines are drawn right after its own fill, so a later opaque fill
                // covers earlier lines where they overlap.
                var lineColor = drawFill ? SKColors.Black : color.ToSKColor();
                RenderContourLines(contourPolygons, lineColor, context);
            }
        }
    }

    /// <summary>
    /// All rings go into one path so the even-odd rule works across rings, including holes added
    /// from other levels.
    /// </summary>
    private void RenderFilledContours(IList<IList<TrendPlunge>> contourPolygons,
        System.Drawing.Color fillColor,
        SKRenderContext context)
    {
        var paint = new SKPaint
        {
            Color = fillColor.ToSKColor(),
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        };

        // Create a single path with all contour rings
        var path = new SKPath();
        path.FillType = SKPathFillType.EvenOdd;

        // Add each ring as a separate contour
        foreach (var ring in contourPolygons)
        {
            // Skipping empty rings keeps ring[0] from indexing past the end of the list.
            if (ring.Count > 0)
            {
                // Move to the first point
                var firstPoint = context.projectionFunction.Invoke(ring[0]);
                path.MoveTo((float)firstPoint.X, (float)firstPoint.Y);

                // Add remaining points as lines
                for (var i = 1; i < ring.Count; i++)
                {
                    var point = context.projectionFunction.Invoke(ring[i]);
                    path.LineTo((float)point.X, (float)point.Y);
                }

                // Close the ring
                path.Close();
            }
        }

        // Draw the entire path with the specified paint
        context.canvas.DrawPath(path, paint);
    }

    /// <summary>
    /// Unlike fills, each ring is stroked as its own path, so overlapping rings do not cancel each
    /// other out.
    /// </summary>
    private void RenderContourLines(IList<IList<TrendPlunge>> contourPolygons,
        SKColor lineColor,
        SKRenderContext context)
    {
        // A 2-unit stroke width is converted through the canvas matrix to keep line weight steady
        // under zoom.
        var thickness = context.canvas.TotalMatrix.GetThicknessFromScale(2.0f);

        var paint = new SKPaint
        {
            Color = lineColor,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = thickness
        };

        // Render each ring's boundary
        foreach (var ring in contourPolygons)
        {
            if (ring.Count > 0)
            {
                var path = new SKPath();

                // Move to the first point
                var firstPoint = context.projectionFunction.Invoke(ring[0]);
                path.MoveTo((float)firstPoint.X, (float)firstPoint.Y);

                // Add remaining points as lines
                for (var i = 1; i < ring.Count; i++)
                {
                    var point = context.projectionFunction.Invoke(ring[i]);
                    path.LineTo((float)point.X, (float)point.Y);
                }

                // Close the ring
                path.Close();

                // Draw the ring outline
                context.canvas.DrawPath(path, paint);
            }
        }
    }
}
