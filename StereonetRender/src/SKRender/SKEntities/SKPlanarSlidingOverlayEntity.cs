using SkiaSharp;
using StereonetRender.BaseRender;
using System;
using System.Linq;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using CSharpFunctionalExtensions;

namespace StereonetRender.SKRender.SKEntities
{
    /// <summary>
    /// Represents a Planar Sliding kinematic analysis overlay on a stereonet.
    /// This visualizes the critical zone for planar sliding failure.
    /// </summary>
    public class SKPlanarSlidingOverlayEntity : SKKinematicAnalysisEntity
    {
        /// <summary>
        /// Sampling fraction for the critical-zone curves, so each full sweep takes about 2000
        /// points; arc loops scale it by 2π, so one step is about 0.18 degrees of trend.
        /// </summary>
        private const double criticalRegionStepSize = 0.0005d;

        private readonly double slopeDip;
        private readonly double slopeDipDirection;
        private readonly double frictionAngle;
        private readonly double lateralLimit;
        /// <summary>
        /// The construction curves are sampled at this many points, with parameters spaced evenly
        /// from 0 to 1 inclusive (i / 999).
        /// </summary>
        private readonly int numSteps = 1000;

        /// <summary>
        /// Defaults to true. It also decides whether the critical zone is cut by the lateral
        /// limits, not only whether they are drawn.
        /// </summary>
        private bool showLateralLimits;

        /// <summary>
        /// Initializes a new instance of the SKPlanarSlidingOverlayEntity class.
        /// </summary>
        /// <param name="slopeDip">The dip of the slope in radians</param>
        /// <param name="slopeDipDirection">The dip direction of the slope in radians</param>
        /// <param name="frictionAngle">The friction angle in radians</param>
        /// <param name="lateralLimit">The lateral limit in radians</param>
        /// <param name="slopePlaneLineFormat">Line format for the slope plane</param>
        /// <param name="constructionLineFormat">Line format for construction elements</param>
        /// <param name="criticalZoneOutlineLineFormat">Line format for critical zone outline</param>
        public SKPlanarSlidingOverlayEntity(
            double slopeDip,
            double slopeDipDirection,
            double frictionAngle,
            double lateralLimit,
            LineFormat slopePlaneLineFormat,
            LineFormat constructionLineFormat,
            LineFormat criticalZoneOutlineLineFormat)
            : base(new Plane(new DipDipDirection(slopeDip, slopeDipDirection)),
                  slopePlaneLineFormat,
                  constructionLineFormat,
                  criticalZoneOutlineLineFormat)
        {
            this.slopeDip = slopeDip;
            this.slopeDipDirection = slopeDipDirection;
            this.frictionAngle = frictionAngle;
            this.lateralLimit = lateralLimit;
            this.showLateralLimits = true;
        }

        /// <summary>
        /// Gets the drawing layer for this entity.
        /// </summary>
        public override eDrawingLayer DrawingLayer => eDrawingLayer.KinematicAnalysisOverlay;

        /// <summary>
        /// Gets or sets whether the lateral limits are shown.
        /// </summary>
        public bool ShowLateralLimits
        {
            get => this.showLateralLimits;
            set => this.showLateralLimits = value;
        }

        /// <summary>
        /// Draws the construction elements for the planar sliding analysis.
        /// This includes lateral limits, daylight line, and friction cone.
        /// </summary>
        /// <param name="context">The rendering context.</param>
        protected override void DrawConstruction(SKRenderContext context)
        {
            // The construction elements share one paint, so they are drawn in the same style.
            var paint = TypicalConstructionSKPaintFromSettings(context);

            // Draw lateral limits
            if (showLateralLimits)
            {
                DrawLateralLimits(context, paint);
            }

            // Draw friction cone
            DrawFrictionCone(context, paint);

            // Draw the daylight envelope for this slope (only in pole mode)
            if (context.vectorMode == eVectorMode.Pole)
            {
                // The daylight envelope is just the slope plane itself in pole mode
                DrawSlopeDaylight(context, paint);
            }
        }

        /// <summary>
        /// Draws the critical zone highlight area.
        /// </summary>
        /// <param name="context">The rendering context.</param>
        protected override void DrawCriticalZoneHighlight(SKRenderContext context)
        {
            var paint = TypicalCriticalZonePrimaryHighlightSKPaintFromSettings(context);
            DrawCriticalRegion(context, paint);
        }

