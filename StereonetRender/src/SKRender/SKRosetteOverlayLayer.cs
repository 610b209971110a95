/*
 * Draws a rosette overlay. Each DoDraw clears the whole canvas to the background colour, fills the
 * unit disk and draws four inner grid circles. It then draws the border, optional outer ticks and
 * compass or degree labels, then every entity in DrawingLayer order, and finally marks the layer
 * clean. New settings go through the Settings setter, which passes the value and dirtyDriver to
 * DirtyState.SetPropertyAndNotifyDirty. Each entity also gets its highlight and selection actions
 * when it implements the matching interface.
 */
using SkiaSharp;
using StereonetRender.BaseRender;
using StereonetRender.SKRender.SKEntities;

namespace StereonetRender.SKRender
{
    public class SKRosetteOverlayLayer : CompositeEntLayer<SKRenderContext, IDrawableEntity<SKRenderContext>>
    {
        protected RosetteStereonetOverlaySettings settings;

        public SKRosetteOverlayLayer(RosetteStereonetOverlaySettings settings,
                                     Action<IDrawableEntity<SKRenderContext>, SKRenderContext> drawAction,
                                     Func<IDrawableEntity<SKRenderContext>, DirtyState> getDrawEntDirtyState,
                                     Action<IDrawableEntity<SKRenderContext>, SKRenderContext> drawHighlightAction,
                                     Func<IDrawableEntity<SKRenderContext>, DirtyState> getDrawHighlightEntDirtyState,
                                     Action<IDrawableEntity<SKRenderContext>, SKRenderContext> drawSelectionAction,
                                     Func<IDrawableEntity<SKRenderContext>, DirtyState> getDrawSelectionEntDirtyState,
                                     bool needsFullResolution = false)
            : base(drawAction, getDrawEntDirtyState,
                   drawHighlightAction, getDrawHighlightEntDirtyState,
                   drawSelectionAction, getDrawSelectionEntDirtyState,
                   needsFullResolution)
        {
            this.settings = settings;
        }

        public RosetteStereonetOverlaySettings Settings
        {
            get => settings;
            set => DirtyState.SetPropertyAndNotifyDirty(ref settings, value, dirtyDriver);
        }

        /// <summary>
        /// The clear in DrawBackground overwrites the whole canvas, so it must come first. Entities
        /// are drawn last, so they sit on top of the grid.
        /// </summary>
        public override void DoDraw(SKRenderContext context)
        {
            DrawBackground(context);
            DrawRosetteOutline(context);
            DrawEntities(context);

            // Reached only after every draw step returns, so a draw that throws leaves the layer
            // dirty.
            dirtyDriver.MakeClean();
        }

        void DrawBackground(SKRenderContext context)
        {
            context.canvas.Clear(settings.backgroundColor.ToSKColor());
            StereonetDrawHelpers.DrawStereonetFill(context, settings.stereonetColor);

            SKPaint innerGridPaint = SKPaintHelper.GetLinePaint(context, new LineFormat(settings.innerGridColor, settings.innerGridThickness));
            // With maxRadius 1, the four circles land at radii 0.2, 0.4, 0.6 and 0.8.
            StereonetDrawHelpers.DrawInnerCircles(context, innerGridPaint, 4, 1f);
        }

        void DrawEntities(SKRenderContext context)
        {
            // OrderBy is a stable sort, so entities that share a DrawingLayer keep their order in
            // Ents.
            foreach (var ent in Ents.OrderBy((x) => x.DrawingLayer))
            {
                bool needsStereonetClip = ent?.NeedsClipping == true;

                // Drawing, highlight and selection all happen inside one clip, and the pop
                // restores the canvas state saved by the push.
                if (needsStereonetClip) { context.PushStereonetClip(); }
                drawAction(ent, context);
                if (ent is IHighlightableEnt<SKRenderContext>) { drawHighlightAction(ent, context); }
                if (ent is ISelectableEnt<SKRenderContext>) { drawSelectionAction(ent, context); }
                if (needsStereonetClip) { context.PopStereonetClip(); }
            }
        }

        void DrawRosetteOutline(SKRenderContext context)
        {
            // The border is always drawn, because the rosette settings have no switch to hide it.
            StereonetDrawHelpers.DrawStereonetBorder(context, settings.outerGridColor, settings.outerGridThickness);
            if (settings.showOuterTicks)
            {
                SKPaint outerGridPaint = SKPaintHelper.GetLinePaint(context, new LineFormat(settings.outerGridColor, settings.outerGridThickness));
                StereonetDrawHelpers.DrawOuterTicks(context, outerGridPaint, settings.numberOfTickDivisions);
            }

            // NLabels alone shows only N, and NSEWLabels shows all four letters. DegreeLabels is
            // used only when neither compass option is set.
            if (settings.NLabels || settings.NSEWLabels) // N labels
            {
                StereonetDrawHelpers.DrawLabels(context,
                                                settings.LabelsFontColor,
                                                settings.LabelsFontSize,
                                                settings.LabelsFontName,
                                                settings.NLabels || settings.NSEWLabels,
                                                settings.NSEWLabels, settings.NSEWLabels, settings.NSEWLabels);
            }
            else if (settings.DegreeLabels)
            {
                StereonetDrawHelpers.DrawDegreeLabels(context,
                                                      settings.numberOfTickDivisions,
                                                      settings.LabelsFontColor,
                                                      settings.LabelsFontSize,
                                                      settings.LabelsFontName);
            }
        }
    }
}
