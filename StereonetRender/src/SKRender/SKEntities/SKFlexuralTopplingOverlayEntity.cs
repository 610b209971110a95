using DipsData.BearingData;
using DipsData.FeatureAnalysis;

using DipsStereonet;
using DipsStereonet.Drawing;

using StereonetRender.BaseRender;

using SkiaSharp;

namespace StereonetRender.SKRender.SKEntities;

using static SKExtensions;

/// <summary>
/// Represents an ent for rendering flexural toppling kinematic analysis.
/// </summary>

public class SKFlexuralTopplingOverlayEntity : SKKinematicAnalysisEntity
{
    /// <summary>
    /// The parameter step used when sampling the critical region curve.
    /// </summary>
    private const double criticalRegionStepSize = 0.0005;

    /// <summary>
    /// The dip of the slope, in radians.
    /// </summary>
    private double slopeDip;

    /// <summary>
    /// The direction of the dip of the slope, in radians.
    /// </summary>
    private double slopeDipDirection;

    /// <summary>
    /// The angle of friction, in radians.
    /// </summary>
    private double frictionAngle;

    /// <summary>
    /// The lateral limit, in radians.
    /// </summary>
    private double lateralLimit;

    /// <summary>
    /// The number of points at each side of the flexural toppling lateral limit curves.
    /// </summary>
    private readonly int numSteps = 1000;

    /// <summary>
    /// Initializes a new instance of the <see cref="SKFlexuralTopplingOverlayEntity"/> class.
    /// </summary>
    /// <param name="slopeDip">The dip of the slope, in radians.</param>
    /// <param name="slopeDipDirection">The direction of the dip of the slope, in radians.</param>
    /// <param name="frictionAngle">The angle of friction, in radians.</param>
    /// <param name="lateralLimit">The lateral limit, in radians.</param>
    /// <param name="slopePlaneLineFormat">The line format for the slope plane.</param>
    /// <param name="constructionLineFormat">The line format for construction lines.</param>
    /// <param name="criticalZoneOutlineLineFormat">The line format for the critical zone outline.</param>
    public SKFlexuralTopplingOverlayEntity(double slopeDip, double slopeDipDirection,
                                           double frictionAngle, double lateralLimit,
                                           LineFormat slopePlaneLineFormat,
                                           LineFormat constructionLineFormat, LineFormat criticalZoneOutlineLineFormat)
        : base(new Plane(new DipDipDirection(slopeDip, slopeDipDirection)), slopePlaneLineFormat, constructionLineFormat, criticalZoneOutlineLineFormat)
    {
        // All angles are in radians. Only these fields drive the overlay geometry. The base class
        // receives the slope plane and the line formats.
        this.slopeDip = slopeDip;
        this.slopeDipDirection = slopeDipDirection;
        this.frictionAngle = frictionAngle;
        this.lateralLimit = lateralLimit;
    }

    /// <inheritdoc/>
    public override eDrawingLayer DrawingLayer => eDrawingLayer.KinematicAnalysisOverlay;

    /// <summary>
    /// Renders the construction lines and shapes for flexural toppling.
    /// </summary>
    /// <param name="context">The rendering context.</param>
    protected override void DrawConstruction(SKRenderContext context)
    {
        var constructionPaint = TypicalConstructionSKPaintFromSettings(context);

        DrawLateralLimits(context, constructionPaint);
        DrawFrictionPlane(context, constructionPaint);

        // The daylight envelope is drawn only in dip mode. In pole mode the critical region comes
        // from the lateral limits and the slip-limit plane instead.
        if (context.vectorMode == eVectorMode.Dip)
        {
            DrawDaylightEnvelopeCurve(context, constructionPaint);
        }
    }

    /// <summary>
    /// Draws the critical zone highlight for the flexural toppling effect.
    /// </summary>
    /// <param name="context">The rendering context.</param>
    protected override void DrawCriticalZoneHighlight(SKRenderContext context)
    {
        var highlightPaint = TypicalCriticalZonePrimaryHighlightSKPaintFromSettings(context);

        DrawCriticalRegion(context, highlightPaint);
    }

    /// <summary>
    /// Draws the outline of the critical zone for flexural toppling.
    /// </summary>
    /// <param name="context">The rendering context.</param>
    protected override void DrawCriticalZoneOutline(SKRenderContext context)
    {
        var outlinePaint = TypicalCriticalZoneOutlineSKPaintFromSettings(context);

        DrawCriticalRegion(context, outlinePaint);
    }

