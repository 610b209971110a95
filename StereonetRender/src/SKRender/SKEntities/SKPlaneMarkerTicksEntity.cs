/*
 * Projects each start and end pair of the plane's marker ticks onto the stereonet and strokes it
 * as a short line, using one paint built from the entity's line format. Setting the plane, line
 * format or visibility marks only the drawable layer dirty, so the next redraw picks up the
 * change.
 */
using DipsData.BearingData;
using DipsStereonet.Drawing;
using StereonetRender.BaseRender;
using StereonetRender.BaseRender.Context;
using static StereonetRender.BaseRender.DirtyState;
using static StereonetRender.BaseRender.DirtyState.Driver;

namespace StereonetRender.SKRender.SKEntities
{
    /// <summary>
    /// Draws three short ticks on a plane's trace: one at each strike end and one at the dip point,
    /// all in the same line format.
    /// </summary>
    public class SKPlaneMarkerTicksEntity : SKEntityBase, IEntityWithData<Planar>
    {
        private Planar p;
        private LineFormat lineFormat;

        private bool isVisible = true;

        public SKPlaneMarkerTicksEntity(Planar p, LineFormat lineFormat, eDrawingLayer drawingLayer)
        {
            this.p = p;
            this.lineFormat = lineFormat;
            this.DrawingLayer = drawingLayer;
        }

        public Planar Entity
        {
            get => this.p;
            // The equality check means that assigning an equal plane again raises no redraw.
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.p, value, this.drawableDirtyDriver);
        }

        public override bool IsVisible
        {
            get => this.isVisible;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.isVisible, value, this.drawableDirtyDriver);
        }

        public override eDrawingLayer DrawingLayer { get; }

        public LineFormat LineFormat
        {
            get => this.lineFormat;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.lineFormat, value, this.drawableDirtyDriver);
        }

        protected override void DrawEntSK(SKRenderContext context)
        {
            // The paint is fetched once before the loop, so every tick shares it.
            var markerPaint = context.GetLinePaint(this.LineFormat);
            foreach (var (start, end) in PlaneDrawing.GetMarkerTicks(p))
            {
                // A new path for each tick keeps each tick a separate two-point segment, so
                // consecutive ticks are never joined.
                var path = new SkiaSharp.SKPath();
                path.MoveTo(context.projectionFunction(start).ToSKPoint());
                path.LineTo(context.projectionFunction(end).ToSKPoint());
                context.canvas.DrawPath(path, markerPaint);
            }
        }
    }
}
