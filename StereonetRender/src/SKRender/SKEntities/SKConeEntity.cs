/*
 * Draws a cone outline as a parametric curve built by ConeDrawing, sampled at 100 points, with
 * clipping turned on. Setting Entity rebuilds the curve function and marks the drawable, highlight
 * and selection state dirty.
 */
using DipsData.FeatureAnalysis;
using DipsStereonet.Drawing;
using StereonetRender.BaseRender;

namespace StereonetRender.SKRender.SKEntities;

public class SKConeEntity : SKNormalizedParametricCurveEntity, IEntityWithData<ICone>
{
    private ICone c;

    public SKConeEntity(ICone c, LineFormat lineFormat, eDrawingLayer drawingLayer) : base(
        ConeDrawing.GetConeSphericalPoint(c), 100, lineFormat, drawingLayer)
    {
        this.c = c;
        this.NeedsClipping = true;
    }

    public ICone Entity
    {
        get => c;
        set
        {
            // The curve function is replaced before the equality check, so even assigning an equal
            // cone rebuilds it.
            curveFunc = ConeDrawing.GetConeSphericalPoint(value);
            DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref c, value, drawableDirtyDriver, highlightDirtyDriver,
                selectionDirtyDriver);
        }
    }
}
