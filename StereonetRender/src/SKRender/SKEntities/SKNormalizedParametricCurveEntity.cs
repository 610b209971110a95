/*
 * Draws a curve on a stereonet by sampling a function from a parameter in 0 to 1 to a trend and
 * plunge, projecting each sample and drawing the points as one polyline. Changes to visibility,
 * line format, selection or highlight go to dirty drivers. The selection and highlight passes
 * redraw the same curve with half the samples and their own paints, then mark their driver clean.
 * Samples with a negative plunge angle add a second polyline of reversed directions.
 */
using DipsData.BearingData;
using StereonetRender.BaseRender;
using SkiaSharp;
using System;
using System.Linq;

namespace StereonetRender.SKRender.SKEntities
{
    public class SKNormalizedParametricCurveEntity : SKEntityBase, ISelectableEnt<SKRenderContext>, IHighlightableEnt<SKRenderContext>
    {
        private readonly int numSteps;

        private LineFormat lineFormat;
        protected Func<double, TrendPlunge> curveFunc;

        private bool isSelected = false;
        private bool isHighlight = false;
        private bool isVisible = true;

        protected DirtyState.Driver selectionDirtyDriver = new();
        protected readonly DirtyState.Driver highlightDirtyDriver = new();

        public SKNormalizedParametricCurveEntity(Func<double, TrendPlunge> curveFunc,
                                                 int numSteps,
                                                 LineFormat lineFormat,
                                                 eDrawingLayer drawingLayer)
        {
            this.curveFunc = curveFunc;
            this.numSteps = numSteps;
            this.lineFormat = lineFormat;
            DrawingLayer = drawingLayer;
        }


        public override bool IsVisible
        {
            get => isVisible;
            // All three drivers are passed because visibility gates the normal, selection and
            // highlight draws.
            set => DirtyState
                .SetPropertyAndNotifyDirtyIfNotEqual(ref isVisible, value,
                                                     drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
        }

        public override eDrawingLayer DrawingLayer { get; }


        public LineFormat LineFormat
        {
            get => lineFormat;
            set => DirtyState
                       .SetPropertyAndNotifyDirtyIfNotEqual(ref lineFormat, value,
                                                            drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
                       
        }

        public bool IsSelected
        {
            get => isSelected;
            // Only the selection driver is passed, so selecting alone does not invalidate the
            // normal drawing.
            set => DirtyState
                       .SetPropertyAndNotifyDirtyIfNotEqual(ref isSelected, value, selectionDirtyDriver);
        }
        public DirtyState SelectionIsDirty => selectionDirtyDriver.DirtyState;

        public bool IsHighlight
        {
            get => isHighlight;
            set => DirtyState
                       .SetPropertyAndNotifyDirtyIfNotEqual(ref isHighlight, value, highlightDirtyDriver);
        }
        public DirtyState HighlightIsDirty => highlightDirtyDriver.DirtyState;

        protected virtual void Draw(SKRenderContext context,
                                    int numSteps,
                                    SKPaint paint,
                                    Func<double, TrendPlunge> curveFunc)
        {
            // Multiplying by 1.0 forces floating-point division, so the first sample is 0 and the
            // last is exactly 1.
            var points = Enumerable
                .Range(0, numSteps)
                .Select(i => 1.0 * i / (numSteps - 1)) // x = 0.0, 0.25, 0.5, 0.75, 1.0
                .Select(x => curveFunc((double)x)) // TrendPlunge = f(x)
                .ToList();

            bool needsWrappedDraw = false;
            // Select is deferred, so needsWrappedDraw only changes while DrawPointArray enumerates
            // points_sk. The check below relies on that enumeration having already run.
            var points_sk = points
                .Select(x => { needsWrappedDraw |= x.PlungeBearing.Angle < 0.0; return context.projectionFunction(x).ToSKPoint(); });
            SKPolygonEntity.DrawPointArray(context, points_sk, paint);

            if (needsWrappedDraw)
            {
                // Each sample is reversed and projected again, giving a second polyline built from
                // the opposite direction of every point.
                var points_sk_opposite = points
                    .Select(x => context.projectionFunction(x.ReverseDirection()).ToSKPoint());
                SKPolygonEntity.DrawPointArray(context, points_sk_opposite, paint);

            }
        }

        protected override void DrawEntSK(SKRenderContext context)
        {
            var paint = SKPaintHelper.GetLinePaint(context, lineFormat);
            Draw(context, numSteps, paint, curveFunc);
        }


        public void DrawSelected(SKRenderContext context)
        {
            if(IsVisible && isSelected)
            {
                // Integer division halves the samples, so 5 steps become 2 and 100 become 50.
                var numSteps = this.numSteps / 2;
                var paint = SKPaintHelper.GetSelectedLinePaint(context, lineFormat);
                Draw(context, numSteps, paint, curveFunc);
            }
            // Cleaning happens even when nothing is drawn, so a hidden or deselected curve still
            // clears its pending selection change.
            selectionDirtyDriver.MakeClean();
        }

        public void DrawHighlight(SKRenderContext context)
        {
            if(IsVisible && IsHighlight)
            {
                var numSteps = this.numSteps / 2;
                var paint = SKPaintHelper.GetHighlightLinePaint(context, lineFormat);
                Draw(context, numSteps, paint, curveFunc);
            }
            // As with selection, the highlight driver is cleaned whether or not the highlight was
            // drawn.
            highlightDirtyDriver.MakeClean();
        }
    }
}
