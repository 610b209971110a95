/*
 * Draws one trend/plunge orientation as a marker icon, with optional highlight and selection
 * overlays drawn by separate methods. SKPoleIcon is a closed set of shared marker shapes. Each
 * shape holds a draw routine and a reusable pair of paints, and entities pass their own colors and
 * size on every draw. Three dirty drivers track the base drawing, the highlight glow and the
 * selection ring, and each setter names the drivers it touches. PoleIconColorSummary carries just
 * the icon and the two colors; BuildSummaryIconFromEnt copies them out and ApplySummaryIconState
 * copies them back in.
 */
using DipsData.BearingData;
using SkiaSharp;
using StereonetRender.BaseRender;
using static StereonetRender.BaseRender.DirtyState;
using static StereonetRender.BaseRender.DirtyState.Driver;

namespace StereonetRender.SKRender.SKEntities
{
    public class SKPoleEntity : SKEntityBase,
        IIconEnt<SKPoleEntity.SKPoleIcon>,
        IColorEnt,
        IEntityWithData<TrendPlunge>,
        IHighlightableEnt<SKRenderContext>,
        ISelectableEnt<SKRenderContext>,
        IColorFilledEnt,
        ISizeEnt,
        IEntityHasSummaryIcon<SKPoleEntity.PoleIconColorSummary, SKSummaryIconContext>

