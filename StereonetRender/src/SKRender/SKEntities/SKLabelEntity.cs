/*
 * Draws a single text string at a position that is resolved against the render context on each
 * draw. Text, format and position are each held behind setters that mark the drawable dirty when
 * they change.
 */
using StereonetRender.BaseRender;
using System;

namespace StereonetRender.SKRender.SKEntities
{
    public class SKLabelEntity(String text, TextFormat textFormat, ProjectionAwarePosition position, eDrawingLayer drawingLayer) :
        SKEntityBase,
        IEntityWithData<String>, IPositionEntity<SKRenderContext, SkiaSharp.SKPoint>
    {
        private String entity = text;

        private TextFormat textFormat = textFormat;

        private IStereonetPosition<SKRenderContext, SkiaSharp.SKPoint> position = position;

        private Boolean isVisible = true;

        public override Boolean IsVisible
        {
            get => isVisible;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isVisible, value, drawableDirtyDriver);
        }
        public override eDrawingLayer DrawingLayer { get; } = drawingLayer;
        public String Entity
        {
            get => entity;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref entity, value, drawableDirtyDriver);
        }
        public TextFormat TextFormat
        {
            get => textFormat;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref textFormat, value, drawableDirtyDriver);
        }
        public IStereonetPosition<SKRenderContext, SkiaSharp.SKPoint> Position
        {
            get => position;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref position, value, drawableDirtyDriver);
        }

        /// <summary>
        /// A new paint is built on each draw, so a TextFormat change takes effect at the next
        /// redraw.
        /// </summary>
        protected override void DrawEntSK(SKRenderContext context)
        {
            var textPaint = SKPaintHelper.GetTextPaint(context, TextFormat);
            // Save and Restore bracket the translate and flip so they do not leak into entities
            // drawn after this one.
            context.canvas.Save();
            // The translate is applied before the flip, so the baseline is offset by 1.05 times
            // the text size along -Y of the outer coordinates. Example: a size of 20 moves the
            // baseline by 21 units.
            context.canvas.Translate(0, -textPaint.TextSize * 1.05f);
            // Flipping Y draws the glyphs the other way up relative to the outer coordinate
            // system.
            context.canvas.Scale(1, -1);
            var pos = Position.GetPosition(context);
            // Negating Y undoes the flip for the anchor point, so the text still lands at the
            // resolved position.
            var posFlipped = new SkiaSharp.SKPoint(pos.X, pos.Y * -1);
            context.canvas.DrawText(Entity, posFlipped, textPaint);
            context.canvas.Restore();
        }
    }
}
