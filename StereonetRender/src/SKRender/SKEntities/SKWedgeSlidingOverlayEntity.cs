/*
 * Draws a wedge sliding kinematic overlay on a SkiaSharp stereonet: construction lines plus filled
 * or outlined critical zones. Angles are in radians, as the PI-based arithmetic shows.
 * DrawConstruction draws the great circle of a plane dipping at the friction angle toward the
 * slope dip direction, and a circle through the projected point at plunge equal to the friction
 * angle. The highlight and outline overrides both call DrawCriticalZones with different paints.
 * DrawCriticalZones finds where the slope plane meets a cone of half angle PI/2 minus the friction
 * angle. It then builds one primary region, plus two secondary regions when the friction angle is
 * positive, each as a closed path of projected points.
 */
using DipsStereonet.Drawing;
using SkiaSharp;

using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsStereonet;

namespace StereonetRender.SKRender.SKEntities
{
    public class SKWedgeSlidingOverlayEntity : SKKinematicAnalysisEntity
    {
        /// <summary>
        /// Parameter step along the curve functions, which take values from 0 to 1; 0.002 gives 500
        /// segments per curve.
        /// </summary>
        private const double criticalRegionStepSize = 0.002;

        private readonly double slopeDip;
        private readonly double slopeDipDirection;
        private readonly double frictionAngle;
        /// <summary>
        /// Number of points requested for the friction plane great circle in DrawConstruction;
        /// DrawPrimaryCriticalZone declares a local of the same name that hides this field.
        /// </summary>
        private readonly int numSteps = 100;



        /// <summary>
        /// The slope plane is built from the same dip and dip direction and handed to the base
        /// class, and DrawCriticalZones later reads it back as slopePlane.
        /// </summary>
        public SKWedgeSlidingOverlayEntity(double slopeDip, double slopeDipDirection, double frictionAngle, LineFormat slopePlaneLineFormat, LineFormat constructionLineFormat, LineFormat criticalZoneOutlineLineFormat)
            : base(new Plane(new DipDipDirection(slopeDip, slopeDipDirection)), slopePlaneLineFormat, constructionLineFormat, criticalZoneOutlineLineFormat)
        {
            this.slopeDip = slopeDip;
            this.slopeDipDirection = slopeDipDirection;
            this.frictionAngle = frictionAngle;
        }

        public override eDrawingLayer DrawingLayer => eDrawingLayer.KinematicAnalysisOverlay;


        protected override void DrawConstruction(SKRenderContext context)
        {
            using (SKPaint constPaint = TypicalConstructionSKPaintFromSettings(context))
            {
                PlaneDrawing.GetGreatPlane(new Plane(new DipDipDirection(frictionAngle, slopeDipDirection)), numSteps, out IList<TrendPlunge> points, out TrendPlunge _);
                // A lazy query: First is called twice and the foreach enumerates again, so the
                // projection runs over the points once per enumeration.
                IEnumerable<SKPoint> pointsProjected = points.Select(x => context.projectionFunction(x).ToSKPoint());
                using (SKPath path = new SKPath())
                {
                    //Draw the friction angle plane
                    path.MoveTo(pointsProjected.First().X, pointsProjected.First().Y);
                    // The loop starts with the first point again, adding a zero-length segment
                    // after MoveTo.
                    foreach (SKPoint p in pointsProjected)
                    {
                        path.LineTo(p.X, p.Y);
                    }
                    context.canvas.DrawPath(path, constPaint);

                    //Draw the friction angle circle
                    Vector2D p1 = context.projectionFunction(new TrendPlunge(0d, frictionAngle));
                    // The radius is the distance of that projected point from the canvas origin,
                    // and the circle is centred on the origin.
                    double r = Math.Sqrt(p1.X * p1.X + p1.Y * p1.Y);
                    context.canvas.DrawCircle(new SKPoint(0, 0), (float)r, constPaint);
                }
            }
        }

