/*
 * Turns pole windows into outlines of trend/plunge points. Circular windows reuse the cone
 * sampler. Curved windows trace two constant-plunge arcs between the corner trends. Freehand
 * windows join each vertex to the next with a great-circle segment. GetWindowGeneric picks the
 * overload by runtime type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;

namespace DipsStereonet.Drawing;

public static class WindowDrawing
{
    /// <summary>
    /// Gets a circle
    /// </summary>
    /// <param name="window">Circular window to draw</param>
    /// <param name="resolution">Number of points on the circle</param>
    /// <param name="windowCurve">Sampled window outline</param>
    public static void GetWindow(CircularWindow window, int resolution, out IList<TrendPlunge> windowCurve)
    {
        // The window is passed as a cone, so this outline has resolution points and no repeated
        // closing point.
        ConeDrawing.GetCone(window, resolution, out windowCurve, out _);
    }

    public static void GetWindow(CurvedWindow window, int resolution, out IList<TrendPlunge> windowCurve)
    {
        windowCurve = new List<TrendPlunge>((2 * (resolution + 1)));
        double deltaT = 1.0 / (resolution);
        var startingBearing = window.FirstCorner.TrendBearing;
        var endingBearing = window.SecondCorner.TrendBearing;
        // The arc follows the shortest turn from the first corner's trend, so endTrendBearing is
        // the start trend plus that shortest angle.
        var angleBetween = TrendBearing.MeasureShortestAngle(startingBearing, endingBearing);
        var endTrendBearing = startingBearing + angleBetween;
        var trendPlungeGetFirst =
            TrendLineDrawing.GetTrendCurveSphericalPoint(startingBearing, endTrendBearing,
                window.FirstCorner.PlungeBearing);
        for (int i = 0; i <= resolution; ++i)
        {
            var trendPlunge = trendPlungeGetFirst(i * deltaT);
            windowCurve.Add(trendPlunge);
        }

        var trendPlungeGetSecond = TrendLineDrawing.GetTrendCurveSphericalPoint(startingBearing, endTrendBearing,
            window.SecondCorner.PlungeBearing);
        // The return arc walks back along the second corner's plunge from t = (resolution −
        // 1)/resolution, so its t = 1 point is not added. With the closing point, the list ends
        // with 2·(resolution + 1) entries.
        for (int i = resolution - 1; i >= 0; --i)
        {
            var trendPlunge = trendPlungeGetSecond(i * deltaT);
            windowCurve.Add(trendPlunge);
        }

        //// Close the circle
        if (windowCurve.Count > 0)
        {
            windowCurve.Add(windowCurve[0]);
        }
    }

    public static void GetWindow(FreehandWindow window, int resolution, out IList<TrendPlunge> windowCurve)
    {
        windowCurve = new List<TrendPlunge>();
        for (int i = 0; i < window.Polygon.Count; ++i)
        {
            var currentPoint = window.Polygon[i];
            // The modulo joins the last vertex back to the first. Each segment includes both of
            // its end points, so shared vertices appear twice.
            var nextPoint = window.Polygon[(i + 1) % window.Polygon.Count];
            ((List<TrendPlunge>)windowCurve).AddRange(GetFreehandLineSegment(currentPoint, nextPoint, resolution));
        }

        //// Close the loop if there is actually a shape present
        if (windowCurve.Count > 0)
        {
            windowCurve.Add(windowCurve[0]);
        }
    }

    public static IList<TrendPlunge> GetFreehandLineSegment(TrendPlunge current, TrendPlunge next, int resolution)
    {
        List<TrendPlunge> ret = new List<TrendPlunge>();
        var angle = TrendBearing.MeasureShortestAngle(current.TrendBearing, next.TrendBearing);
        // Two points with the same trend give no segment points, whatever their plunges.
        if (angle == TrendBearing.ANGLE_0) return ret;
        var pathFunc = PlaneDrawing.GetGreatCircleSphericalPointSegment(current, next);
        // The number of steps scales with the trend difference as a share of a full turn. For
        // example, resolution 72 and a 90-degree difference give 18 steps, so 19 points.
        var numTrendPlungePlotPoints = (int)Math.Ceiling(resolution * Math.Abs(angle.Angle) / (Math.PI * 2));

        double deltaT = 1.0 / (numTrendPlungePlotPoints);
        for (int i = 0; i <= numTrendPlungePlotPoints; ++i)
        {
            ret.Add(pathFunc(i * deltaT));
        }


        return ret;
    }

    public static void GetWindowGeneric(IPoleWindow window, int resolution, out IList<TrendPlunge> windowCurve)
    {
        if (window is CurvedWindow cw)
        {
            GetWindow(cw, resolution, out windowCurve);
        }
        else if (window is CircularWindow circ)
        {
            GetWindow(circ, resolution, out windowCurve);
        }
        else if (window is FreehandWindow fw)
        {
            GetWindow(fw, resolution, out windowCurve);
        }
        else
        {
            // Any other window type gives an empty outline.
            windowCurve = Array.Empty<TrendPlunge>();
        }
    }
}
