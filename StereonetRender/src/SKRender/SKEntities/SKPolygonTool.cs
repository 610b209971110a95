/*
 * Draws a user-placed polygon whose vertices are stereonet positions resolved to Skia points at
 * draw time, with an optional fill taken from the PolygonTool record. The main pass uses the
 * record's line and fill paints. The selection and highlight passes reuse the same path building
 * with their own line paint and SKPaintHelper.EmptyPaint for the fill. Vertex, closure, format and
 * visibility changes pass all three dirty drivers, while selection and highlight changes pass only
 * their own.
 */
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using System.Linq;

namespace StereonetRender.SKRender.SKEntities
{
    /// <summary>
    /// Pairs the outline format with the fill format; the fill applies only when the polygon is
    /// closed and FillFormat.ApplyFill is set.
    /// </summary>
    public record PolygonTool(LineFormat LineFormat, FillFormat FillFormat);
    public class SKPolygonToolEntity :
        SKEntityBase,
        IEntityWithData<PolygonTool>,
        ISelectableEnt<SKRenderContext>,
        IHighlightableEnt<SKRenderContext>
    {
        private IStereonetPosition<SKRenderContext, SkiaSharp.SKPoint>[] vertices;
        private bool isClosed;
        private PolygonTool entity;
        private bool isSelected = false;
        private bool isHighlight = false;
        private bool isVisible = true;
        private DirtyState.Driver selectionDirtyDriver = new();
        private DirtyState.Driver highlightDirtyDriver = new();
        public SKPolygonToolEntity(IStereonetPosition<SKRenderContext, SkiaSharp.SKPoint>[]? vertices, 
            PolygonTool ent, bool isClosed, eDrawingLayer drawingLayer)
        {
            // Assigning through the properties sends even the initial values through the dirty
            // helper. The selection and highlight drivers already exist by then, since field
            // initializers run before the constructor body.
            this.Vertices = vertices;
            this.Entity = ent;
            this.IsClosed = isClosed;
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
        public IStereonetPosition<SKRenderContext, SkiaSharp.SKPoint>[]? Vertices
        {
            get => vertices;
            set
            {
                DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref vertices, value,
                    drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
            }
        }

        public bool IsClosed
        {
            get => isClosed;
            set
            {
                DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isClosed, value,
                    drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
            }
        }

        public PolygonTool Entity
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
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isSelected, value, selectionDirtyDriver);
        }

        public bool IsHighlight
        {
            get => isHighlight;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isHighlight, value, highlightDirtyDriver);
        }

        public DirtyState SelectionIsDirty => selectionDirtyDriver.DirtyState;

        public DirtyState HighlightIsDirty => highlightDirtyDriver.DirtyState;

        private void Draw(SKRenderContext context, SkiaSharp.SKPaint linePaint, SkiaSharp.SKPaint? fillPaint = null)
        {
            // A null or empty vertex array draws nothing; a single vertex yields only a MoveTo
            // with no segments.
            if (this.Vertices == null || !Vertices.Any()) { return; }
            SkiaSharp.SKPath drawPath = new();
            // Each vertex is looked up through GetPosition with the current context on every draw
            // rather than stored as a point.
            SkiaSharp.SKPoint start = Vertices[0].GetPosition(context);
            drawPath.MoveTo(start.X, start.Y);
            // Starting at index 1 avoids repeating the first vertex. Four vertices give three
            // LineTo segments, and Close adds the fourth back to the start.
            for (int i = 1; i < Vertices.Length; i++)
            {
                var p = Vertices[i].GetPosition(context);
                drawPath.LineTo(p.X, p.Y);
            }
            if (isClosed) { drawPath.Close(); }
            // The fill is painted before the outline so the outline stays on top. An open path is
            // never filled, whatever ApplyFill says.
            if (isClosed && entity.FillFormat.ApplyFill) { context.canvas.DrawPath(drawPath, fillPaint); }
            context.canvas.DrawPath(drawPath, linePaint);
            drawPath.Dispose();
        }

        protected override void DrawEntSK(SKRenderContext context)
        {
            var linePaint = SKPaintHelper.GetLinePaint(context, entity.LineFormat);
            // The fill paint is built even for open polygons, where Draw ignores it.
            var fillPaint = SKPaintHelper.GetFillPaint(entity.FillFormat);
            Draw(context, linePaint, fillPaint);
        }

        public void DrawSelected(SKRenderContext context)
        {
            if (this.IsVisible && IsSelected)
            {
                var linePaint = SKPaintHelper.GetSelectedLinePaint(context, entity.LineFormat);
                // If the polygon is closed with ApplyFill set, Draw's fill pass uses this
                // EmptyPaint rather than the record's fill format.
                var fillPaint = SKPaintHelper.EmptyPaint;
                Draw(context, linePaint, fillPaint);
            }
            selectionDirtyDriver.MakeClean();
        }

        public void DrawHighlight(SKRenderContext context)
        {
            if (this.IsVisible && IsHighlight)
            {
                var linePaint = SKPaintHelper.GetHighlightLinePaint(context, entity.LineFormat);
                var fillPaint = SKPaintHelper.EmptyPaint;
                Draw(context, linePaint, fillPaint);
            }
            // Cleaned whether or not the overlay was drawn.
            highlightDirtyDriver.MakeClean();
        }
    }
}
