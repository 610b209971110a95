/*
 * Draws a plane's daylight envelope as a parametric curve from PlaneDrawing, sampled at 500
 * points. Unlike the cone entity, this constructor does not turn clipping on.
 */
using DipsData.BearingData;
using DipsStereonet.Drawing;
using StereonetRender.BaseRender;

namespace StereonetRender.SKRender.SKEntities;

public class SKDaylightEnvelopeEntity : SKNormalizedParametricCurveEntity, IEntityWithData<Planar>
{
    private Planar p;

    public SKDaylightEnvelopeEntity(Planar p, LineFormat lineFormat, eDrawingLayer drawingLayer) : base(
        PlaneDrawing.GetDaylightEnvelopeSphericalPoint(p), 500, lineFormat, drawingLayer)
    {
        this.p = p;
    }

    public Planar Entity
    {
        get => p;
        set
        {
            // The curve is rebuilt before the equality check, so assigning an equal plane still
            // replaces it. Dirty notifications go out only when the plane differs.
            curveFunc = PlaneDrawing.GetDaylightEnvelopeSphericalPoint(value);
            DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref p, value, drawableDirtyDriver, highlightDirtyDriver,
                selectionDirtyDriver);
        }
    }
}