    /// <summary>
    /// Draws the lateral limits
    /// </summary>
    /// <param name="context">The rendering context.</param>
    /// <param name="paint">The paint to use for drawing.</param>
    private void DrawLateralLimits(SKRenderContext context, SKPaint paint)
    {
        // Each lateral limit is a full diameter through the centre, from trend ±lateralLimit to
        // the opposite horizontal point (trend minus π).
        var resultAsStereonetPoint1 = new TrendPlunge(slopeDipDirection - lateralLimit, 0);
        var resultAsStereonetPoint2 = new TrendPlunge(slopeDipDirection - lateralLimit - Math.PI, 0);
        var result1 = context.projectionFunction(resultAsStereonetPoint1);
        var result2 = context.projectionFunction(resultAsStereonetPoint2);

        var resultAsStereonetPoint3 = new TrendPlunge(slopeDipDirection + lateralLimit, 0);
        var resultAsStereonetPoint4 = new TrendPlunge(slopeDipDirection + lateralLimit - Math.PI, 0);
        var result3 = context.projectionFunction(resultAsStereonetPoint3);
        var result4 = context.projectionFunction(resultAsStereonetPoint4);

        context.canvas.DrawLine(result1.ToSKPoint(), result2.ToSKPoint(), paint);
        context.canvas.DrawLine(result3.ToSKPoint(), result4.ToSKPoint(), paint);
    }

    /// <summary>
    /// Draws the friction plane
    /// </summary>
    /// <param name="context">The rendering context.</param>
    /// <param name="paint">The paint to use for drawing.</param>
    private void DrawFrictionPlane(SKRenderContext context, SKPaint paint)
    {
        // When slopeDip is at or below the friction angle the slip-limit plane would have zero or
        // negative dip, so nothing is drawn.
        if (!CriticalAreaExists())
        {
            return;
        }

        // The slip-limit plane has dip slopeDip − frictionAngle. For example, a 60° slope with 30°
        // friction gives a 30° plane in the slope's dip direction.
        PlaneDrawing.GetGreatPlane(new Plane(new DipDipDirection(slopeDip - frictionAngle, slopeDipDirection)), numSteps, out var resultAsSkPoints, out _);

        var projectedResults = resultAsSkPoints
            .Select(x => context.projectionFunction.Invoke(x)
                .ToSKPoint());

        var criticalPath = new SKPath();
        criticalPath.MoveTo(projectedResults.First().X, projectedResults.First().Y);
        foreach (var p in projectedResults)
        {
            criticalPath.LineTo(p.X, p.Y);
        }

        context.canvas.DrawPath(criticalPath, paint);
    }

    /// <summary>
    /// Draws the daylight envelope
    /// </summary>
    /// <param name="context"> The rendering context. </param>
    /// <param name="paint"> The paint to use for drawing. </param>
    private void DrawDaylightEnvelopeCurve(SKRenderContext context, SKPaint paint)
    {
        if (!CriticalAreaExists())
        {
            return;
        }

        // This uses the second output of the three-output GetGreatPlane overload, not the first
        // sampled points that DrawFrictionPlane uses.
        PlaneDrawing.GetGreatPlane(
            new Plane(new DipDipDirection(slopeDip - frictionAngle, slopeDipDirection)),
            numSteps,
            out _,
            out var resultAsStereoPoints,
            out _);

        var projectedResults = resultAsStereoPoints
            .Select(x => context
                    .projectionFunction.Invoke(x)
                .ToSKPoint());

        var criticalPath = new SKPath();
        criticalPath.MoveTo(projectedResults.First().X, projectedResults.First().Y);
        foreach (var p in projectedResults)
        {
            criticalPath.LineTo(p.X, p.Y);
        }

        context.canvas.DrawPath(criticalPath, paint);
    }

    /// <summary>
    /// Draws the critical region using the specified rendering context and paint.
    /// </summary>
    /// <param name="context">The rendering context.</param>
    /// <param name="paintToUse">The paint used for drawing.</param>
    private void DrawCriticalRegion(SKRenderContext context, SKPaint paintToUse)
    {
        if (!CriticalAreaExists())
        {
            return;
        }

        if (context.vectorMode == eVectorMode.Pole)
        {
            DrawCriticalRegionPole(context, paintToUse);
        }
        else
        {
            DrawCriticalRegionDip(context, paintToUse);
        }
    }