        /// <summary>
        /// Draws the critical zone outline.
        /// </summary>
        /// <param name="context">The rendering context.</param>
        protected override void DrawCriticalZoneOutline(SKRenderContext context)
        {
            var paint = TypicalCriticalZoneOutlineSKPaintFromSettings(context);
            DrawCriticalRegion(context, paint);
        }

        /// <summary>
        /// Draws the lateral limits lines.
        /// </summary>
        /// <param name="context">The rendering context.</param>
        /// <param name="paint">The paint to use for drawing.</param>
        private void DrawLateralLimits(SKRenderContext context, SKPaint paint)
        {
            // Each limit is a horizontal trend plus its opposite trend (π away), so each DrawLine
            // call spans the whole net through the centre.
            var leftLimitPoint = new TrendPlunge(slopeDipDirection - lateralLimit, 0);
            var rightLimitPoint = new TrendPlunge(slopeDipDirection - lateralLimit - Math.PI, 0);

            var leftProjectedPoint = context.projectionFunction.Invoke(leftLimitPoint);
            var rightProjectedPoint = context.projectionFunction.Invoke(rightLimitPoint);

            var leftUpperLimitPoint = new TrendPlunge(slopeDipDirection + lateralLimit, 0);
            var rightUpperLimitPoint = new TrendPlunge(slopeDipDirection + lateralLimit - Math.PI, 0);

            var leftUpperProjectedPoint = context.projectionFunction.Invoke(leftUpperLimitPoint);
            var rightUpperProjectedPoint = context.projectionFunction.Invoke(rightUpperLimitPoint);

            context.canvas.DrawLine(leftProjectedPoint.ToSKPoint(), rightProjectedPoint.ToSKPoint(), paint);
            context.canvas.DrawLine(leftUpperProjectedPoint.ToSKPoint(), rightUpperProjectedPoint.ToSKPoint(), paint);
        }

        /// <summary>
        /// Draws the friction cone.
        /// </summary>
        /// <param name="context">The rendering context.</param>
        /// <param name="paint">The paint to use for drawing.</param>
        private void DrawFrictionCone(SKRenderContext context, SKPaint paint)
        {
            // Create the friction cone on the sphere
            var coneAngle = context.vectorMode == eVectorMode.Dip ?
                (Math.PI / 2.0) - frictionAngle : // Convert to dip angle
                frictionAngle; // Use as is for pole mode

            // In dip mode the cone has half-angle 90° − φ. For φ = 30° that gives 60°, which is a
            // circle of plunge 30° about the vertical.
            var sphericalCone = new VerticalCenterCone(coneAngle);
            var coneFunc = DipsStereonet.Drawing.ConeDrawing.GetConeSphericalPoint(sphericalCone);

            // Draw the cone as a polygon through the sampled points
            var projectedPoints = Enumerable.Range(0, numSteps)
                .Select(i => (double)i / (numSteps - 1))
                .Select(x => coneFunc(x))
                .Select(x => context.projectionFunction.Invoke(x))
                .Select(x => x.ToSKPoint())
                .ToArray();

            // Polygon mode joins consecutive points only. The curve is closed only because the
            // sampler's parameters run the full 0..1.
            context.canvas.DrawPoints(SKPointMode.Polygon, projectedPoints, paint);
        }

        /// <summary>
        /// Draws the slope daylight line.
        /// </summary>
        /// <param name="context">The rendering context.</param>
        /// <param name="paint">The paint to use for drawing.</param>
        private void DrawSlopeDaylight(SKRenderContext context, SKPaint paint)
        {
            // The daylight envelope is just the slope plane itself in pole mode
            var slopeDip = new Plane(new DipDipDirection(this.slopeDip, this.slopeDipDirection));
            var envelopeFunc = DipsStereonet.Drawing.PlaneDrawing.GetDaylightEnvelopeSphericalPoint(slopeDip);

            // Draw the daylight envelope as a polygon through the sampled points
            var projectedPoints = Enumerable.Range(0, numSteps)
                .Select(i => (double)i / (numSteps - 1))
                .Select(x => envelopeFunc(x))
                .Select(x => context.projectionFunction.Invoke(x))
                .Select(x => x.ToSKPoint())
                .ToArray();

            context.canvas.DrawPoints(SKPointMode.Polygon, projectedPoints, paint);
        }