        protected override void DrawCriticalZoneHighlight(SKRenderContext context)
        {
            using (SKPaint primaryHighlightPaint = TypicalCriticalZonePrimaryHighlightSKPaintFromSettings(context))
            using (SKPaint secondaryHighlightPaint = TypicalCriticalZoneSecondaryHighlightSKPaintFromSettings(context))
            {
                DrawCriticalZones(context, primaryHighlightPaint, secondaryHighlightPaint);
            }
        }

        protected override void DrawCriticalZoneOutline(SKRenderContext context)
        {
            using (SKPaint outlinePaint = TypicalCriticalZoneOutlineSKPaintFromSettings(context))
            {
                // Both zone kinds get the same paint, so the outline is drawn in a single style.
                DrawCriticalZones(context, outlinePaint, outlinePaint);
            }
        }


        protected void DrawCriticalZones(SKRenderContext context, SKPaint primaryHighlightPaint, SKPaint secondaryHighlightPaint)
        {
            // Nothing is drawn when the friction angle is not below the slope dip, e.g. slopeDip
            // 0.6 with frictionAngle 0.7.
            if (frictionAngle >= slopeDip)
            {
                return;
            }
            // The explicit cast throws InvalidCastException if the base class's entity is not a
            // Plane.
            Plane effectiveSlopePlane = (Plane)slopePlane.Entity;

            //Find points of npt = Plane-Cone intersection
            //Where the cone represents the friction angle of the npt plane
            //Cone axis is perpendicular to the npt plane, with an apex/half angle of 90 - frictionAngle
            (Vector3D, Vector3D) npt_nth_coneIntersection = SKPlanarSlidingOverlayEntity.PlaneConeIntersection(effectiveSlopePlane, (Math.PI / 2d - frictionAngle));

            // Turns each 3D intersection vector into a trend and plunge; with frictionAngle 0.5
            // the cone half angle passed above is PI/2 - 0.5, about 1.071.
            TrendPlunge npt_nth_intersect_0 = TrendPlunge.EnsureBearingValidRange(new TrendPlunge(npt_nth_coneIntersection.Item1), false);
            TrendPlunge npt_nth_intersect_1 = TrendPlunge.EnsureBearingValidRange(new TrendPlunge(npt_nth_coneIntersection.Item2), false);

            // Each intersection is measured against the slope dip direction; the one with the
            // smaller measured angle becomes left and the other right, and the primary zone is
            // drawn between them.
            double npt_nth_intersect_0_angDiff_from_ntBearing = TrendBearing.MeasureShortestAngle(new TrendBearing(slopeDipDirection), npt_nth_intersect_0.TrendBearing).Angle;
            double npt_nth_intersect_1_angDiff_from_ntBearing = TrendBearing.MeasureShortestAngle(new TrendBearing(slopeDipDirection), npt_nth_intersect_1.TrendBearing).Angle;

            //Determine if intersect 0 or 1 is the friction intercection to the left relative to the slope
            //If not left relative to the sloep, then it is the slope intersction to the right relative to the slope 
            var (left, right) = npt_nth_intersect_0_angDiff_from_ntBearing > npt_nth_intersect_1_angDiff_from_ntBearing ? (npt_nth_intersect_1, npt_nth_intersect_0) : (npt_nth_intersect_0, npt_nth_intersect_1);

            //Draw primary and secondary overlay just important at current npt pole 
            //****************************************************

            //Draw superfiscial critical zone (i.e. the zone where npt intersects the friction cone)
            DrawPrimaryCriticalZone(context, primaryHighlightPaint, effectiveSlopePlane, left, right.TrendBearing.Angle, frictionAngle, slopeDipDirection);

            // With a zero friction angle the secondary zones are skipped and only the primary zone
            // is drawn.
            if (frictionAngle > 0)
            {
                //Draw intersection regions of the two npt = nth friction cone intersections
                Plane frictionPlaneEffective = new Plane(new DipDipDirection(frictionAngle, slopeDipDirection));

                var planeIntersectBearing = effectiveSlopePlane.GetIntersectionBearing(frictionPlaneEffective);
                TrendPlunge rotateVector = new TrendPlunge(new TrendBearing(slopeDipDirection), new PlungeBearing(frictionAngle));

                // The secondary arcs start from the slope dip direction as their trend.
                double nthTrend = slopeDipDirection;
                // Slope plane arcs are cut at the left intersection's plunge and friction plane
                // arcs at the friction angle; the left zone uses the lower sections and the right
                // zone the upper sections.
                Func<double, TrendPlunge> thisLowerArcFunc = PlaneDrawing.GetGreatCircleCurveSectionLower(effectiveSlopePlane, left.Plunge);
                Func<double, TrendPlunge> thisUpperArcFunc = PlaneDrawing.GetGreatCircleCurveSectionUpper(effectiveSlopePlane, left.Plunge);

                Func<double, TrendPlunge> frictionLowerArcFunc = PlaneDrawing.GetGreatCircleCurveSectionLower(frictionPlaneEffective, frictionAngle);
                Func<double, TrendPlunge> frictionUpperArcFunc = PlaneDrawing.GetGreatCircleCurveSectionUpper(frictionPlaneEffective, frictionAngle);

                DrawSecondaryCriticalZone(context, secondaryHighlightPaint, left, thisLowerArcFunc, frictionLowerArcFunc, nthTrend, frictionAngle, slopeDipDirection);
                DrawSecondaryCriticalZone(context, secondaryHighlightPaint, right, thisUpperArcFunc, frictionUpperArcFunc, nthTrend, frictionAngle, slopeDipDirection);
            }
        }

