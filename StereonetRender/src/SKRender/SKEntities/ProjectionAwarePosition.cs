using DipsData.BearingData;
using DipsStereonet;
using SkiaSharp;
using StereonetRender.BaseRender;

namespace StereonetRender.SKRender.SKEntities;

/// <summary>
/// This position is for stereonet features and entities that exist within the stereonet dipspace (for
/// example poles, planes, and cones).  Projection functions are not applicable to gui space entities like
/// drag handles and selection boxes.
/// </summary>
public class ProjectionAwarePosition : IStereonetPosition<SKRenderContext, SKPoint>
{
    public readonly TrendPlunge SphericalPosition;

    public ProjectionAwarePosition(TrendPlunge sphericalPosition, bool allowWrapping = false)
    {
        // Negative plunges are clamped to the horizontal (plunge 0) with the trend kept, unless
        // wrapping is allowed; e.g. (40, -10) becomes (40, 0).
        SphericalPosition = !allowWrapping && sphericalPosition.Plunge < 0
            ? new TrendPlunge(sphericalPosition.Trend, 0)
            : sphericalPosition;
    }

    /// <summary>
    /// Position is recomputed on every draw, so a change of projection in the context moves the
    /// point without touching this object.
    /// </summary>
    public SKPoint GetPosition(SKRenderContext context)
    {
        var projectedVector = context.projectionFunction.Invoke(SphericalPosition);
        return projectedVector.ToSKPoint();
    }
}
