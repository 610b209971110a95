/*
 * Turns a Planar into a drawable great circle, and rebuilds its curve function whenever the plane
 * is replaced.
 */
using SkiaSharp;
using StereonetRender.BaseRender;
using DipsData.BearingData;
using DipsStereonet.Drawing;

namespace StereonetRender.SKRender.SKEntities
{
    public class SKPlaneEntity : SKNormalizedParametricCurveEntity, IEntityWithData<Planar>
    {
        private Planar p;

        public SKPlaneEntity(
            Planar p,
            LineFormat lineFormat,
            eDrawingLayer drawingLayer) : base(
                PlaneDrawing.GetGreatCircleSphericalPoint(p),
                80,
                lineFormat,
                drawingLayer)
        {
            this.p = p;
        }

        /// <summary>
        /// Declared with new, so code holding this object through a base-type reference reads the
        /// base Entity, not this one.
        /// </summary>
        public new Planar Entity
        {
            get => this.p;
            set
            {
                // The curve function is rebuilt before the dirty notification so a redraw uses the
                // new circle; this happens even when the value is unchanged.
                this.curveFunc = PlaneDrawing.GetGreatCircleSphericalPoint(value);
                DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(
                    ref p,
                    value,
                    this.drawableDirtyDriver,
                    this.highlightDirtyDriver,
                    this.selectionDirtyDriver);
            }
        }
    }
}