        /// <summary>
        /// Calculates the directed angular difference between two trend bearings.
        /// The result can be positive or negative, indicating the direction of travel around the stereonet.
        /// This is critical for correctly drawing arcs that span the 0/360 degree boundary.
        /// </summary>
        /// <param name="start">The start trend in radians.</param>
        /// <param name="end">The end trend in radians.</param>
        /// <param name="targetCenter">The target center trend for comparison in radians.</param>
        /// <returns>The angular difference in radians. Positive for counter-clockwise, negative for clockwise.</returns>
        private double CalculateDirectedAngularDiff(double start, double end, double targetCenter)
        {
            // Calculate the directed angular difference
            double diff = end - start;

            // Calculate the angular distance from the midpoint between intersections to the target center
            double midpoint = new TrendBearing(start + diff / 2).EquivalentAngle;
            // Wraps the gap into 0..π. For example, a midpoint at 350° and a centre at 10° give
            // 340°, which becomes 20°.
            double distanceToCenter = Math.Abs(targetCenter - midpoint);
            if (distanceToCenter > Math.PI)
            {
                distanceToCenter = 2 * Math.PI - distanceToCenter;
            }

            // If the midpoint is far from the target center, use the shorter arc
            if (distanceToCenter > Math.PI / 4) // 45 degrees
            {
                // Adjust diff to use the shorter arc
                if (diff > 0)
                {
                    diff -= 2 * Math.PI; // Take the negative (shorter) path
                }
                else
                {
                    diff += 2 * Math.PI; // Take the positive (shorter) path
                }
            }

            return diff;
        }

        /// <summary>
        /// Draws an arc along an edge between two points.
        /// </summary>
        /// <param name="path">The path to add the arc to.</param>
        /// <param name="context">The rendering context.</param>
        /// <param name="startTrend">The start trend in radians.</param>
        /// <param name="endTrend">The end trend in radians.</param>
        /// <param name="stepSize">The step size for drawing.</param>
        private void DrawArcAlongEdge(SKPath path, SKRenderContext context, double startTrend, double endTrend, double stepSize)
        {
            // Determine the direction to travel along the curve
            var diff = endTrend - startTrend;
            // Brings diff into the range −π..π so the edge arc always takes the shorter way round.
            if (diff > Math.PI)
                diff -= 2 * Math.PI;
            else if (diff < -Math.PI)
                diff += 2 * Math.PI;

            // Sample the arc along the edge
            var steps = (int)(1.0 / stepSize);
            // Starts at i = 1 because the path is assumed to already sit at startTrend. The last
            // sample lands exactly on endTrend.
            for (int i = 1; i <= steps; i++)
            {
                var t = (double)i / steps;
                var trend = new TrendPlunge(new TrendBearing(new TrendBearing(startTrend + t * diff).EquivalentAngle), PlungeBearing.ANGLE_0);
                var projected = context.projectionFunction.Invoke(trend);
                path.LineTo(projected.ToSKPoint());
            }
        }

        /// <summary>
        /// Draws the friction cone when the tangent is outside the limits.
        /// </summary>
        /// <param name="path">The path to add the arc to.</param>
        /// <param name="context">The rendering context.</param>
        /// <param name="trend1">The first trend.</param>
        /// <param name="trend2">The second trend.</param>
        /// <param name="coneAngle">The cone angle in radians.</param>
        /// <param name="stepSize">The step size for drawing.</param>
        /// <param name="reverse">Whether to reverse the drawing direction.</param>
        private void DrawFrictionConeArc(SKPath path, SKRenderContext context, double trend1, double trend2, double coneAngle, double stepSize, bool reverse = false)
        {
            // The arc is always the shortest one between the two trends. If its sign is negative
            // the ends are swapped, so the sweep always runs forward from trend1.
            var segment = TrendBearing.MeasureShortestAngle(new TrendBearing(trend1), new TrendBearing(trend2));
            var angle = Math.Abs(segment.Angle);

            // Ensure the arc is drawn in the correct direction
            if (segment.Angle < 0)
            {
                var temp = trend2;
                trend2 = trend1;
                trend1 = temp;
            }

            // Sets the number of steps so that each step covers no more than stepSize·2π radians.
            // Ceiling keeps steps at 1 or more unless the angle is exactly 0, which would divide
            // by zero below.
            var steps = (int)Math.Ceiling(angle / (stepSize * 2 * Math.PI));

            var range = Enumerable.Range(0, steps + 1);
            // With reverse, the points run from the far end back to trend1. This lets the arc
            // close a path that was built in the opposite direction.
            range = reverse ? range.Reverse() : range;

            foreach (var i in range)
            {
                var trend = new TrendPlunge(new TrendBearing(trend1 + (angle * i / steps)), new PlungeBearing(coneAngle));
                var projected = context.projectionFunction.Invoke(trend);
                path.LineTo(projected.ToSKPoint());
            }
        }

