using System;
using System.Collections.Generic;
using System.Linq;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;

namespace DipsStereonet.Drawing;

public static class PlaneDrawing
{
    /// <summary>
    /// Gets a continuous function that produces angular plunge and trend of the great circle
    /// </summary>
    /// <param name="plane">Plane measurment (strike right dip) metaphor</param>
    /// <returns>Spherical function parameterized by t (0, 1) (0 deg to 180 deg) </returns>
    public static Func<double, TrendPlunge> GetGreatCircleSphericalPoint(Planar plane)
    {
        var strikeRightDip = plane.GetStrikeRightDipBearing();
        /*
         * Start at the strike (zero plunge) at t = 0
         * Rotate about the pole of the plane
         * PI radians will move plane around
         */
        TrendPlunge startingPoint = new TrendPlunge(strikeRightDip.StrikeR, 0);
        TrendPlunge rotationAxis = plane.GetPoleBearing();

        // t = 1 gives a half turn, which carries the strike point to the opposite strike and
        // covers the full trace of the plane.
        return (t) =>
            TrendPlunge.GetRotatedTrendPlunge(rotationAxis, t * Math.PI, startingPoint);
    }

    /// <summary>
    /// Gets a continuous function that produces angular plunge and trend of great circle at between the start
    /// and end trends
    /// </summary>
    /// <param name="plane">Planar measurement</param>
    /// <param name="trendStart">What great circle trend to start the edge at</param>
    /// <param name="trendEnd">What great circle trend to end the edge at</param>
    /// <returns>Spherical function parameterized by t (0, 1) </returns>
    public static Func<double, TrendPlunge> GetGreatCircleSphericalPointSegment(Planar plane,
        double trendStart, double trendEnd)
    {
        /*
         * Intersect the plane with the vertical planes whose poles lie at the start and end trends,
         * then rotate about the pole of the plane from the first intersection to the second
         */
        TrendPlunge startingPoint =
            plane.GetIntersectionBearing(new Plane(new TrendPlunge(trendStart, 0)))!.Value;
        TrendPlunge endingPoint =
            plane.GetIntersectionBearing(new Plane(new TrendPlunge(trendEnd, 0)))!.Value;
        TrendPlunge rotationAxis = plane.GetPoleBearing();

        Vector3D startVector = startingPoint.GetVector3D();
        // Both ends are projected into the plane normal to the pole so that the measured angle is
        // the rotation about that pole.
        startVector = startVector - startVector.Dot(rotationAxis.GetVector3D()) * rotationAxis.GetVector3D();

        Vector3D endVector = endingPoint.GetVector3D();
        endVector = endVector - endVector.Dot(rotationAxis.GetVector3D()) * rotationAxis.GetVector3D();

        // MeasureAngle gives no sign, so the rotation always follows the pole's positive sense;
        // the caller has to order the two trends to match.
        double rotationDistance = Vector3D.MeasureAngle(endVector, startVector);
        return (t) =>
            TrendPlunge.GetRotatedTrendPlunge(rotationAxis, t * rotationDistance, startingPoint);
    }

    public static Func<double, TrendPlunge> GetGreatCircleSphericalPointSegment(TrendPlunge plane1, TrendPlunge plane2)
    {
        var start = plane1.GetVector3D();
        var end = plane2.GetVector3D();
        // The rotation axis is the normal to both end directions. Identical or opposite ends make
        // it zero, and the axis is then undefined.
        var norm = start.Cross(end);
        var rotationDistance = Vector3D.MeasureAngle(start, end);
        return (t) =>
            TrendPlunge.GetRotatedTrendPlunge(TrendPlunge.GetTrendPlungeFromVector3D(norm), t * rotationDistance, plane1);
    }