    {
        /// <summary>
        /// Instances exist only as the static fields below, since the constructor is private. Size
        /// acts as a half-width: each shape spans point minus size to point plus size on the axes
        /// it uses. For size 3 at (10, 10), the square's corners are (7, 13), (7, 7), (13, 7) and
        /// (13, 13).
        /// </summary>
        public class SKPoleIcon
        {
            public string IconName { get; }

            private SKPoleIcon(string iconName, Action<SKCanvas, SKPoint, SKPaint, SKPaint, float> drawPointAction, SKPaint outlinePaint, SKPaint fillPaint)
            {
                this.IconName = iconName;
                this.drawPointAction = drawPointAction;
                this.outlinePaint = outlinePaint;
                this.fillPaint = fillPaint;
            }

            /// <summary>
            /// Receives canvas, center point, outline paint, fill paint and half-width. Icons built
            /// only from line segments ignore the fill paint.
            /// </summary>
            private readonly Action<SKCanvas, SKPoint, SKPaint, SKPaint, float> drawPointAction;
            /// <summary>
            /// Each icon owns one outline paint and one fill paint, shared by every entity that
            /// uses that icon. Their colors are overwritten on each DrawIcon call.
            /// </summary>
            private readonly SKPaint outlinePaint;
            private readonly SKPaint fillPaint;

            public void DrawIcon(SKCanvas canvas, SKPoint point, SKColor color, SKColor fillColor, float size)
            {
                // Colors must be set before drawPointAction runs, because the action reads them
                // from the shared paints. The last caller's colors remain on the paints afterward.
                this.outlinePaint.Color = color;
                this.fillPaint.Color = fillColor;

                this.drawPointAction(canvas, point, this.outlinePaint, this.fillPaint, size);
            }

            public override string ToString() => this.IconName;

            /// <summary>
            /// Lazily yields the eleven icons in this order, which differs from the field
            /// declaration order. Each enumeration returns the same shared instances.
            /// </summary>
            public static IEnumerable<SKPoleIcon> AllIcons
            {
                get
                {
                    yield return CrossDiagonalIcon;
                    yield return CrossVerticalIcon;
                    yield return SquareIcon;
                    yield return OIcon;
                    yield return TriangleUpIcon;
                    yield return TriangleDownIcon;
                    yield return TriangleLeftIcon;
                    yield return TriangleRightIcon;
                    yield return DiamondIcon;
                    yield return AsteriskIcon;
                    yield return NoneIcon;
                }
            }

            /// <summary>
            /// SKPointMode.Lines joins the points in pairs, so these four points make two segments:
            /// the two diagonals of the square of half-width size.
            /// </summary>
            public static readonly SKPoleIcon CrossDiagonalIcon = new SKPoleIcon("Cross Diagonal", (canvas, point, outlinePaint, fillPaint, size) =>
                canvas.DrawPoints(SKPointMode.Lines,
                [
                    new SKPoint(point.X - size, point.Y + size),
                    new SKPoint(point.X + size, point.Y - size),
                    new SKPoint(point.X + size, point.Y + size),
                    new SKPoint(point.X - size, point.Y - size)
                ], outlinePaint), new SKPaint { StrokeCap = SKStrokeCap.Butt, IsAntialias = true, IsStroke = true }, new SKPaint { StrokeCap = SKStrokeCap.Butt, IsAntialias = true, IsStroke = false });

            public static readonly SKPoleIcon SquareIcon = new SKPoleIcon("Square", (canvas, point, outlinePaint, fillPaint, size) =>
            {
                // A new path is built on each call from the current point and size.
                var path = new SKPath();
                path.MoveTo(point.X - size, point.Y + size);
                path.LineTo(point.X - size, point.Y - size);
                path.LineTo(point.X + size, point.Y - size);
                path.LineTo(point.X + size, point.Y + size);
                path.Close();
                // Fill is drawn before outline so the outline stays on top; every closed shape
                // below uses the same order.
                canvas.DrawPath(path, fillPaint);
                canvas.DrawPath(path, outlinePaint);
            }, new SKPaint { StrokeCap = SKStrokeCap.Square, IsAntialias = true, IsStroke = true }, new SKPaint { StrokeCap = SKStrokeCap.Square, IsAntialias = true, IsStroke = false });

            public static readonly SKPoleIcon OIcon = new SKPoleIcon("Circle", (canvas, point, outlinePaint, fillPaint, size) =>
            {
                // Radius equals size, so the circle spans the same 2 × size width as the square.
                canvas.DrawCircle(point, size, fillPaint);
                canvas.DrawCircle(point, size, outlinePaint);
            }, new SKPaint { IsStroke = true, IsAntialias = true }, new SKPaint { IsStroke = false, IsAntialias = true });

            public static readonly SKPoleIcon TriangleUpIcon = new SKPoleIcon("Triangle Up", (canvas, point, outlinePaint, fillPaint, size) =>
            {
                var path = new SKPath();
                // The apex sits at point.Y + size and the base runs along point.Y - size. Which
                // way that points on screen depends on the canvas matrix.
                path.MoveTo(point.X, point.Y + size);
                path.LineTo(point.X - size, point.Y - size);
                path.LineTo(point.X + size, point.Y - size);
                path.Close();
                canvas.DrawPath(path, fillPaint);
                canvas.DrawPath(path, outlinePaint);
            }, new SKPaint { StrokeCap = SKStrokeCap.Round, IsStroke = true, IsAntialias = true }, new SKPaint { StrokeCap = SKStrokeCap.Round, IsStroke = false, IsAntialias = true });

            public static readonly SKPoleIcon TriangleDownIcon = new SKPoleIcon("Triangle Down", (canvas, point, outlinePaint, fillPaint, size) =>
            {
                var path = new SKPath();
                // Mirror of the up triangle: the base runs along point.Y + size and the apex sits
                // at point.Y - size.
                path.MoveTo(point.X - size, point.Y + size);
                path.LineTo(point.X + size, point.Y + size);
                path.LineTo(point.X, point.Y - size);
                path.Close();
                canvas.DrawPath(path, fillPaint);
                canvas.DrawPath(path, outlinePaint);
            }, new SKPaint { StrokeCap = SKStrokeCap.Round, IsAntialias = true, IsStroke = true }, new SKPaint { StrokeCap = SKStrokeCap.Round, IsAntialias = true, IsStroke = false });

            public static readonly SKPoleIcon TriangleLeftIcon = new SKPoleIcon("Triangle Left", (canvas, point, outlinePaint, fillPaint, size) =>
            {
                var path = new SKPath();
                // The tip is at point.X - size and the base runs along point.X + size.
                path.MoveTo(point.X - size, point.Y);
                path.LineTo(point.X + size, point.Y + size);
                path.LineTo(point.X + size, point.Y - size);
                path.Close();
                canvas.DrawPath(path, fillPaint);
                canvas.DrawPath(path, outlinePaint);
            }, new SKPaint { StrokeCap = SKStrokeCap.Round, IsAntialias = true, IsStroke = true }, new SKPaint { StrokeCap = SKStrokeCap.Round, IsAntialias = true, IsStroke = false });

            public static readonly SKPoleIcon TriangleRightIcon = new SKPoleIcon("Triangle Right", (canvas, point, outlinePaint, fillPaint, size) =>
            {
                var path = new SKPath();
                // Mirror of the left triangle: the tip is at point.X + size and the base runs
                // along point.X - size.
                path.MoveTo(point.X + size, point.Y);
                path.LineTo(point.X - size, point.Y - size);
                path.LineTo(point.X - size, point.Y + size);
                path.Close();
                canvas.DrawPath(path, fillPaint);
                canvas.DrawPath(path, outlinePaint);
            }, new SKPaint { StrokeCap = SKStrokeCap.Round, IsAntialias = true, IsStroke = true }, new SKPaint { StrokeCap = SKStrokeCap.Round, IsAntialias = true, IsStroke = false });

            /// <summary>
            /// Four points make two segments, one vertical and one horizontal, both through the
            /// point.
            /// </summary>
            public static readonly SKPoleIcon CrossVerticalIcon = new SKPoleIcon("Cross Vertical", (canvas, point, outlinePaint, fillPaint, size) =>
                canvas.DrawPoints(SKPointMode.Lines,
                [
                    new SKPoint(point.X, point.Y + size),
                    new SKPoint(point.X, point.Y - size),
                    new SKPoint(point.X + size, point.Y),
                    new SKPoint(point.X - size, point.Y)
                ], outlinePaint), new SKPaint { StrokeCap = SKStrokeCap.Butt, IsAntialias = true, IsStroke = true }, new SKPaint { StrokeCap = SKStrokeCap.Butt, IsAntialias = true, IsStroke = false });

            public static readonly SKPoleIcon DiamondIcon = new SKPoleIcon("Diamond", (canvas, point, outlinePaint, fillPaint, size) =>
            {
                var path = new SKPath();
                // The vertices sit at the midpoints of the square's edges. The diamond therefore
                // reaches point ± size only along the two axes.
                path.MoveTo(point.X, point.Y + size);
                path.LineTo(point.X - size, point.Y);
                path.LineTo(point.X, point.Y - size);
                path.LineTo(point.X + size, point.Y);
                path.Close();
                canvas.DrawPath(path, fillPaint);
                canvas.DrawPath(path, outlinePaint);
            }, new SKPaint { StrokeCap = SKStrokeCap.Round, IsAntialias = true, IsStroke = true }, new SKPaint { StrokeCap = SKStrokeCap.Round, IsAntialias = true, IsStroke = false });

            /// <summary>
            /// Eight points make four segments: both diagonals of the diagonal cross plus the
            /// vertical and horizontal lines of the vertical cross.
            /// </summary>
            public static readonly SKPoleIcon AsteriskIcon = new SKPoleIcon("Asterisk", (canvas, point, outlinePaint, fillPaint, size) =>
                canvas.DrawPoints(SKPointMode.Lines,
                [
                    new SKPoint(point.X - size, point.Y + size),
                    new SKPoint(point.X + size, point.Y - size),
                    new SKPoint(point.X + size, point.Y + size),
                    new SKPoint(point.X - size, point.Y - size),
                    new SKPoint(point.X, point.Y + size),
                    new SKPoint(point.X, point.Y - size),
                    new SKPoint(point.X + size, point.Y),
                    new SKPoint(point.X - size, point.Y)
                ], outlinePaint), new SKPaint { StrokeCap = SKStrokeCap.Butt, IsAntialias = true, IsStroke = true }, new SKPaint { StrokeCap = SKStrokeCap.Butt, IsAntialias = true, IsStroke = false });

            /// <summary>
            /// Draws nothing, although DrawIcon still sets its paint colors. Choosing it hides the
            /// marker while IsVisible stays true, so the highlight and selection overlays can still
            /// draw.
            /// </summary>
            public static readonly SKPoleIcon NoneIcon = new SKPoleIcon("None", (canvas, point, outlinePaint, fillPaint, size) =>
            {
            }, new SKPaint { StrokeCap = SKStrokeCap.Butt, IsAntialias = true, IsStroke = true }, new SKPaint { StrokeCap = SKStrokeCap.Butt, IsAntialias = true, IsStroke = false });
        }

        /// <summary>
        /// Holds the icon and colors for a summary icon, with its own dirty driver separate from
        /// any entity. Its setters mark only that driver.
        /// </summary>
        public class PoleIconColorSummary : IEntitySummaryIcon<SKSummaryIconContext>, IIconEnt<SKPoleIcon>, IColorEnt, IColorFilledEnt
        {
            private readonly Driver summaryIconIsDirtyDriver = new ();
            private SKPoleIcon icon;
            private System.Drawing.Color color;
            private System.Drawing.Color colorFill;

            public IEnumerable<SKPoleIcon> AllowedIcons => SKPoleIcon.AllIcons;

            public SKPoleIcon Icon
            {
                get => this.icon;
                set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.icon, value, this.summaryIconIsDirtyDriver);
            }

            public System.Drawing.Color Color
            {
                get => this.color;
                set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.color, value, this.summaryIconIsDirtyDriver);
            }

