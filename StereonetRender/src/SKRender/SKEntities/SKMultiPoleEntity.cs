/*
 * Draws a set of trend/plunge orientations as one entity, with one icon per orientation. All the
 * icons share a single shape, outline color, fill color and size. Every setter passes only
 * drawableDirtyDriver, so any change marks the whole set for redraw together. On each draw, every
 * orientation may be flipped for dip vector mode, then projected to a canvas point and handed to
 * the icon's DrawIcon.
 */
using DipsData.BearingData;
using SkiaSharp;
using StereonetRender.BaseRender;
using static StereonetRender.BaseRender.DirtyState;
using static StereonetRender.BaseRender.DirtyState.Driver;

namespace StereonetRender.SKRender.SKEntities
{
    public class SKMultiPoleEntity : SKEntityBase,
        IIconEnt<SKPoleEntity.SKPoleIcon>,
        IColorEnt,
        IEntityWithData<IEnumerable<TrendPlunge>>,
        IColorFilledEnt,
        ISizeEnt
    {
        /// <summary>
        /// Starts null, so Icon must be assigned before DrawEntSK runs; otherwise the icon.DrawIcon
        /// call throws a NullReferenceException.
        /// </summary>
        private SKPoleEntity.SKPoleIcon icon;
        private System.Drawing.Color color;

        /// <summary>
        /// The sequence is stored as given and DrawEntSK enumerates it afresh on every draw, so a
        /// lazy sequence is re-evaluated each time it is drawn.
        /// </summary>
        private IEnumerable<TrendPlunge> tp;

        private System.Drawing.Color colorFill;
        private float size;

        private bool isVisible = true;

        public SKMultiPoleEntity(IEnumerable<TrendPlunge> tp, eDrawingLayer drawingLayer)
        {
            this.tp = tp;
            this.DrawingLayer = drawingLayer;
        }

        public override bool IsVisible
        {
            get => this.isVisible;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.isVisible, value, this.drawableDirtyDriver);
        }

        public override eDrawingLayer DrawingLayer { get; }

        public IEnumerable<SKPoleEntity.SKPoleIcon> AllowedIcons => StereonetRender.SKRender.SKEntities.SKPoleEntity.SKPoleIcon.AllIcons;

        public SKPoleEntity.SKPoleIcon Icon
        {
            get => this.icon;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.icon, value, this.drawableDirtyDriver);
        }

        public System.Drawing.Color Color
        {
            get => this.color;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.color, value, this.drawableDirtyDriver);
        }

        public IEnumerable<TrendPlunge> Entity
        {
            get => this.tp;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.tp, value, this.drawableDirtyDriver);
        }

        public System.Drawing.Color ColorFill
        {
            get => this.colorFill;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.colorFill, value, this.drawableDirtyDriver);
        }

        public float Size
        {
            get => this.size;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.size, value, this.drawableDirtyDriver);
        }

        protected override void DrawEntSK(SKRenderContext context)
        {
            // An empty sequence draws nothing.
            foreach (var tp in this.tp)
            {
                // In dip vector mode each stored vector is flipped to its normal before
                // plotting: the trend is turned by pi and the plunge becomes pi/2 minus the
                // plunge. Trend 0.5, plunge 0.3 becomes trend 0.5-pi (kept in range by
                // EnsureBearingValidRange), plunge 1.27.
                var corTp = (context.vectorMode == eVectorMode.Dip)
                    ? TrendPlunge.EnsureBearingValidRange(new TrendPlunge(tp.Trend - Math.PI, Math.PI / 2 - tp.Plunge), false)
                    : tp;
                // The projection and canvas come from the context at draw time, so the same
                // orientations land elsewhere under another projection without any property
                // change.
                var point = context.projectionFunction(corTp).ToSKPoint();
                // Size goes through GetThicknessFromScale with the canvas's current total matrix,
                // giving the same value for each point of this loop.
                var size = context.canvas.TotalMatrix.GetThicknessFromScale(this.size);
                this.icon.DrawIcon(context.canvas, point, this.color.ToSKColor(), this.colorFill.ToSKColor(), size);
            }
        }
    }
}