    /// <summary>
    /// Gets a continuous curve with the given plunge intersection. The return function
    /// parameterizes from (-theta to theta). The curve is parameterized so that positive y is facing up.
    /// </summary>
    /// <param name="plane">The planar feature to measure</param>
    /// <param name="intersectionPlunge">The plunge to intersect the great circle at</param>
    public static Func<double, TrendPlunge> GetGreatCircleCurveSection(Planar plane, double intersectionPlunge)
    {
        // Angle along the trace, from the strike, at which the plane reaches the given plunge.
        // Example: a 60 deg dip cut at 30 deg gives asin(0.5/0.5) = 90 deg. When the plane dips
        // less than the cut plunge the ratio exceeds 1 and the result is NaN.
        var start = Math.Asin(Math.Sin(intersectionPlunge) / Math.Cos(plane.Plunge));
        var strikeRightDip = plane.GetStrikeRightDipBearing();
        TrendPlunge startingPoint = new TrendPlunge(strikeRightDip.StrikeR, 0);
        TrendPlunge rotationAxis = plane.GetPoleBearing();

        startingPoint = TrendPlunge.GetRotatedTrendPlunge(rotationAxis, start, startingPoint);

        // Covers the stretch between the two crossings of the plunge, which are start and PI -
        // start along the trace.
        return (t) =>
            TrendPlunge.GetRotatedTrendPlunge(rotationAxis, t * (Math.PI - start * 2), startingPoint);
    }

    public static Func<double, TrendPlunge> GetGreatCircleCurveSectionLower(Planar plane, double intersectionPlunge)
    {
        var start = Math.Asin(Math.Sin(intersectionPlunge) / Math.Cos(plane.Plunge));
        var strikeRightDip = plane.GetStrikeRightDipBearing();
        TrendPlunge startingPoint = new TrendPlunge(strikeRightDip.StrikeR, 0);
        TrendPlunge rotationAxis = plane.GetPoleBearing();

        startingPoint = TrendPlunge.GetRotatedTrendPlunge(rotationAxis, start, startingPoint);

        // Runs backward from the first crossing to the strike at t = 1.
        return (t) => TrendPlunge.GetRotatedTrendPlunge(rotationAxis, t * -start, startingPoint);
    }

    public static Func<double, TrendPlunge> GetGreatCircleCurveSectionUpper(Planar plane, double intersectionPlunge)
    {
        var start = Math.Asin(Math.Sin(intersectionPlunge) / Math.Cos(plane.Plunge));
        var strikeRightDip = plane.GetStrikeRightDipBearing();
        TrendPlunge startingPoint = new TrendPlunge(strikeRightDip.StrikeR, 0);
        TrendPlunge rotationAxis = plane.GetPoleBearing();

        // Starts at the second crossing and runs forward to the opposite strike at t = 1.
        startingPoint = TrendPlunge.GetRotatedTrendPlunge(rotationAxis, Math.PI - start, startingPoint);

        return (t) => TrendPlunge.GetRotatedTrendPlunge(rotationAxis, t * start, startingPoint);
    }

    /// <summary>
    /// Gets a continuous function that takes an angle t and produces the daylight envelope curve point associated with the great circle function at that t
    /// </summary>
    /// <param name="plane">Plane guaranteed to be unique</param>
    /// <returns>Spherical function parameterized by t (0, 1) (0 deg to 180 deg) </returns>
    public static Func<double, TrendPlunge> GetDaylightEnvelopeSphericalPoint(Planar plane)
    {
        return (t) => GetDaylightEnvelopeSphericalPoint(GetGreatCircleSphericalPoint(plane)(t));
    }

    /// <summary>
    /// Gets a daylight overlay spherical point from the given great circle spherical point
    /// </summary>
    /// <param name="ptOnGreatCircle">A great circle spherical point</param>
    /// <returns>Daylight overlay spherical point</returns>
    public static TrendPlunge GetDaylightEnvelopeSphericalPoint(TrendPlunge ptOnGreatCircle)
    {
        // Reverses the trend and takes the complementary plunge.
        return new TrendPlunge(ptOnGreatCircle.Trend + Math.PI, Math.PI / 2 - ptOnGreatCircle.Plunge);
    }

