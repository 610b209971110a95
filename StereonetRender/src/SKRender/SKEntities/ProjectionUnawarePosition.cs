using DipsStereonet;
using SkiaSharp;
using StereonetRender.BaseRender;

namespace StereonetRender.SKRender.SKEntities;

/// <summary>
/// This position is for non-stereonet features and entities that exist within the stereonet global space (for
/// example drag handles and selection boxes). Projection functions are not applicable to these entities.
/// </summary>
public class ProjectionUnawarePosition : IStereonetPosition<SKRenderContext, SKPoint>
{ 
    /// <summary>
    /// Coordinates are already in stereonet global space, not a trend and plunge.
    /// </summary>
    public readonly Vector2D LogicalPosition;

    public ProjectionUnawarePosition(Vector2D logicalPosition)
    {
        LogicalPosition = logicalPosition;
    }

    /// <summary>
    /// The logical position is used as is; the context is ignored because no projection applies.
    /// </summary>
    public SKPoint GetPosition(SKRenderContext context)
    {
        return LogicalPosition.ToSKPoint();
    }
}
