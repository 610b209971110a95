/*
 * Defines the settings for the stereonet and rosette overlays and the layer that draws the
 * standard stereonet overlay. All settings properties are init-only, so a change means building a
 * new instance and assigning it through the layer's Settings setter. Each DoDraw clears to the
 * background colour and fills the unit disk. It then draws the optional border, crosshairs, centre
 * cross, outer ticks and labels, then the entities sorted by DrawingLayer, and marks the layer
 * clean.
 */
using SkiaSharp;
using StereonetRender.BaseRender;
using StereonetRender.SKRender.SKEntities;
using System.Drawing;

namespace StereonetRender.SKRender
{
    /// <summary>
    /// The defaults give a white disk, a black border of thickness 3, inner lines of thickness 1,
    /// 36 outer ticks, crosshairs with 9 marks per arm, a centre cross and no labels.
    /// </summary>
    public class StereonetOverlaySettings
    {
        public Color backgroundColor { get; init; } = Color.White;
        public Color stereonetColor { get; init; } = Color.White;
        public Color innerGridColor { get; init; } = Color.Black;
        public Color outerGridColor { get; init; } = Color.Black;
        public float outerGridThickness { get; init; } = 3;
        public float innerGridThickness { get; init; } = 1;
        public bool showOuterCircle { get; init; } = true;

        public bool showOuterTicks { get; init; } = true;
        /// <summary>
        /// Also drives the degree labels; 36 gives a tick every 10 degrees of trend and 36 labels.
        /// </summary>
        public int numberOfTickDivisions { get; init; } = 36;

        public bool showCrosshairs { get; init; } = true;
        /// <summary>
        /// Number of tick marks per crosshair arm, at plunges stepping by 90 / crosshairDivisions
        /// degrees from the rim. The default of 9 gives 0 through 80 in steps of 10.
        /// </summary>
        public int crosshairDivisions { get; init; } = 9;
        public bool showCenterCross { get; init; } = true;

        public bool NSEWLabels { get; init; }
        public bool NLabels { get; init; }
        public bool DegreeLabels { get; init; }

        public string LabelsFontName { get; init; } = "Arial";
        /// <summary>
        /// The label helpers multiply this by the canvas x scale before building the text paint.
        /// </summary>
        public float LabelsFontSize { get; init; } = 0.05f;
        public Color LabelsFontColor { get; init; } = Color.Black;
    }

    /// <summary>
    /// Has the same fields as StereonetOverlaySettings, minus the crosshair, centre cross and outer
    /// circle options, plus fillColor.
    /// </summary>
    public class RosetteStereonetOverlaySettings
    {
        public Color fillColor { get; init; } = Color.White;
        public Color backgroundColor { get; init; } = Color.White;
        public Color stereonetColor { get; init; } = Color.White;
        public Color innerGridColor { get; init; } = Color.Black;
        public Color outerGridColor { get; init; } = Color.Black;
        public float outerGridThickness { get; init; } = 3;
        public float innerGridThickness { get; init; } = 1;
        public bool showOuterTicks { get; init; } = true;
        public int numberOfTickDivisions { get; init; } = 36;

        public bool NSEWLabels { get; init; }
        public bool NLabels { get; init; }
        public bool DegreeLabels { get; init; }

        public string LabelsFontName { get; init; } = "Arial";
        public float LabelsFontSize { get; init; } = 0.05f;
        public Color LabelsFontColor { get; init; } = Color.Black;
    }

    public class SKStereonetOverlayLayer : EntLayer<SKRenderContext, IDrawableEntity<SKRenderContext>>
    {
        protected StereonetOverlaySettings settings;

        /// <summary>
        /// Crosshair arms stop this far from the centre and the centre cross reaches this far out,
        /// so the two meet at 0.03 when both are shown.
        /// </summary>
        const float centerCrossWidth = 0.03f; // note required to get a look with inner grid circles

        public SKStereonetOverlayLayer(StereonetOverlaySettings settings, 
                                       Action<IDrawableEntity<SKRenderContext>, SKRenderContext> drawAction, 
                                       Func<IDrawableEntity<SKRenderContext>, DirtyState> getEntDirtyState)
            : base(drawAction, getEntDirtyState, false)
        {
            this.settings = settings;
        }

        public StereonetOverlaySettings Settings
        {
            get => settings;
            set => DirtyState.SetPropertyAndNotifyDirty(ref settings, value, dirtyDriver);
        }

        public override void DoDraw(SKRenderContext context)
        {
            DrawBackground(context);
            DrawStereonetOutline(context);
            DrawEntities(context);

            dirtyDriver.MakeClean();
        }

        void DrawBackground(SKRenderContext context)
        {
            context.canvas.Clear(settings.backgroundColor.ToSKColor());
            StereonetDrawHelpers.DrawStereonetFill(context, settings.stereonetColor);
        }

        void DrawEntities(SKRenderContext context)
        {
            foreach (var ent in Ents.OrderBy((x) => x.DrawingLayer))
            {
                bool needsStereonetClip = ent?.NeedsClipping == true;

                if (needsStereonetClip) { context.PushStereonetClip(); }
                drawAction(ent, context);
                if (needsStereonetClip) { context.PopStereonetClip(); }
            }
        }

        void DrawStereonetOutline(SKRenderContext context)
        {
            // With showOuterCircle false, ticks and labels can still be drawn around a disk with
            // no border.
            if (settings.showOuterCircle) StereonetDrawHelpers.DrawStereonetBorder(context, settings.outerGridColor, settings.outerGridThickness);

            if (settings.showCrosshairs)
            {
                SKPaint innerGridPaint = SKPaintHelper.GetLinePaint(context, new LineFormat(settings.innerGridColor, settings.innerGridThickness));
                StereonetDrawHelpers.DrawCrosshairs(context, innerGridPaint, settings.crosshairDivisions, centerCrossWidth);
            }

            if (settings.showCenterCross)
            {
                SKPaint innerGridPaint = SKPaintHelper.GetLinePaint(context, new LineFormat(settings.innerGridColor, settings.innerGridThickness));
                StereonetDrawHelpers.DrawCenterCross(context, innerGridPaint, centerCrossWidth);
            }

            if (settings.showOuterTicks)
            {
                SKPaint outerGridPaint = SKPaintHelper.GetLinePaint(context, new LineFormat(settings.outerGridColor, settings.outerGridThickness));
                StereonetDrawHelpers.DrawOuterTicks(context, outerGridPaint, settings.numberOfTickDivisions);
            }

            // NLabels alone shows only N, NSEWLabels shows all four letters, and degree labels
            // appear only when neither is set.
            if (settings.NLabels || settings.NSEWLabels) // N labels
            {
                StereonetDrawHelpers.DrawLabels(context,
                                                settings.LabelsFontColor,
                                                settings.LabelsFontSize,
                                                settings.LabelsFontName,
                                                settings.NLabels || settings.NSEWLabels,
                                                settings.NSEWLabels, 
                                                settings.NSEWLabels, 
                                                settings.NSEWLabels);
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
