/*
 * Draws a direct-toppling kinematic overlay. The base class gets a plane built from the slope dip
 * and dip direction. The construction layer draws two lateral-limit diameters, a diameter
 * perpendicular to the dip direction, and cones at the friction angle and at the slope dip. The
 * critical region is three pie wedges arranged around the direction opposite the dip. It is drawn
 * only when the slope dip exceeds the friction angle. The highlight fills the middle wedge with
 * the primary paint and the flanks with the secondary paint, while the outline uses one paint for
 * all three. Angles are in radians.
 */
using System;
using System.Linq;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsStereonet;
using DipsStereonet.Drawing;
using SkiaSharp;

namespace StereonetRender.SKRender.SKEntities;

/// <summary>
/// This kind of kinematic analysis can result from three possible outcomes -- no flexural toppling and no direct toppling,
/// flexural toppling, and direct toppling (compounded with flexural toppling)
/// </summary>
public class SKDirectTopplingOverlayEntity : SKKinematicAnalysisEntity
{
    private double slopeDip = 0;
    private double slopeDipDirection = 0;
    private double frictionAngle = 0;
    private double lateralLimit = 0;

    /// <summary>
    /// Cone sample count. Parameters are i / (numSteps - 1), so i = 0..99 maps to 0 through 1
    /// inclusive.
    /// </summary>
    private readonly int numSteps = 100;

    public SKDirectTopplingOverlayEntity(double slopeDip, double slopeDipDirection, double frictionAngle,
        double lateralLimit, LineFormat slopePlaneLineFormat, LineFormat constructionLineFormat,
        LineFormat criticalZoneOutlineLineFormat) :
        base(new Plane(new DipDipDirection(slopeDip, slopeDipDirection)), slopePlaneLineFormat, constructionLineFormat,
            criticalZoneOutlineLineFormat)
    {
        this.slopeDip = slopeDip;
        this.slopeDipDirection = slopeDipDirection;
        this.frictionAngle = frictionAngle;
        this.lateralLimit = lateralLimit;
    }

    public override eDrawingLayer DrawingLayer => eDrawingLayer.KinematicAnalysisOverlay;

    protected override void DrawConstruction(SKRenderContext context)
    {
        var paint = this.TypicalConstructionSKPaintFromSettings(context);

        DrawLateralLimits(context, paint);
        DrawCenterLimits(context, paint);
        DrawFrictionCone(context, paint);
        DrawOuterLimitCone(context, paint);
    }

    protected override void DrawCriticalZoneHighlight(SKRenderContext context)
    {
        var primaryPaint = this.TypicalCriticalZonePrimaryHighlightSKPaintFromSettings(context);
        var secondaryPaint = this.TypicalCriticalZoneSecondaryHighlightSKPaintFromSettings(context);

        DrawCriticalRegion(context, primaryPaint, secondaryPaint);
    }

    protected override void DrawCriticalZoneOutline(SKRenderContext context)
    {
        var paint = this.TypicalCriticalZoneOutlineSKPaintFromSettings(context);

        DrawCriticalRegion(context, paint, paint);
    }

    private void DrawLateralLimits(SKRenderContext context, SKPaint paint)
    {
        // Both ends have plunge 0 and trends π apart, so each line is a full diameter of the
        // primitive circle. For example, dip direction 90° with a 20° limit gives lines from 70°
        // to 250° and from 110° to 290°.
        var ll1 = new TrendPlunge(this.slopeDipDirection - this.lateralLimit, 0);
        var ll2 = new TrendPlunge(this.slopeDipDirection - this.lateralLimit - Math.PI, 0);

        var screenLlPosition1 = context.projectionFunction.Invoke(ll1);
        var screenLlPosition2 = context.projectionFunction.Invoke(ll2);

        var ll3 = new TrendPlunge(this.slopeDipDirection + this.lateralLimit, 0);
        var ll4 = new TrendPlunge(this.slopeDipDirection + this.lateralLimit - Math.PI, 0);

        var screenLlPosition3 = context.projectionFunction.Invoke(ll3);
        var screenLlPosition4 = context.projectionFunction.Invoke(ll4);

        context.canvas.DrawLine(screenLlPosition1.ToSKPoint(), screenLlPosition2.ToSKPoint(), paint);
        context.canvas.DrawLine(screenLlPosition3.ToSKPoint(), screenLlPosition4.ToSKPoint(), paint);
    }

    private void DrawCenterLimits(SKRenderContext context, SKPaint paint)
    {
        // Trends dip direction − π/2 and − 3π/2 are π apart, so they form the diameter
        // perpendicular to the dip direction.
        var ll1 = new TrendPlunge(this.slopeDipDirection - Math.PI / 2, 0);
        var ll2 = new TrendPlunge(this.slopeDipDirection - 3 * Math.PI / 2, 0);

        var screenLlPosition1 = context.projectionFunction.Invoke(ll1);
        var screenLlPosition2 = context.projectionFunction.Invoke(ll2);

        var ll3 = new TrendPlunge(this.slopeDipDirection + Math.PI / 2, 0);
        var ll4 = new TrendPlunge(this.slopeDipDirection + 3 * Math.PI / 2, 0);

        var screenLlPosition3 = context.projectionFunction.Invoke(ll3);
        var screenLlPosition4 = context.projectionFunction.Invoke(ll4);

        context.canvas.DrawLine(screenLlPosition1.ToSKPoint(), screenLlPosition2.ToSKPoint(), paint);
        context.canvas.DrawLine(screenLlPosition3.ToSKPoint(), screenLlPosition4.ToSKPoint(), paint);
    }