        /// <summary>
        /// Calculates the intersection of a plane and a cone.
        /// </summary>
        /// <param name="p">The plane.</param>
        /// <param name="thetaRad">The cone angle in radians.</param>
        /// <returns>Returns a tuple containing the line of intersection.</returns>
        public static (Vector3D, Vector3D) PlaneConeIntersection(Plane p, double thetaRad)
        {
            //The point of intersection will be the solution to the quadratic equation 
            //a(z^2) + bz + c = 0
            //a = 1 + (x^2/y^2)
            //b = 2xz cos(t) / y^2
            //c = (((z^2)(x^2))/(y^2)) + cos^2(t) - 1

            bool OldDipsAreSame(double value1, double value2)
            {
                // Fixed tolerance of 1e-5, used for both vector components and angles in radians.
                return Math.Abs(value1 - value2) < 0.00001;
            }

            var point = ((TrendPlunge)p).GetVector3D();

            // When the normal has no X component, the equation is solved for x instead, because
            // the general branch divides by point.X.
            if (OldDipsAreSame(point.X, 0))
            {
                double yValue = -1 * point.Z * Math.Cos(thetaRad) / point.Y;
                double quadA = 1;
                double quadB = 0;
                double quadC = (yValue * yValue) + (Math.Cos(thetaRad) * Math.Cos(thetaRad)) - 1;

                // The square root gives NaN when the cone and the plane do not meet (negative
                // discriminant); nothing here checks for that.
                double root = Math.Sqrt((quadB * quadB) - (4 * quadA * quadC));

                double x1 = ((-quadB) + root) / (2 * quadA);
                double x2 = ((-quadB) - root) / (2 * quadA);

                var first = new Vector3D(x1, yValue, Math.Cos(thetaRad));
                var second = new Vector3D(x2, yValue, Math.Cos(thetaRad));

                // Trend is compared with 90 as a raw number here, even though trends elsewhere are
                // in radians.
                if (OldDipsAreSame(((TrendPlunge)p).Trend, 90))
                    return (second, first);
                return (first, second);
            }

            double yRatio = -1 * point.Y / point.X;
            double zRatio = -1 * point.Z / point.X;
            double coefA = 1 + (yRatio * yRatio);
            double coefB = 2 * yRatio * zRatio * Math.Cos(thetaRad);
            double coefC = ((1 + (zRatio * zRatio)) * Math.Cos(thetaRad) * Math.Cos(thetaRad)) - 1;

            double discriminantRoot = Math.Sqrt((coefB * coefB) - (4 * coefA * coefC));
            double yPositive = ((-coefB) + discriminantRoot) / (2 * coefA);
            double yNegative = ((-coefB) - discriminantRoot) / (2 * coefA);

            // Recovers |x| from the unit-sphere constraint x² + y² + cos²θ = 1. Abs hides small
            // negative rounding error, and the sign is fixed below.
            double xPositive = Math.Sqrt(Math.Abs(1 - (yPositive * yPositive) - (Math.Cos(thetaRad) * Math.Cos(thetaRad))));
            double xNegative = Math.Sqrt(Math.Abs(1 - (yNegative * yNegative) - (Math.Cos(thetaRad) * Math.Cos(thetaRad))));

            var firstVector = new Vector3D(xPositive, yPositive, Math.Cos(thetaRad));
            var secondVector = new Vector3D(xNegative, yNegative, Math.Cos(thetaRad));

            // Each root keeps +x only if it is perpendicular to the normal, i.e. lies on the
            // plane; otherwise x is negated.
            if (!OldDipsAreSame(Math.Acos((point.X * firstVector.X) + (point.Y * firstVector.Y) + (point.Z * firstVector.Z)), (Math.PI / 2)))
            {
                firstVector = new Vector3D(firstVector.X * -1, firstVector.Y, firstVector.Z);
            }
            if (!OldDipsAreSame(Math.Acos((point.X * secondVector.X) + (point.Y * secondVector.Y) + (point.Z * secondVector.Z)), (Math.PI / 2)))
            {
                secondVector = new Vector3D(secondVector.X * -1, secondVector.Y, secondVector.Z);
            }

            // The pair is swapped for trends between 90° and 270° so that the order of the results
            // stays consistent for callers.
            if (((TrendPlunge)p).TrendBearing > TrendBearing.ANGLE_90 &&
                ((TrendPlunge)p).TrendBearing < TrendBearing.ANGLE_270)
            {
                return (secondVector, firstVector);
            }

            return (firstVector, secondVector);
        }

