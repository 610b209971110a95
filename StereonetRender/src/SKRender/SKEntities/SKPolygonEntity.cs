/*
 * Renders a polygon of TrendPlunge values on a Skia canvas by projecting each one to a screen
 * point with the context's projection function. DrawEntSK, DrawHighlight and DrawSelected all feed
 * the same static Draw routine and differ only in the paint built from the shared LineFormat.
 * Setting visibility, format or data passes all three dirty drivers, while the highlight and
 * selection flags pass only their own. Each overlay pass cleans its driver after running.
 */
using DipsData.BearingData;
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using System.Collections.Generic;
using System.Linq;

namespace StereonetRender.SKRender.SKEntities
{
    public class SKPolygonEntity :
        SKEntityBase,
        IHighlightableEnt<SKRenderContext>,
        ISelectableEnt<SKRenderContext>,
        IEntityWithData<IEnumerable<TrendPlunge>>
    {
        private LineFormat lineFormat;
        private IEnumerable<TrendPlunge> tps;

        private bool isHighlight = false;
        private readonly DirtyState.Driver highlightDirtyDriver = new();

        private bool isVisible = true;

        private bool isSelected = false;
        private readonly DirtyState.Driver selectionDirtyDriver = new();

        public SKPolygonEntity(IEnumerable<TrendPlunge> tps, LineFormat lineFormat, eDrawingLayer drawingLayer,
            bool isClosed = true)
        {
            this.tps = tps;
            this.IsClosed = isClosed;
            this.lineFormat = lineFormat;
            this.NeedsClipping = true;
            this.DrawingLayer = drawingLayer;
        }

        public override bool IsVisible
        {
            get => isVisible;
            set
            {
                // Passes the drawable, highlight and selection drivers together, because hiding
                // the polygon changes what every pass would draw.
                DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isVisible, value,
                    drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
            }
        }
        public override eDrawingLayer DrawingLayer { get; }
        public LineFormat LineFormat
        {
            get => lineFormat;
            set
            {
                DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref lineFormat, value,
                    drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
            }
        }
        public IEnumerable<TrendPlunge> Entity
        {
            get => tps;
            set
            {
                DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref tps, value,
                    drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
            }
        }

        public bool IsClosed { get; }

        public bool IsHighlight
        {
            get => isHighlight;
            set
            {
                // Only the highlight driver is passed, so toggling the highlight leaves the main
                // drawing's dirty state alone.
                DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isHighlight, value, highlightDirtyDriver);
            }
        }

        public DirtyState HighlightIsDirty => highlightDirtyDriver.DirtyState;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isSelected, value, selectionDirtyDriver);
            }
        }

        public DirtyState SelectionIsDirty => selectionDirtyDriver.DirtyState;

        private static void Draw(SKRenderContext context, SkiaSharp.SKPaint paint, IEnumerable<TrendPlunge> tps)
        {
            bool needsWrappedDraw = false;
            // Select is lazy, so the flag is set only while DrawPointArray enumerates these
            // points. It must therefore be read after that call returns; reading it earlier would
            // always give false. The projection also runs again on each enumeration inside
            // DrawPointArray.
            var points = tps.Select(x =>
            {
                needsWrappedDraw |= x.PlungeBearing.Angle < 0;
                return context.projectionFunction(x).ToSKPoint();
            });
            DrawPointArray(context, points, paint, true);
            // When any bearing has a negative plunge angle, the polygon is drawn a second time
            // from every bearing reversed, giving two outlines with the same paint.
            if (needsWrappedDraw)
            {
                var flippedPoints = tps.Select(x => context.projectionFunction(x.ReverseDirection()).ToSKPoint());
                DrawPointArray(context, flippedPoints, paint, true);
            }
        }

        public static void DrawPointArray(SKRenderContext drawContext, IEnumerable<SkiaSharp.SKPoint> points, 
            SkiaSharp.SKPaint paint, bool isClosed = false)
        {
            // An empty sequence draws nothing and leaves the canvas untouched.
            if (points.Any())
            {
                var path = new SkiaSharp.SKPath();
                //move to first point
                path.MoveTo(points.First().X, points.First().Y); //moves start point of line
                // The loop starts again at the first point, so the first segment has zero length.
                // For A, B, C with isClosed the path is A-A, A-B, B-C, then Close adds C-A.
                foreach (var p in points)
                {
                    path.LineTo(p.X, p.Y); //draws line to points
                }

                if (isClosed)
                {
                    path.Close();
                }

                drawContext.canvas.DrawPath(path, paint);
            }
        }

        protected override void DrawEntSK(SKRenderContext context)
        {
            var paint = SKPaintHelper.GetLinePaint(context, lineFormat);
            Draw(context, paint, tps);
        }

        public void DrawHighlight(SKRenderContext context)
        {
            if (IsVisible && IsHighlight)
            {
                var paint = SKPaintHelper.GetHighlightLinePaint(context, lineFormat);
                Draw(context, paint, tps);
            }
            // Cleaned even when nothing was drawn, so a hidden or unhighlighted polygon still has
            // its highlight driver cleaned after this pass.
            highlightDirtyDriver.MakeClean();
        }

        public void DrawSelected(SKRenderContext context)
        {
            if (IsVisible && isSelected)
            {
                var paint = SKPaintHelper.GetSelectedLinePaint(context, lineFormat);
                Draw(context, paint, tps);
            }
            selectionDirtyDriver.MakeClean();
        }
    }
}