    /// <summary>
    /// Draws the critical region for poles.
    /// </summary>
    /// <param name="context">The rendering context.</param>
    /// <param name="paintToUse">The paint used for drawing.</param>
    private void DrawCriticalRegionPole(SKRenderContext context, SKPaint paintToUse)
    {
        var ds = this.slopeDipDirection;

        // EquivalentAngle normalises the bearings, so right can be numerically smaller than left
        // when the sector crosses trend 0.
        var left_direction = new TrendBearing(ds - this.lateralLimit).EquivalentAngle;
        var right_direction = new TrendBearing(ds + this.lateralLimit).EquivalentAngle;

        var fill_path = new SKPath();

        fill_path.MoveTo(context.projectionFunction.Invoke(
            new TrendPlunge(
                new TrendBearing(left_direction),
                PlungeBearing.ANGLE_0)).ToSKPoint());

        // Atan2 of the sine and cosine wraps the span into (−π, π], so the arc sweeps the short
        // way between the limits. For example, left 350° and right 10° gives +20°, not −340°.
        var transversal = right_direction - left_direction;
        transversal = Math.Atan2(Math.Sin(transversal), Math.Cos(transversal));

        // The loop starts at i = 1 because MoveTo already placed the left limit point.
        for (int i = 1; i <= this.numSteps; i++)
        {
            var temp = TrendPlunge.GetCorrectedTrendPlunge(
                new TrendPlunge(
                    new TrendBearing(left_direction + (transversal * i / this.numSteps)),
                    PlungeBearing.ANGLE_0),
                false);
            fill_path.LineTo(context.projectionFunction.Invoke(temp).ToSKPoint());
        }

        PlaneDrawing.GetGreatPlane(
            new Plane(new DipDipDirection(this.slopeDip - frictionAngle, slopeDipDirection)),
            numSteps,
            out var wps,
            out _);

        var side1Pts = new List<TrendPlunge>();

        for (int i = 0; i < wps.Count; i++)
        {
            var wp_angle = new TrendBearing(wps[i].Trend).EquivalentAngle;
            var left_angle = left_direction;
            var right_angle = right_direction;

            // When the sector wraps past 0, both the right bound and the small plane trends are
            // shifted by 2π, so a single range test still works.
            if (right_angle < left_angle)
            {
                if (wp_angle <= right_angle) wp_angle += 2 * Math.PI;
                right_angle += 2 * Math.PI;
            }

            if (wp_angle >= left_angle && wp_angle <= right_angle)
            {
                side1Pts.Add(wps[i]);
            }
        }

        // Walking the plane points in reverse joins the end of the horizontal arc back toward its
        // start, so the closed outline does not cross itself.
        for (int i = side1Pts.Count - 1; i >= 0; i--)
        {
            fill_path.LineTo(context.projectionFunction.Invoke(side1Pts[i]).ToSKPoint());
        }
        fill_path.Close();

        context.canvas.DrawPath(fill_path, paintToUse);
    }

    /// <summary>
    /// Draws the critical region for dip vectors.
    /// </summary>
    /// <param name="context">The rendering context.</param>
    /// <param name="paintToUse">The paint used for drawing.</param>
    private void DrawCriticalRegionDip(SKRenderContext context, SKPaint paintToUse)
    {
        var outerPath = new SKPath();

        // The path starts at plunge π/2, the centre of the net, so the region is a fan from the
        // centre to the envelope curve.
        outerPath.MoveTo(context.projectionFunction(new TrendPlunge(0, Math.PI / 2)).ToSKPoint());

        // The normal of the lateral wall is found by rotating the reversed dip direction by
        // −lateralLimit and a further −π/2.
        var normalSide2 = new TrendBearing(
            new TrendBearing(slopeDipDirection + Math.PI).EquivalentAngle - lateralLimit - (Math.PI / 2));

        var lateralWall2 = normalSide2.EquivalentAngle;

        var criticalPlane = new Plane(new DipDipDirection(slopeDip - frictionAngle, slopeDipDirection));
        var sidecPlane2 = new Plane(new TrendPlunge(lateralWall2, 0));

        var intersectionLatelWall2 = criticalPlane.GetIntersectionBearing(sidecPlane2);

        // If the planes have no intersection only the centre point is added, and Close leaves an
        // empty region.
        if (intersectionLatelWall2.HasValue)
        {
            var arc = PlaneDrawing.GetGreatCircleCurveSection(criticalPlane, intersectionLatelWall2.Value.Plunge);

            // A step of 0.0005 over [0, 1) samples 2000 points of the arc.
            for (double i = 0; i < 1; i += criticalRegionStepSize)
            {
                var result = PlaneDrawing.GetDaylightEnvelopeSphericalPoint(arc(i));
                outerPath.LineTo(context.projectionFunction(result).ToSKPoint());
            }
        }

        outerPath.Close();

        context.canvas.DrawPath(outerPath, paintToUse);
    }

    /// <summary>
    /// Checks if the critical area exists based on the slope dip and friction angle.
    /// </summary>
    private bool CriticalAreaExists() => this.slopeDip - this.frictionAngle > 0;
}