        /// <summary>
        /// Draws the critical region where sliding is possible.
        /// </summary>
        /// <param name="context">The rendering context.</param>
        /// <param name="paintToUse">The paint to use for drawing.</param>
        private void DrawCriticalRegion(SKRenderContext context, SKPaint paintToUse)
        {
            // If friction angle >= dip, no sliding is possible
            if (frictionAngle >= slopeDip) return;

            // Handle pole mode differently from dip mode
            if (context.vectorMode == eVectorMode.Pole)
            {
                DrawCriticalRegionPole(context, paintToUse);
            }
            else // Dip mode
            {
                DrawCriticalRegionDip(context, paintToUse);
            }
        }

        /// <summary>
        /// Draws the critical region in pole mode.
        /// </summary>
        /// <param name="context">The rendering context.</param>
        /// <param name="paintToUse">The paint to use for drawing.</param>
        private void DrawCriticalRegionPole(SKRenderContext context, SKPaint paintToUse)
        {
            var plane = new Plane(new DipDipDirection(slopeDip, slopeDipDirection));
            var stepSize = criticalRegionStepSize;

            // A pole with a near-zero plunge means the slope plane is vertical. Its curves then
            // run around the primitive circle, and the great-circle sampling is not used.
            bool isFlat = Math.Abs(plane.GetPoleBearing().Plunge) < 0.001;

            // Calculate the left and right lateral limits
            var leftTrendBearing = new TrendBearing(slopeDipDirection);
            var leftLateralLimit = leftTrendBearing - new TrendBearing(lateralLimit);
            // The reference plane is built by rotating the limit trend by a further 90° and using
            // it as a horizontal pole.
            var rightLateralLimit = leftLateralLimit - TrendBearing.ANGLE_90;

            // Calculate the daylight on the left lateral limit
            var testPoleVertex = plane.GetIntersectionBearing(new Plane(new TrendPlunge(rightLateralLimit, PlungeBearing.ANGLE_0)));

            // If the lateral limit daylights above the friction angle, the critical zone is bounded by the lateral limits
            if (showLateralLimits && testPoleVertex.HasValue && testPoleVertex.Value.Plunge > frictionAngle)
            {
                // The critical zone is bounded by the lateral limits
                TrendPlunge start, end;

                if (isFlat)
                {
                    // Special case of a vertical plane, the lateral limits will follow the path around the edge of the stereonet.
                    var startTrend = new TrendBearing(slopeDipDirection - lateralLimit + Math.PI);
                    var endTrend = new TrendBearing(slopeDipDirection + lateralLimit + Math.PI);
                    start = new TrendPlunge(new TrendBearing(startTrend.Angle), PlungeBearing.ANGLE_0);
                    end = new TrendPlunge(new TrendBearing(endTrend.Angle), PlungeBearing.ANGLE_0);
                }
                else
                {
                    // Get intersections of the plane with the left and right lateral limits
                    var startIntersection = plane.GetIntersectionBearing(new Plane(new TrendPlunge(slopeDipDirection - lateralLimit + (Math.PI / 2), 0)));
                    var endIntersection = plane.GetIntersectionBearing(new Plane(new TrendPlunge(slopeDipDirection + lateralLimit + (Math.PI / 2), 0)));
                    // map to into the daylight envelope coordinates
                    start = DipsStereonet.Drawing.PlaneDrawing.GetDaylightEnvelopeSphericalPoint(startIntersection.Value);
                    end = DipsStereonet.Drawing.PlaneDrawing.GetDaylightEnvelopeSphericalPoint(endIntersection.Value);
                }

                var vertex = start; //test point from the daylight of the lateral limit

                // Friction cone points on the lateral limits
                var p1 = new TrendPlunge(slopeDipDirection - lateralLimit + Math.PI, (Math.PI / 2) - frictionAngle);
                var v1 = context.projectionFunction.Invoke(vertex);
                var v2 = context.projectionFunction.Invoke(p1);
                var p2 = new TrendPlunge(slopeDipDirection + lateralLimit + Math.PI, (Math.PI / 2) - frictionAngle);
                var v3 = context.projectionFunction.Invoke(end);
                var v4 = context.projectionFunction.Invoke(p2);

                var path = new SKPath();

                // Start at the daylight point
                path.MoveTo(v1.ToSKPoint());
                // Go to the negative end vertex;
                path.LineTo(v2.ToSKPoint());
                // Move to the friction circle
                var frictionCone = new VerticalCenterCone(frictionAngle);

                // Create a dip vector to traverse across
                var startDipVector = p1;
                var center = frictionCone.Center;

                // The swept angle equals the angular width between the limits, about
                // 2·lateralLimit.
                var angleDiff = p2.TrendBearing - p1.TrendBearing;

                // MoveTo starts a new subpath, so the segment to v2 stays an open stub and is not
                // part of the closed fill.
                path.MoveTo(context.projectionFunction.Invoke(TrendPlunge.GetRotatedTrendPlunge(center, 0, startDipVector)).ToSKPoint());

                // A curve following circle from the center of the friction circle to the upper limit.
                for (double t = 0; t < 1; t += stepSize)
                    path.LineTo(context.projectionFunction.Invoke(TrendPlunge.GetRotatedTrendPlunge(
                        center,
                        t * angleDiff.Angle,
                        startDipVector)).ToSKPoint());

                // This should be the same as start and end.
                path.LineTo(v4.ToSKPoint());
                path.LineTo(v3.ToSKPoint());

                if (isFlat)
                {
                    // If the plane is flat, we need to draw the critical region in a special way
                    // Draw the arc from the end of the second limit to the start of the first limit
                    DrawArcAlongEdge(path, context, end.Trend, start.Trend, stepSize);
                }
                else
                {
                    // Draw the curved portion of the critical region between the two lateral limits.
                    var leftLimitBearing = new TrendBearing(slopeDipDirection - lateralLimit - (Math.PI / 2));
                    var rightLimitBearing = new TrendBearing(slopeDipDirection + lateralLimit - (Math.PI / 2));
                    var planefunc = DipsStereonet.Drawing.PlaneDrawing.GetGreatCircleSphericalPointSegment(plane, leftLimitBearing.Angle, rightLimitBearing.Angle);
                    // Draw the arc
                    for (double d = 1; d > 0; d -= stepSize)
                    {
                        var point = DipsStereonet.Drawing.PlaneDrawing.GetDaylightEnvelopeSphericalPoint(planefunc(d));
                        path.LineTo(context.projectionFunction.Invoke(point).ToSKPoint());
                    }
                }

                path.Close();

                // Draw the critical region
                context.canvas.DrawPath(path, paintToUse);
            }
            // Plane is inclined
            else
            {
                var vectors = PlaneConeIntersection(plane, (Math.PI / 2) - frictionAngle);
                // Handle the intersection
                var int1 = TrendPlunge.EnsureBearingValidRange(new TrendPlunge(vectors.Item1), false);
                var int2 = TrendPlunge.EnsureBearingValidRange(new TrendPlunge(vectors.Item2), false);
                var show1 = DipsStereonet.Drawing.PlaneDrawing.GetDaylightEnvelopeSphericalPoint(int1);
                var show2 = DipsStereonet.Drawing.PlaneDrawing.GetDaylightEnvelopeSphericalPoint(int2);

                var path = new SKPath();

                // Get the start and end bearings for the daylight envelope

                var startTrend = show1.Trend;
                var endTrend = show2.Trend;

                // Use the global slopeDipDirection to determine the centerline
                var centerTrend = slopeDipDirection + Math.PI;
                // The critical zone faces away from the slope dip direction in pole space, so the
                // arc is centred on dip direction + π.
                var equivalentCenter = new TrendBearing(centerTrend).EquivalentAngle;

                // Draw the daylight envelope from intersection 1 to intersection 2
                if (isFlat)
                {
                    var trend1 = new TrendPlunge(new TrendBearing(startTrend), PlungeBearing.ANGLE_0);
                    path.MoveTo(context.projectionFunction.Invoke(trend1).ToSKPoint());

                    // Calculate the directed angular difference to correctly determine the direction of travel
                    var diff = CalculateDirectedAngularDiff(startTrend, endTrend, equivalentCenter);

                    // Truncation means a very small diff gives 0 steps and only the start point is
                    // drawn.
                    var steps = (int)(System.Math.Abs(diff) / (stepSize * 2 * System.Math.PI));
                    for (int i = 1; i <= steps; i++)
                    {
                        var t = (double)i / steps;
                        var trend = new TrendPlunge(new TrendBearing(new TrendBearing(startTrend + t * diff).EquivalentAngle), PlungeBearing.ANGLE_0);
                        path.LineTo(context.projectionFunction.Invoke(trend).ToSKPoint());
                    }
                }
                else
                {
                    // Draw the great circle
                    var planefunc = DipsStereonet.Drawing.PlaneDrawing.GetGreatCircleCurveSection(plane, int1.Plunge);
                    var daylightfunc = new Func<double, TrendPlunge>((d) => DipsStereonet.Drawing.PlaneDrawing.GetDaylightEnvelopeSphericalPoint(planefunc(d)));
                    path.MoveTo(context.projectionFunction.Invoke(daylightfunc(1)).ToSKPoint());
                    for (double d = 1; d > 0; d -= stepSize)
                    {
                        path.LineTo(context.projectionFunction.Invoke(daylightfunc(d)).ToSKPoint());
                    }
                }

                // Draw the friction cone from the lower intersections to the upper intersections
                var coneAngle = (Math.PI / 2) - frictionAngle;
                if (isFlat)
                {
                    // Calculate the directed angular difference from END to START to ensure we traverse the correct arc
                    var reverseDiff = -CalculateDirectedAngularDiff(startTrend, endTrend, equivalentCenter);

                    var steps = (int)(Math.Abs(reverseDiff) / (stepSize * 2 * Math.PI));
                    for (int i = 1; i <= steps; i++)
                    {
                        var t = (double)i / steps;
                        var trend = new TrendPlunge(new TrendBearing(new TrendBearing(endTrend + t * reverseDiff).EquivalentAngle), new PlungeBearing(coneAngle));
                        path.LineTo(context.projectionFunction.Invoke(trend).ToSKPoint());
                    }
                }
                else
                {
                    // Draw the friction cone arc between the intersections
                    DrawFrictionConeArc(path, context, show1.TrendBearing.Angle, show2.TrendBearing.Angle, coneAngle, stepSize);
                }
                path.Close();

                // Draw the critical region
                context.canvas.DrawPath(path, paintToUse);
            }
        }


