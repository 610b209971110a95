/*
 * Builds trend-based curves: an arc at constant plunge between two trends, and the two horizontal
 * end points of a line through opposite trends.
 */
using System;
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;

namespace DipsStereonet.Drawing;

public static class TrendLineDrawing
{
    public static Func<double, TrendPlunge> GetTrendCurveSphericalPoint(TrendBearing trendStart, TrendBearing trendEnd,
        PlungeBearing plunge)
    {
        TrendBearing angleBetween = TrendBearing.MeasureAngle(trendStart, trendEnd);

        // t = 0 gives trendStart and t = 1 gives trendStart plus the measured angle, both at the
        // fixed plunge.
        return (t) => new TrendPlunge(trendStart.Angle + t * angleBetween.Angle, plunge.Angle);
    }

    public static (TrendPlunge, TrendPlunge) GetTrendLineSphericalPoints(TrendBearing trend)
    {
        return (new TrendPlunge(trend, PlungeBearing.ANGLE_0),
            new TrendPlunge(trend + TrendBearing.ANGLE_180, PlungeBearing.ANGLE_0));
    }
}
