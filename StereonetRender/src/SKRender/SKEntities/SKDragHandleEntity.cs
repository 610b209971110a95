/*
 * Draws a draggable handle at a trend/plunge. Any assigned constraint function is applied inside
 * the Position setter, so the stored position is always the constrained one. Drawing fills a red
 * square at the projected point. When the plunge bearing angle is negative, the direction is
 * reversed before projection. The handle always reports visible and sits on the topmost layer.
 */
using System;
using System.Drawing;
using DipsData.BearingData;
using DipsStereonet;
using SkiaSharp;
using StereonetRender.BaseRender;

namespace StereonetRender.SKRender.SKEntities;

public class SKDragHandleEntity : SKEntityBase
{
    private TrendPlunge position;

    /// <summary>
    /// The constraint applies only when Position is set. Assign it before setting Position, because
    /// changing it later leaves the current position unconstrained.
    /// </summary>
    public Func<TrendPlunge, TrendPlunge> constraintFunction;

    public override bool IsVisible { get => true; set { } }

    public override eDrawingLayer DrawingLayer => eDrawingLayer.TopMost;

    public TrendPlunge Position
    {
        get => position;
        set
        {
            // Apply constraint if one is defined before setting the position
            TrendPlunge constrainedPosition;
            // If a constraint function is defined, apply it to get the constrained position
            constrainedPosition = constraintFunction != null ? constraintFunction(value) : value;

            // Use DirtyState helper to set the position and notify if changed
            DirtyState.SetPropertyAndNotifyDirty(ref position, constrainedPosition, drawableDirtyDriver);
        }
    }

    protected override void DrawEntSK(SKRenderContext context)
    {
        // The reversal happens only for rendering, and the stored position keeps its negative
        // plunge.
        var renderPosition = context.projectionFunction.Invoke(
            position.PlungeBearing.Angle < 0
                ? position.ReverseDirection()
                : position).ToSKPoint();

        // Half-width of 10 units scaled through the canvas matrix, so the square matches the
        // anchor marker's size.
        var thickness2 = context.canvas.TotalMatrix.GetThicknessFromScale(10);

        var path = new SKPath();
        path.MoveTo(renderPosition.X - thickness2, renderPosition.Y + thickness2);
        path.LineTo(renderPosition.X - thickness2, renderPosition.Y - thickness2);
        path.LineTo(renderPosition.X + thickness2, renderPosition.Y - thickness2);
        path.LineTo(renderPosition.X + thickness2, renderPosition.Y + thickness2);
        path.Close();

        context.canvas.DrawPath(path, new SKPaint() { Color = Color.Red.ToSKColor() });
    }
}
