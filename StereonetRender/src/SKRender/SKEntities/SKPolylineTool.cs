/*
 * Draws an open polyline through stereonet positions that are resolved to Skia points on each
 * draw, styled by the PolylineTool record's line format. The main, selection and highlight passes
 * share one Draw method and differ only in the line paint taken from SKPaintHelper. Visibility,
 * vertex and format changes pass all three dirty drivers, while the selection and highlight flags
 * pass only their own. Each overlay pass cleans its driver after running.
 */
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using System.Linq;

namespace StereonetRender.SKRender.SKEntities
{
    public record PolylineTool(LineFormat LineFormat);
    public class SKPolylineToolEntity :
        SKEntityBase,
        IEntityWithData<PolylineTool>,
        ISelectableEnt<SKRenderContext>,
        IHighlightableEnt<SKRenderContext>
    {
        private IStereonetPosition<SKRenderContext, SkiaSharp.SKPoint>[] vertices;
        private PolylineTool entity;
        private bool isSelected = false;
        private bool isHighlight = false;
        private bool isVisible = true;
        private DirtyState.Driver selectionDirtyDriver = new();
        private DirtyState.Driver highlightDirtyDriver = new();
        public SKPolylineToolEntity(IStereonetPosition<SKRenderContext, SkiaSharp.SKPoint>[] vertices,
            PolylineTool ent, eDrawingLayer drawingLayer)
        {
            // Going through the setters sends the initial vertices and record through the dirty
            // helper as well.
            this.Vertices = vertices;
            this.Entity = ent;
            this.DrawingLayer = drawingLayer;
        }

        public override bool IsVisible
        {
            get => isVisible;
            set
            {
                DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isVisible, value,
                    drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
            }
        }
        public override eDrawingLayer DrawingLayer { get; }
        public IStereonetPosition<SKRenderContext, SkiaSharp.SKPoint>[] Vertices
        {
            get => vertices;
            set
            {
                DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref vertices, value,
                    drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
            }
        }

        public PolylineTool Entity
        {
            get => entity;
            set
            {
                DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref entity, value,
                    drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            // Only the selection driver is passed, so selecting the polyline does not touch the
            // main drawing's dirty state.
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isSelected, value, selectionDirtyDriver);
        }

        public bool IsHighlight
        {
            get => isHighlight;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isHighlight, value, highlightDirtyDriver);
        }

        public DirtyState SelectionIsDirty => selectionDirtyDriver.DirtyState;

        public DirtyState HighlightIsDirty => highlightDirtyDriver.DirtyState;

        private void Draw(SKRenderContext context, SkiaSharp.SKPaint linePaint)
        {
            // A null or empty array draws nothing.
            if (this.Vertices == null || !Vertices.Any()) { return; }
            SkiaSharp.SKPath drawPath = new();
            SkiaSharp.SKPoint start = Vertices[0].GetPosition(context);
            drawPath.MoveTo(start.X, start.Y);
            // The path is never closed or filled. Three vertices give two segments and the last
            // vertex stays unjoined to the first; a single vertex gives a path with no segments.
            for (int i = 1; i < Vertices.Length; i++)
            {
                var p = Vertices[i].GetPosition(context);
                drawPath.LineTo(p.X, p.Y);
            }
            context.canvas.DrawPath(drawPath, linePaint);
            // The path is disposed right after drawing, since it is rebuilt on every call.
            drawPath.Dispose();
        }

        protected override void DrawEntSK(SKRenderContext context)
        {
            var linePaint = SKPaintHelper.GetLinePaint(context, entity.LineFormat);
            Draw(context, linePaint);
        }

        public void DrawSelected(SKRenderContext context)
        {
            // Both conditions must hold, so a hidden entity draws no selection overlay even when
            // selected.
            if (this.IsVisible && IsSelected)
            {
                var linePaint = SKPaintHelper.GetSelectedLinePaint(context, entity.LineFormat);
                Draw(context, linePaint);
            }
            // Runs even when nothing was drawn, so the selection driver is cleaned after every
            // pass.
            selectionDirtyDriver.MakeClean();
        }

        public void DrawHighlight(SKRenderContext context)
        {
            if (this.IsVisible && IsHighlight)
            {
                var linePaint = SKPaintHelper.GetHighlightLinePaint(context, entity.LineFormat);
                Draw(context, linePaint);
            }
            highlightDirtyDriver.MakeClean();
        }
    }
}