    /// <summary>
    /// Gets the plane's three marker ticks, each from its start to its end: one inward from the
    /// primitive (plunge 0) at each strike end, and one from the dip point further down the dip
    /// direction, each 5 degrees long, so they keep their angular size whatever the plot scale.
    /// With a dip near 90 degrees the dip tick's end plunge goes past vertical.
    /// </summary>
    /// <param name="plane">Planar measurement</param>
    public static IList<(TrendPlunge, TrendPlunge)> GetMarkerTicks(Planar plane)
    {
        var markerLen = 5 * Math.PI / 180.0;
        var strikeR = plane.GetStrikeRightDipBearing().StrikeR;
        var strikeL = plane.GetStrikeLeftDipBearing().StrikeL;
        var dip = plane.GetDipDipDirectionBearing();
        return new List<(TrendPlunge, TrendPlunge)>
        {
            (new TrendPlunge(strikeR, 0), new TrendPlunge(strikeR, markerLen)),
            (new TrendPlunge(strikeL, 0), new TrendPlunge(strikeL, markerLen)),
            (new TrendPlunge(dip.DipDirection, dip.Dip), new TrendPlunge(dip.DipDirection, dip.Dip + markerLen)),
        };
    }

    /// <summary>
    /// Samples a great plane curve and gets the pole of the plane
    /// </summary>
    /// <param name="greatPlaneCurve">Sampled great plane curve</param>
    /// <param name="pole">Pole of the plane</param>
    public static void GetGreatPlane(Planar plane, int resolution, out IList<TrendPlunge> greatPlaneCurve,
        out TrendPlunge pole)
    {
        // There are resolution + 1 samples so that both ends of the half circle are included.
        greatPlaneCurve = new List<TrendPlunge>(resolution + 1);
        double deltaT = 1.0 / (resolution);
        var startTrendPlunge = GetGreatCircleSphericalPoint(plane);
        for (int i = 0; i <= resolution; ++i)
        {
            var trendPlunge = startTrendPlunge(i * deltaT);
            greatPlaneCurve.Add(trendPlunge);
        }

        pole = plane.GetPoleBearing();
    }

    public static void GetGreatPlane(Planar plane, int resolution, out IList<TrendPlunge> greatPlaneCurve,
        out IList<TrendPlunge> daylightEnvelopeCurve,
        out TrendPlunge pole)
    {
        greatPlaneCurve = new List<TrendPlunge>(resolution + 1);
        daylightEnvelopeCurve = new List<TrendPlunge>(resolution + 1);
        double deltaT = 1.0 / (resolution);
        var startTrendPlunge = GetGreatCircleSphericalPoint(plane);
        for (int i = 0; i <= resolution; ++i)
        {
            var trendPlunge = startTrendPlunge(i * deltaT);
            greatPlaneCurve.Add(trendPlunge);
            daylightEnvelopeCurve.Add(GetDaylightEnvelopeSphericalPoint(trendPlunge));
        }

        pole = plane.GetPoleBearing();
    }

    /// <summary>
    /// Gets the pitch/trend lines for a great circle
    /// </summary>
    /// <param name="plane">Planar axis</param>
    /// <param name="resolution">How many pitch lines should the great circle have</param>
    /// <returns>Pitch lines</returns>
    public static IList<(TrendPlunge, TrendPlunge)> GetPitchGridTrendLines(Planar plane, int resolution)
    {
        List<(TrendPlunge, TrendPlunge)> ret = new List<(TrendPlunge, TrendPlunge)>(resolution + 1);
        double deltaT = 1.0 / (resolution);
        var startTrendPlunge = GetGreatCircleSphericalPoint(plane);
        for (int i = 0; i <= resolution; ++i)
        {
            var trendPlunge = startTrendPlunge(i * deltaT);
            ret.Add(GetPitchTrendLineSphericalPoints(trendPlunge));
        }

        return ret;
    }

    /// <summary>
    /// Gets pitch line data from a point
    /// </summary>
    /// <param name="start">The starting trend/plunge</param>
    public static (TrendPlunge, TrendPlunge) GetPitchTrendLineSphericalPoints(TrendPlunge start)
    {
        // The second point keeps the same trend at zero plunge, so each pitch line reaches the
        // rim.
        return (start, new TrendPlunge(start.TrendBearing, PlungeBearing.ANGLE_0));
    }
}