        /// <summary>
        /// Draws the critical region in dip mode.
        /// </summary>
        /// <param name="context">The rendering context.</param>
        /// <param name="paintToUse">The paint to use for drawing.</param>
        private void DrawCriticalRegionDip(SKRenderContext context, SKPaint paintToUse)
        {
            var plane = new Plane(new DipDipDirection(slopeDip, slopeDipDirection));
            var stepSize = criticalRegionStepSize;

            // Calculate the left and right lateral limits
            var leftTrendBearing = new TrendBearing(slopeDipDirection);
            var leftLateralLimit = leftTrendBearing - new TrendBearing(lateralLimit);
            var rightLateralLimit = leftLateralLimit - TrendBearing.ANGLE_90;

            // Calculate the daylight on the left lateral limit
            var testPoleVertex = plane.GetIntersectionBearing(new Plane(new TrendPlunge(rightLateralLimit, PlungeBearing.ANGLE_0)));

            // If the lateral limit daylights above the friction angle, the critical zone is bounded by the lateral limits
            if (showLateralLimits && testPoleVertex.HasValue && testPoleVertex.Value.Plunge > frictionAngle)
            {
                var path = new SKPath();

                //Add the bounds of the conning poles cone
                //Use the vertex tip loop path from old dips
                var plungedipcone = new VerticalCenterCone(frictionAngle);
                var vertexStart = new TrendPlunge(leftLateralLimit, new PlungeBearing(frictionAngle));
                var center = plungedipcone.Center;
                // The cone sweep covers the full ±lateralLimit fan starting from the left limit.
                var dipAngleDist = lateralLimit * 2;
                path.MoveTo(context.projectionFunction.Invoke(TrendPlunge.GetRotatedTrendPlunge(center, 0, vertexStart)).ToSKPoint());
                for (double t = 0; t < 1; t += stepSize)
                    path.LineTo(context.projectionFunction.Invoke(TrendPlunge.GetRotatedTrendPlunge(
                         center,
                         t * dipAngleDist,
                         vertexStart)).ToSKPoint());
                // Ensure the loop is closed.
                // NOTE: The friction cone is specifically oriented in that slopedipdirection - pi/2 and the point always starts at the intersection of the lateralLimit.
                path.LineTo(context.projectionFunction.Invoke(TrendPlunge.GetRotatedTrendPlunge(center, dipAngleDist, vertexStart)).ToSKPoint());

                // The curve from old dips for the daylight envelope now needs path to draw into
                var testPoleVertexArc = DipsStereonet.Drawing.PlaneDrawing.GetGreatCircleCurveSection(plane, testPoleVertex.Value.Plunge);
                // The great circle is walked from 1 to 0 to return toward the cone start; the
                // explicit point at 0 catches the endpoint, which the loop can skip because of
                // floating-point steps.
                for (var v = 1.0; v > 0; v -= stepSize)
                {
                    var greatCirclePoint = context.projectionFunction.Invoke(testPoleVertexArc(v));
                    path.LineTo(greatCirclePoint.ToSKPoint());
                }
                path.LineTo(context.projectionFunction.Invoke(testPoleVertexArc(0)).ToSKPoint());
                path.Close();
                context.canvas.DrawPath(path, paintToUse);
            }
            // Plane is inclined
            else
            {
                bool isFlat = Math.Abs(plane.GetPoleBearing().Plunge) < 0.001;

                var vectors = PlaneConeIntersection(plane, (Math.PI / 2) - frictionAngle);
                // Handle the intersection
                var int1 = TrendPlunge.EnsureBearingValidRange(new TrendPlunge(vectors.Item1), false);
                var int2 = TrendPlunge.EnsureBearingValidRange(new TrendPlunge(vectors.Item2), false);

                var path = new SKPath();

                if (isFlat)
                {
                    // Capture variables so we can build from the line of intersection up to vertical using the edges of the plane.
                    double p1 = int1.Trend;
                    double p2 = int2.Trend;
                    double p3 = frictionAngle;

                    // For a vertical slope the zone is bounded by vertical trend lines at each
                    // intersection, running from the centre (plunge 90°) down to plunge φ.
                    TrendPlunge first = new TrendPlunge(new TrendBearing(p1), new PlungeBearing(Math.PI / 2));
                    path.MoveTo(context.projectionFunction.Invoke(first).ToSKPoint());
                    TrendPlunge middle = new TrendPlunge(new TrendBearing(p1), new PlungeBearing(p3));
                    path.LineTo(context.projectionFunction.Invoke(middle).ToSKPoint());

                    var diff = CalculateDirectedAngularDiff(p1, p2, slopeDipDirection);

                    var steps = (int)(System.Math.Abs(diff) / (stepSize * 2 * System.Math.PI));
                    for (int i = 1; i <= steps; i++)
                    {
                        var t = (double)i / steps;
                        var trend = new TrendPlunge(new TrendBearing(new TrendBearing(p1 + t * diff).EquivalentAngle), new PlungeBearing(p3));
                        path.LineTo(context.projectionFunction.Invoke(trend).ToSKPoint());
                    }

                    TrendPlunge last = new TrendPlunge(new TrendBearing(p2), new PlungeBearing(Math.PI / 2));
                    path.LineTo(context.projectionFunction.Invoke(last).ToSKPoint());
                }
                else
                {
                    var planefunc = DipsStereonet.Drawing.PlaneDrawing.GetGreatCircleCurveSection(plane, int1.Plunge);
                    path.MoveTo(context.projectionFunction.Invoke(planefunc(0)).ToSKPoint());
                    for (var v = 0.0; v < 1; v += stepSize)
                    {
                        var greatCirclePoint = context.projectionFunction.Invoke(planefunc(v));
                        path.LineTo(greatCirclePoint.ToSKPoint());
                    }
                    // Adds the final endpoint, because floating-point stepping stops short of 1.
                    path.LineTo(context.projectionFunction.Invoke(planefunc(1)).ToSKPoint());

                    // Draw the friction cone arc back between the intersections
                    DrawFrictionConeArc(path, context, int1.TrendBearing.Angle, int2.TrendBearing.Angle, frictionAngle, stepSize, true);
                }

                // Close and display the critical region
                path.Close();
                context.canvas.DrawPath(path, paintToUse);
            }
        }
    }
}