    private void DrawFrictionCone(SKRenderContext context, SKPaint paint)
    {
        var cone = new VerticalCenterCone(this.frictionAngle);
        var coneFunc = ConeDrawing.GetConeSphericalPoint(cone);
        // SKPointMode.Polygon joins consecutive samples with line segments.
        var points = Enumerable.Range(0, this.numSteps)
            .Select(i => (1.0 * i) / (this.numSteps - 1))
            .Select(x => coneFunc(x))
            .Select(x => context.projectionFunction.Invoke(x).ToSKPoint())
            .ToArray();

        context.canvas.DrawPoints(SKPointMode.Polygon, points, paint);
    }

    private void DrawOuterLimitCone(SKRenderContext context, SKPaint paint)
    {
        // The outer cone uses the slope dip as its angle, built and sampled the same way as the
        // friction cone.
        var cone = new VerticalCenterCone(this.slopeDip);
        var coneFunc = ConeDrawing.GetConeSphericalPoint(cone);
        var points = Enumerable.Range(0, this.numSteps)
            .Select(i => (1.0 * i) / (this.numSteps - 1))
            .Select(x => coneFunc(x))
            .Select(x => context.projectionFunction.Invoke(x).ToSKPoint())
            .ToArray();

        context.canvas.DrawPoints(SKPointMode.Polygon, points, paint);
    }

    private void DrawCriticalRegion(SKRenderContext context, SKPaint primaryPaint, SKPaint secondaryPaint)
    {
        // No region exists when slopeDip ≤ frictionAngle. The check is strict, so equal angles
        // draw nothing.
        if (!CriticalAreaExists())
            return;

        var negativeSlopeDipDirection = new TrendBearing(this.slopeDipDirection + Math.PI).EquivalentAngle;
        // Plunge limits are the complements of the angles. For example, slope 60° with friction
        // 30° gives planeFrictionLimit 60° and coneFrictionLimit 30°.
        var planeFrictionLimit = Math.PI / 2 - this.frictionAngle;
        var coneFrictionLimit = Math.PI / 2 - this.slopeDip;
        var lateralLimit = this.lateralLimit;

        // The four boundaries sit at ±90° and ±lateralLimit around the direction opposite the dip.
        // For example, dip direction 0 with a 20° limit gives 90°, 160°, 200° and 270°.
        var leftmost = new TrendBearing(negativeSlopeDipDirection - Math.PI / 2).EquivalentAngle;
        var leftLatLimit = new TrendBearing(negativeSlopeDipDirection - lateralLimit).EquivalentAngle;
        var rightLatLimit = new TrendBearing(negativeSlopeDipDirection + lateralLimit).EquivalentAngle;
        var rightmost = new TrendBearing(negativeSlopeDipDirection + Math.PI / 2).EquivalentAngle;

        DrawPieSection(context, secondaryPaint, leftmost, leftLatLimit, planeFrictionLimit);

        // The middle wedge stops at the smaller of the two plunge limits. In the 60°/30° example
        // that limit is 30°.
        var leftBoundary = Math.Min(coneFrictionLimit, planeFrictionLimit);

        DrawPieSection(context, primaryPaint, leftLatLimit, rightLatLimit, leftBoundary);

        DrawPieSection(context, secondaryPaint, rightLatLimit, rightmost, planeFrictionLimit);
    }

    /// <summary>
    /// Each wedge runs from the projected vertical (plunge π/2) out to an arc at the given plunge,
    /// then closes back to the centre.
    /// </summary>
    private void DrawPieSection(SKRenderContext context, SKPaint paint, double trendStart, double trendEnd,
        double plunge)
    {
        // Create a path for the critical zone
        var path = new SKPath();

        // Start at center
        path.MoveTo(context.projectionFunction.Invoke(new TrendPlunge(0, Math.PI / 2)).ToSKPoint());

        // The span is passed through EquivalentAngle, the same wrapping applied to the input
        // trends, and the arc is walked from trendStart by increasing trend.
        double delta = new TrendBearing(trendEnd - trendStart).EquivalentAngle;

        // Arc segments are about 0.01 rad each. For example, a span of π/2 gives 157 steps and 158
        // arc points.
        int numSteps = (int)(delta / 0.01);

        // Build the bounded area using line segments
        for (var i = 0; i <= numSteps; i++)
        {
            var trend = new TrendBearing(trendStart + delta * i / numSteps).EquivalentAngle;
            path.LineTo(context.projectionFunction.Invoke(new TrendPlunge(trend, plunge)).ToSKPoint());
        }

        path.Close();

        // Draw the filled critical zone
        context.canvas.DrawPath(path, paint);
    }

    private bool CriticalAreaExists()
    {
        return (this.slopeDip - this.frictionAngle) > 0;
    }
}
