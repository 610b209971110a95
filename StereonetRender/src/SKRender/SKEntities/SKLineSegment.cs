/*
 * Draws a line between two positions that are resolved on each draw, with optional arrowheads at
 * either end. The same Draw routine serves the normal, selected and highlighted passes, and each
 * pass supplies its own paint. Three dirty drivers track those passes separately. Changes to
 * visibility, endpoints or style mark all three dirty. Selection and highlight flags mark only
 * their own driver. The selected and highlighted passes clean their driver after running, whether
 * or not they drew anything.
 */
using SkiaSharp;
using StereonetRender.BaseRender;
using System;
using System.Linq;

namespace StereonetRender.SKRender.SKEntities
{
    /// <summary>
    /// The entity that gets evenutally drawn on the stereonet.
    /// </summary>
    public record LineTool( LineFormat LineFormat, Boolean ShowArrow, Boolean ShowArrowSecondary);

    /// <summary>
    /// Acts as a drawable, selectable and highlightable entity whose data is a LineTool style
    /// record.
    /// </summary>
    public class SKLineToolEntity : SKEntityBase,
        IEntityWithData<LineTool>,
        ISelectableEnt<SKRenderContext>, IHighlightableEnt<SKRenderContext>, IDrawableEntity<SKRenderContext>
    {
        private IStereonetPosition<SKRenderContext, SKPoint> headPosition;
        private IStereonetPosition<SKRenderContext, SKPoint> tailPosition;

        private LineTool entity;

        private Boolean isSelected;
        private Boolean isHighlight;

        private Boolean isVisible = true;

        /// <summary>
        /// Each driver reports dirtiness for one pass through SelectionIsDirty and
        /// HighlightIsDirty, so a flag change redraws only that pass.
        /// </summary>
        private DirtyState.Driver selectionDirtyDriver = new();
        private readonly DirtyState.Driver highlightDirtyDriver = new();

        public SKLineToolEntity(IStereonetPosition<SKRenderContext, SKPoint> headPosition, IStereonetPosition<SKRenderContext, SKPoint> tailPosition, LineTool ent, eDrawingLayer drawingLayer)
        {
            this.headPosition = headPosition;
            this.tailPosition = tailPosition;
            this.entity = ent;
            // DrawingLayer is a get-only auto property, so the layer is fixed once construction
            // finishes.
            DrawingLayer = drawingLayer;
        }

        public override Boolean IsVisible
        {
            get => isVisible;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isVisible, value, drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
        }
        public override eDrawingLayer DrawingLayer { get; }

        public IStereonetPosition<SKRenderContext, SKPoint> HeadPosition
        {
            get { return headPosition; }
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref headPosition, value, drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
        }

        public IStereonetPosition<SKRenderContext, SKPoint> TailPosition
        {
            get { return tailPosition; }
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref tailPosition, value, drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
        }

        public LineTool Entity
        {
            get => entity;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref entity, value, drawableDirtyDriver, highlightDirtyDriver, selectionDirtyDriver);
        }

        /// <summary>
        /// Shared by all three passes; only the paint differs.
        /// </summary>
        public void Draw(SKRenderContext context, SKPaint linePaint)
        {
            if (!IsVisible) return;

            var headPoint = headPosition.GetPosition(context);
            var tailPoint = tailPosition.GetPosition(context);

            // The line runs from tail to head, so ShowArrow puts its arrow at the head and
            // ShowArrowSecondary puts its arrow at the tail.
            context.canvas.DrawLine(tailPoint, headPoint, linePaint);

            if (this.Entity.ShowArrow)
            {
                DrawArrowhead(context.canvas, tailPoint, headPoint, linePaint);
            }

            if (this.Entity.ShowArrowSecondary)
            {
                DrawArrowhead(context.canvas, headPoint, tailPoint, linePaint);
            }
        }

        /// <summary>
        /// Draws two wings at 30 degrees either side of the reversed line direction, meeting at the
        /// to point. Example: from (0,0), to (10,0) and length 20 give a direction of (1,0), a left
        /// wing at about (-7.32,-10) and a right wing at about (-7.32,10).
        /// </summary>
        private void DrawArrowhead(SKCanvas canvas, SKPoint from, SKPoint to, SKPaint paint)
        
        {
            var arrowLength = canvas.TotalMatrix.GetThicknessFromScale(20f); // Length of the arrowhead in pixels
            var angle = (float)(Math.PI / 6); // 30 degrees in radians

            // Calculate the direction vector of the line
            var direction = new SKPoint(to.X - from.X, to.Y - from.Y);
            var distance = (float)Math.Sqrt((direction.X * direction.X) + (direction.Y * direction.Y));
            // Endpoints closer than 0.1 give no usable direction, and normalising by a near-zero
            // length would blow up, so no arrowhead is drawn.
            if (distance < 0.1f)
            {
                return;
            }
            direction.X /= distance;
            direction.Y /= distance;

            // Calculate the points for the arrowhead
            var left = new SKPoint(
                to.X - (arrowLength * (float)Math.Cos(angle) * direction.X) + (arrowLength * (float)Math.Sin(angle) * direction.Y),
                to.Y - (arrowLength * (float)Math.Cos(angle) * direction.Y) - (arrowLength * (float)Math.Sin(angle) * direction.X)
            );
            var right = new SKPoint(
                to.X - (arrowLength * (float)Math.Cos(angle) * direction.X) - (arrowLength * (float)Math.Sin(angle) * direction.Y),
                to.Y - (arrowLength * (float)Math.Cos(angle) * direction.Y) + (arrowLength * (float)Math.Sin(angle) * direction.X)
            );

            // Draw the arrowhead
            using var path = new SKPath();
            // The path is left open, so a stroke paint draws a V rather than a closed triangle.
            path.MoveTo(left);
            path.LineTo(to);
            path.LineTo(right);
            canvas.DrawPath(path, paint);
        }

        protected override void DrawEntSK(SKRenderContext context)
        {
            var paint = SKPaintHelper.GetLinePaint(context, entity.LineFormat);
            Draw(context, paint);
        }

        public Boolean IsSelected
        {
            get => isSelected;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isSelected, value, selectionDirtyDriver);
        }
        public DirtyState SelectionIsDirty => selectionDirtyDriver.DirtyState;
        public void DrawSelected(SKRenderContext context)
        {
            if (isVisible && isSelected)
            {
                var paint = SKPaintHelper.GetSelectedLinePaint(context, entity.LineFormat);
                Draw(context, paint);
            }
            // Cleaned even when nothing is drawn, so a deselected or hidden line stops reporting a
            // pending selection redraw.
            selectionDirtyDriver.MakeClean();
        }

        public Boolean IsHighlight
        {
            get => isHighlight;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isHighlight, value, highlightDirtyDriver);
        }

        public DirtyState HighlightIsDirty => highlightDirtyDriver.DirtyState;
        public void DrawHighlight(SKRenderContext context)
        {
            if (isVisible && IsHighlight)
            {
                var paint = SKPaintHelper.GetHighlightLinePaint(context, entity.LineFormat);
                Draw(context, paint);
            }
            // Cleaned even when nothing is drawn, for the same reason as the selection pass.
            highlightDirtyDriver.MakeClean();
        }
    }
}