            public System.Drawing.Color ColorFill
            {
                get => this.colorFill;
                set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.colorFill, value, this.summaryIconIsDirtyDriver);
            }

            public DirtyState SummaryIconIsDirty => this.summaryIconIsDirtyDriver.DirtyState;

            public void DrawEntitySummaryIcon(SKSummaryIconContext context)
            {
                // The icon is drawn centered at the origin with a half-width of 0.4 ×
                // context.size, so it covers 0.8 of that size. For context.size 20, the half-width
                // is 8 and the icon spans -8 to 8 on each axis.
                var icoSize = context.size * 0.4f;
                this.icon.DrawIcon(context.canvas, new SKPoint(0, 0), this.color.ToSKColor(), this.colorFill.ToSKColor(), icoSize);
            }
        }

        /// <summary>
        /// Starts null, so Icon must be set before DrawEntSK runs or the DrawIcon call throws a
        /// NullReferenceException.
        /// </summary>
        private SKPoleIcon icon;
        private System.Drawing.Color color;
        private TrendPlunge tp;

        private bool isHighlight;
        private bool isSelected;
        private System.Drawing.Color colorFill;
        private float size;

        /// <summary>
        /// Highlight and selection each have their own driver, apart from the base
        /// drawableDirtyDriver. Toggling IsHighlight or IsSelected therefore marks only that
        /// overlay dirty.
        /// </summary>
        private readonly Driver highlightDirtyDriver = new ();
        private readonly Driver selectionDirtyDriver = new ();

        private bool isVisible = true;

        public SKPoleEntity(TrendPlunge tp, eDrawingLayer drawingLayer)
        {
            this.tp = tp;
            this.DrawingLayer = drawingLayer;
        }

        public override bool IsVisible
        {
            get => this.isVisible;
            // Visibility, position and size are read by DrawHighlight and DrawSelected as well as
            // DrawEntSK, so the setters for IsVisible, Entity and Size mark all three drivers.
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.isVisible, value, this.drawableDirtyDriver, this.highlightDirtyDriver, this.selectionDirtyDriver);
        }

        public override eDrawingLayer DrawingLayer { get; }

        public IEnumerable<SKPoleIcon> AllowedIcons => SKPoleIcon.AllIcons;

        public SKPoleIcon Icon
        {
            get => this.icon;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.icon, value, this.drawableDirtyDriver);
        }

        public System.Drawing.Color Color
        {
            get => this.color;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.color, value, this.drawableDirtyDriver);
        }

        public TrendPlunge Entity
        {
            get => this.tp;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.tp, value, this.drawableDirtyDriver, this.highlightDirtyDriver, this.selectionDirtyDriver);
        }

        public bool IsHighlight
        {
            get => this.isHighlight;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.isHighlight, value, this.highlightDirtyDriver);
        }

        public DirtyState HighlightIsDirty => this.highlightDirtyDriver.DirtyState;

        public bool IsSelected
        {
            get => this.isSelected;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.isSelected, value, this.selectionDirtyDriver);
        }

        public DirtyState SelectionIsDirty => this.selectionDirtyDriver.DirtyState;

        public System.Drawing.Color ColorFill
        {
            get => this.colorFill;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.colorFill, value, this.drawableDirtyDriver);
        }

        public float Size
        {
            get => this.size;
            set => SetPropertyAndNotifyDirtyIfNotEqual(ref this.size, value, this.drawableDirtyDriver, this.highlightDirtyDriver, this.selectionDirtyDriver);
        }

        protected override void DrawEntSK(SKRenderContext context)
        {
            // Projection and scale come from the context on every draw, so the pole follows
            // projection or zoom changes without a property change.
            var point = context.projectionFunction(this.tp).ToSKPoint();
            var size = context.canvas.TotalMatrix.GetThicknessFromScale(this.size);
            this.icon.DrawIcon(context.canvas, point, this.color.ToSKColor(), this.colorFill.ToSKColor(), size);
        }

        public void DrawHighlight(SKRenderContext context)
        {
            // The overlay is drawn only for a pole that is both visible and highlighted.
            if (this.IsVisible && this.isHighlight)
            {
                var point = context.projectionFunction(this.tp).ToSKPoint();
                // The glow circle's radius is GetThicknessFromScale(Size × 1.5), and its normal
                // blur uses 1.4 times that radius. For Size 4, the radius comes from a thickness
                // of 6 and the blur from 1.4 times that result.
                var size = context.canvas.TotalMatrix.GetThicknessFromScale(this.size * 1.5f);
                // A new paint and mask filter are built on each call, using the pole's outline
                // color.
                var paint = new SKPaint()
                {
                    Color = this.color.ToSKColor(),
                    MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, size * 1.4f),
                    IsStroke = false
                };
                context.canvas.DrawCircle(point, size, paint);
            }

            // MakeClean runs on every call, even when nothing was drawn, so a hidden or
            // unhighlighted pole still clears its highlight flag.
            this.highlightDirtyDriver.MakeClean();
        }

        public void DrawSelected(SKRenderContext context)
        {
            // The ring is drawn only for a pole that is both visible and selected.
            if (this.IsVisible && this.isSelected)
            {
                var point = context.projectionFunction(this.tp).ToSKPoint();
                // The ring's radius comes from Size × 4, wider than the glow's Size × 1.5. It is
                // stroked in fixed red, with dash on and off lengths both equal to the stroke
                // width scaled from a thickness of 2.
                var size = context.canvas.TotalMatrix.GetThicknessFromScale(this.size * 4);
                var strokeWidth = context.canvas.TotalMatrix.GetThicknessFromScale(2);
                var paint = new SKPaint()
                {
                    Color = System.Drawing.Color.Red.ToSKColor(),
                    IsStroke = true,
                    PathEffect = SKPathEffect.CreateDash([strokeWidth, strokeWidth], 0f),
                    StrokeWidth = strokeWidth,
                };
                context.canvas.DrawCircle(point, size, paint);
            }

            // As in DrawHighlight, the selection flag is cleared whether or not the ring was
            // drawn.
            this.selectionDirtyDriver.MakeClean();
        }

        /// <summary>
        /// Returns a fresh holder filled through its own setters, so its driver records the values;
        /// the entity itself is left unchanged.
        /// </summary>
        public PoleIconColorSummary BuildSummaryIconFromEnt()
        {
            return new PoleIconColorSummary()
            {
                Icon = this.Icon,
                Color = this.Color,
                ColorFill = this.colorFill
            };
        }

        public void ApplySummaryIconState(PoleIconColorSummary summaryIcon)
        {
            // The three setters run, in the order icon, color, fill, while a suppression token
            // from DrawableIsDirty is held. The using block disposes the token after the last
            // assignment, even if a setter throws.
            using (this.DrawableIsDirty.AcquireSuppressionToken())
            {
                this.Icon = summaryIcon.Icon;
                this.Color = summaryIcon.Color;
                this.ColorFill = summaryIcon.ColorFill;
            }
        }
    }
}
