using DipsData.BearingData;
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
            // Tick length is 5 degrees in radians (about 0.0873), measured along plunge, so ticks
            // keep the same angular size whatever the plot scale.
            var markerLen = 5 * Math.PI / 180.0;
            var markerPaint = context.GetLinePaint(this.LineFormat);

            var strikeRightDipDirBearing = p.GetStrikeRightDipBearing();
            var path = new SkiaSharp.SKPath();
            // A tick runs from plunge 0 (the primitive circle) inward to plunge markerLen along
            // the right-hand strike trend.
            path.MoveTo(context.projectionFunction(new TrendPlunge(strikeRightDipDirBearing.StrikeR, 0)).ToSKPoint());
            path.LineTo(context.projectionFunction(new TrendPlunge(strikeRightDipDirBearing.StrikeR, markerLen)).ToSKPoint());
            context.canvas.DrawPath(path, markerPaint);

            var strikeLeftDipDirBearing = p.GetStrikeLeftDipBearing();
            path = new SkiaSharp.SKPath();
            // The left strike end is ticked the same way, starting on the primitive and going
            // inward.
            path.MoveTo(context.projectionFunction(new TrendPlunge(strikeLeftDipDirBearing.StrikeL, 0)).ToSKPoint());
            path.LineTo(context.projectionFunction(new TrendPlunge(strikeLeftDipDirBearing.StrikeL, markerLen)).ToSKPoint());
            context.canvas.DrawPath(path, markerPaint);

            var dipAngle = p.GetDipDipDirectionBearing().Dip;
            var DipDirection = p.GetDipDipDirectionBearing().DipDirection;
            path = new SkiaSharp.SKPath();
            // The dip tick starts at the plane's dip point and extends markerLen further down the
            // dip direction. With a dip near 90 degrees the end plunge goes past vertical, so the
            // projection gets a plunge above pi/2.
            path.MoveTo(context.projectionFunction(new TrendPlunge(DipDirection, dipAngle)).ToSKPoint());
            path.LineTo(context.projectionFunction(new TrendPlunge(DipDirection, dipAngle + markerLen)).ToSKPoint());
            context.canvas.DrawPath(path, markerPaint);
        }
    }
}
