/*
 * Makes a marker entity whose position is resolved on each draw, either by projecting a
 * trend/plunge or by using a logical 2D coordinate as it is. Two factory methods pick the position
 * kind. The entity always reports visible and sits on the topmost layer. Drawing fills a red
 * square centred on the resolved point, with a half-width scaled from the canvas matrix. Assigning
 * Position marks the drawable dirty.
 */
using System.Drawing;
using DipsData.BearingData;
using DipsStereonet;
using SkiaSharp;
using StereonetRender.BaseRender;

namespace StereonetRender.SKRender.SKEntities;

public class SKAnchorPointEntity : SKEntityBase, IPositionEntity<SKRenderContext, SKPoint>
{
    /// <summary>
    /// This starts as null!, so an instance created with new rather than Create must have Position
    /// assigned before it is drawn.
    /// </summary>
    private IStereonetPosition<SKRenderContext, SKPoint> position = null!;

    /// <summary>
    /// ProjectionAwarePosition is built with wrapping off, so a negative plunge is stored as plunge
    /// 0 at the same trend.
    /// </summary>
    public static SKAnchorPointEntity Create(TrendPlunge tp)
    {
        return new SKAnchorPointEntity()
        {
            Position = new ProjectionAwarePosition(tp)
        };
    }
    public static SKAnchorPointEntity Create(Vector2D coord)
    {
        return new SKAnchorPointEntity()
        {
            Position = new ProjectionUnawarePosition(coord)
        };
    }

    /// <summary>
    /// The setter discards its value, so this entity cannot be hidden through IsVisible.
    /// </summary>
    public override bool IsVisible { get => true; set { } }

    public override eDrawingLayer DrawingLayer => eDrawingLayer.TopMost;

    public IStereonetPosition<SKRenderContext, SKPoint> Position
    {
        get => position;
        set => DirtyState.SetPropertyAndNotifyDirty(ref position, value, drawableDirtyDriver);
    }

    protected override void DrawEntSK(SKRenderContext context)
    {
        var renderPosition = position.GetPosition(context);

        // The value is half the square's side, so the square spans 2 × thickness2 on each axis.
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
