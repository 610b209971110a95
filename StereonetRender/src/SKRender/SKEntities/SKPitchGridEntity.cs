/*
 * Draws a plane's great circle through the base entity, then overlays pitch-grid trend lines on
 * the same canvas with the same paint.
 */
using DipsData.BearingData;
using DipsStereonet.Drawing;
using SkiaSharp;
using System;
using StereonetRender.BaseRender;

namespace StereonetRender.SKRender.SKEntities;

public class SKPitchGridEntity : SKPlaneEntity
{
    public SKPitchGridEntity(
        Planar p,
        LineFormat lineFormat,
        eDrawingLayer drawingLayer)
        : base(
            p,
            lineFormat,
            drawingLayer)
    {
        this.LineFormat = lineFormat;
    }

    protected override void Draw(SKRenderContext context, int numSteps, SKPaint paint, Func<double, TrendPlunge> curveFunc)
    {
        // The base curve is drawn first, so the trend lines paint over it.
        base.Draw(context, numSteps, paint, curveFunc);
        // Draw trend lines
        foreach(var t in PlaneDrawing.GetPitchGridTrendLines(Entity, 36))
        {
             // Each tuple gives two spherical end points; both are projected and joined by a
             // straight segment rather than a sampled curve.
             context.canvas.DrawLine(context.projectionFunction.Invoke(t.Item1).ToSKPoint(), context.projectionFunction.Invoke(t.Item2).ToSKPoint(), paint);
        }
    }
}