        private void DrawPrimaryCriticalZone(SKRenderContext context, SKPaint paint, Plane effectiveSlopePlane, TrendPlunge slopeConeIntersectionLeft, double slopeConeIntersectionRight, double frictionAngle, double slopeDipDirection)
        {
            TrendBearing picFrictionAngle_trend = slopeConeIntersectionLeft.TrendBearing;
            // Shortest angle between the two intersection trends; its absolute value is the sweep
            // of the closing arc, e.g. trends 1.0 and 2.0 give regionAngDiff 1.0.
            TrendBearing TB_0 = TrendBearing.MeasureShortestAngle(new TrendBearing(picFrictionAngle_trend.Angle), new TrendBearing(slopeConeIntersectionRight));

            double regionAngDiff = Math.Abs(TB_0.Angle);

            using (SKPath path = new SKPath())
            {
                Func<double, TrendPlunge> GC_func = PlaneDrawing.GetGreatCircleCurveSection(effectiveSlopePlane, slopeConeIntersectionLeft.Plunge);
                // The path first follows the slope plane section from parameter 0 to 1.
                path.MoveTo(context.projectionFunction(GC_func(0d)).ToSKPoint());

                // Draw semicircle
                for (double a = 0d; a < 1d; a += criticalRegionStepSize)
                {
                    path.LineTo(context.projectionFunction(GC_func(a)).ToSKPoint());
                }
                // Added after the loop because repeated 0.002 steps may stop short of 1, so the
                // end of the section is always reached.
                path.LineTo(context.projectionFunction(GC_func(1d)).ToSKPoint());

                // Determine if we need to rotate CW or CCW
                picFrictionAngle_trend = slopeConeIntersectionLeft.TrendBearing;
                TrendBearing TB_1 = new TrendBearing(picFrictionAngle_trend.Angle + (regionAngDiff / 2d));
                double TB_2 = TrendBearing.MeasureShortestAngle(new TrendBearing(TB_1.Angle), new TrendBearing(slopeDipDirection)).Angle;
                // The arc sweeps toward the side of the region's middle bearing: e.g. a left trend
                // of 1.0 and regionAngDiff 1.0 give a middle of 1.5; with slopeDipDirection 1.4
                // the gap of 0.1 is under PI/2, so d is +1.0, while a gap over PI/2 flips it to
                // -1.0.
                double d = Math.Abs(TB_2) > Math.PI / 2.0 ? -regionAngDiff : regionAngDiff;

                // Draw the other half of the triangle with arc
                // since Line curve method is not exact, we will draw with many straight segments to approximate the arc
                double resolution = Math.PI / 250d;
                // Arc segment count at PI/250 per step, e.g. regionAngDiff 1.0 gives ceil(79.58) =
                // 80.
                int numSteps = (int)Math.Ceiling(regionAngDiff / resolution);
                // Counts down so the arc at plunge frictionAngle runs from the left trend plus d
                // and ends at the left intersection's trend.
                for (int i = numSteps; i >= 0; i--)
                {
                    picFrictionAngle_trend = slopeConeIntersectionLeft.TrendBearing;
                    double a = picFrictionAngle_trend.Angle;
                    TrendPlunge curFrictionAngleTP = new TrendPlunge(new TrendBearing(a + (d * i / numSteps)), new PlungeBearing(frictionAngle));
                    curFrictionAngleTP = TrendPlunge.GetCorrectedTrendPlunge(curFrictionAngleTP, false);
                    path.LineTo(context.projectionFunction(curFrictionAngleTP).ToSKPoint());
                }
                // Close joins the last arc point to the first slope plane point so the region can
                // be filled.
                path.Close();

                //Fill the region
                context.canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Builds a closed region: from the intersection point along the slope plane curve, back
        /// along the friction plane curve, then along the small circle at plunge frictionAngle.
        /// </summary>
        private void DrawSecondaryCriticalZone(SKRenderContext context, SKPaint paint, TrendPlunge slopeConeIntersection, Func<double, TrendPlunge> slopePlaneCurve, Func<double, TrendPlunge> frictionPlaneCurve, double frictionPlaneConeIntersectionTrend, double frictionAngle, double slopeDipDirection)
        {
            using (SKPath path = new SKPath())
            {
                //Start at arc point
                path.MoveTo(context.projectionFunction(slopeConeIntersection).ToSKPoint());

                // Draw the Pole plane from WF to point
                for (double i = 0.0d; i < 1.0d; i += criticalRegionStepSize)
                {
                    TrendPlunge plunge = slopePlaneCurve(i);
                    path.LineTo(context.projectionFunction(plunge).ToSKPoint());
                }

                // Now draw the WF hemisphere
                for (double i = 1.0d; i >= 0.0d; i -= criticalRegionStepSize)
                {
                    // The friction curve is walked from parameter 1 down to 0, the reverse of the
                    // slope curve loop.
                    TrendPlunge plunge = frictionPlaneCurve(i);
                    path.LineTo(context.projectionFunction(plunge).ToSKPoint());
                }

                //Calculate angle difference between intersection trends
                double value = slopeConeIntersection.TrendBearing.Angle - frictionPlaneConeIntersectionTrend;
                // Atan2 of sin and cos wraps the difference into -PI..PI, e.g. 5.5 becomes about
                // -0.783, so the arc takes the shorter way round.
                value = Math.Atan2(Math.Sin(value), Math.Cos(value));

                //Steps to make the circle arch
                int numSteps = (int)Math.Ceiling(Math.Abs(value) / (Math.PI / 250d));
                // Steps from the given trend toward the intersection trend at the same PI/250
                // resolution; Close then returns to the starting intersection point.
                for (int i = 0; i <= numSteps; i++)
                {
                    TrendPlunge plunge = TrendPlunge.GetCorrectedTrendPlunge(new TrendPlunge(new TrendBearing(frictionPlaneConeIntersectionTrend + (value * i / numSteps)), new PlungeBearing(frictionAngle)), false);
                    path.LineTo(context.projectionFunction(plunge).ToSKPoint());
                }

                path.Close();

                //Fill the region
                context.canvas.DrawPath(path, paint);
            }
        }
    }
}
