/*
 * Draws an axis-aligned rectangle spanned by two stereonet positions, resolving both corners to
 * Skia points on each draw and styling it with the RectangleTool record's line and fill formats.
 * The main pass uses the record's fill and line paints. The selection and highlight passes
 * substitute their own line paint and SKPaintHelper.EmptyPaint for the fill. Corner, format and
 * visibility changes pass all three dirty drivers; the selection and highlight flags pass only
 * their own, and each overlay pass cleans its driver after running.
 */
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using System;
using System.Linq;

namespace StereonetRender.SKRender.SKEntities
{
    public record RectangleTool(LineFormat LineFormat, FillFormat FillFormat);
    public class SKRectangleToolEntity :
        SKEntityBase,
        IEntityWithData<RectangleTool>,
        ISelectableEnt<SKRenderContext>,
        IHighlightableEnt<SKRenderContext>
    {
        /// <summary>
        /// The two corners may be any opposite pair; Draw sorts their coordinates, so their order
        /// does not matter.
        /// </summary>
        private IStereonetPosition<SKRenderContext, SkiaSharp.SKPoint> firstCorner;
        private IStereonetPosition<SKRenderContext, SkiaSharp.SKPoint> secondCorner;
        private RectangleTool entity;
        private bool isSelected = false;
        private bool isHighlight = false;
        private bool isVisible = true;
        private DirtyState.Driver selectionDirtyDriver = new();
        private readonly DirtyState.Driver highlightDirtyDriver = new();
        public SKRectangleToolEntity(IStereonetPosition<SKRenderContext, SkiaSharp.SKPoint> firstCorner, 
            IStereonetPosition<SKRenderContext, SkiaSharp.SKPoint> secondCorner, RectangleTool ent, 
            eDrawingLayer drawingLayer)
        {
            this.FirstCorner = firstCorner;
            this.SecondCorner = secondCorner;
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
        public IStereonetPosition<SKRenderContext, SkiaSharp.SKPoint> FirstCorner
        {
            get => firstCorner;
            set
            {
                DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref firstCorner, value,
                    drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
            }
        }

        public IStereonetPosition<SKRenderContext, SkiaSharp.SKPoint> SecondCorner
        {
            get => secondCorner;
            set
            {
                DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref secondCorner, value,
                    drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
            }
        }

        public RectangleTool Entity
        {
            get => entity;
            set
            {
                DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref entity, value,
                    drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
            }
        }

        private void Draw(SKRenderContext context, SkiaSharp.SKPaint linePaint, SkiaSharp.SKPaint fillPaint)
        {
            var p1 = firstCorner.GetPosition(context);
            var p2 = secondCorner.GetPosition(context);
            // Min and max normalise the corners into left, top, right and bottom. For p1 = (10,
            // 40) and p2 = (30, 5) the rectangle is left 10, top 5, right 30, bottom 40.
            var rectangle = new SkiaSharp.SKRect(
                Math.Min(p1.X, p2.X),
                Math.Min(p1.Y, p2.Y),
                Math.Max(p1.X, p2.X),
                Math.Max(p1.Y, p2.Y)
            );

            // Fill is painted before the outline so the border stays on top.
            if (entity.FillFormat.ApplyFill) { context.canvas.DrawRect(rectangle, fillPaint); }
            // A line width of zero or less skips the outline. This test reads the record's
            // LineFormat, so it also governs the selection and highlight passes, which then draw
            // no outline either.
            if (entity.LineFormat.LineWidth > 0) { context.canvas.DrawRect(rectangle, linePaint); }
        }

        protected override void DrawEntSK(SKRenderContext context)
        {
            var linePaint = SKPaintHelper.GetLinePaint(context, entity.LineFormat);
            // Both paints are built on every main draw, but Draw uses the fill paint only when
            // ApplyFill is set.
            var fillPaint = SKPaintHelper.GetFillPaint(entity.FillFormat);
            Draw(context, linePaint, fillPaint);
        }

        #region Selectable Members
        public bool IsSelected
        {
            get => isSelected;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isSelected, value, selectionDirtyDriver);
        }
        public DirtyState SelectionIsDirty => selectionDirtyDriver.DirtyState;
        public void DrawSelected(SKRenderContext context)
        {
            if (this.IsVisible && IsSelected)
            {
                var linePaint = SKPaintHelper.GetSelectedLinePaint(context, entity.LineFormat);
                // When ApplyFill is set, Draw's fill pass uses this EmptyPaint instead of the
                // record's fill format.
                var fillPaint = SKPaintHelper.EmptyPaint;
                Draw(context, linePaint, fillPaint);
            }
            // Cleaned even when the rectangle is hidden or not selected, so the selection driver
            // is cleaned after every pass.
            selectionDirtyDriver.MakeClean();
        }
        #endregion

        #region Highlight Members
        public bool IsHighlight
        {
            get => isHighlight;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isHighlight, value, highlightDirtyDriver);
        }
        public DirtyState HighlightIsDirty => highlightDirtyDriver.DirtyState;
        public void DrawHighlight(SKRenderContext context)
        {
            if (this.IsVisible && IsHighlight)
            {
                var linePaint = SKPaintHelper.GetHighlightLinePaint(context, entity.LineFormat);
                var fillPaint = SKPaintHelper.EmptyPaint;
                Draw(context, linePaint, fillPaint);
            }
            highlightDirtyDriver.MakeClean();
        }
        #endregion
    }
}
