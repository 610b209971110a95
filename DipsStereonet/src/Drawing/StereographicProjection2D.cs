/*
 * Converts between trend/plunge directions and 2D plot coordinates, for equal-angle and equal-area
 * nets. The radius r is 0 at plunge 90 degrees and 1 at plunge 0. Trend 0 lies along +Y and trend
 * 90 along +X. Upper-hemisphere plots add 180 degrees to the trend before projecting and after
 * inverting.
 */
using System;
using DipsData.BearingData;
namespace DipsStereonet.Drawing;

public static class StereographicProjection2D
{
    public enum eProjectionHemisphere
    {
        UPPER_HEMISPHERE,
        LOWER_HEMISPHERE
    }
    public enum eProjectionMethod
    {
        EQUAL_ANGLE,
        EQUAL_AREA,
    }

    public static Vector2D BearingToLogical(TrendPlunge bearing, eProjectionMethod projectionMethod, eProjectionHemisphere projectionHemisphere)
    {
        TrendPlunge priming = projectionHemisphere == eProjectionHemisphere.LOWER_HEMISPHERE
            ? bearing
            : convertToUpperHemisphereProjection(bearing);
        if (projectionMethod == eProjectionMethod.EQUAL_ANGLE)
        {
            return getEqualAngleProjection(priming);
        }
        else
        {
            return getEqualAreaProjection(priming);
        }
    }

    public static TrendPlunge LogicalToBearing(Vector2D point, eProjectionMethod projectionMethod, eProjectionHemisphere projectionHemisphere)
    {
        TrendPlunge tp;
        if (projectionMethod == eProjectionMethod.EQUAL_ANGLE)
        {
            tp = getEqualAngleProjection(point);
        }
        else
        {
            tp = getEqualAreaProjection(point);
        }
        return projectionHemisphere == eProjectionHemisphere.LOWER_HEMISPHERE ? tp : convertToUpperHemisphereProjection(tp);
    }

    private static Vector2D getEqualAngleProjection(TrendPlunge bearing)
    {
        double r = 0;

        /*
         * Flip the cone (1.57 - plunge / 2), if it's still too big, clip it to 1
         * (Results in pretty plotting)
         */
        var coneOfInterestPlunge = (Math.PI / 2 - bearing.Plunge) / 2;
        if (coneOfInterestPlunge > Math.PI / 2 && coneOfInterestPlunge <= Math.PI / 2)
        {
            r = 1;
        }
        else
        {
            // Equal-angle radius tan((90° − plunge)/2): plunge 90° gives 0, plunge 0 gives tan 45°
            // = 1, and plunge 30° gives about 0.577.
            r = Math.Tan(coneOfInterestPlunge);
        }
        return new Vector2D(r * Math.Sin(bearing.Trend), r * Math.Cos(bearing.Trend));
    }

    private static Vector2D getEqualAreaProjection(TrendPlunge bearing)
    {
        // Equal-area radius √2·cos((90° + plunge)/2): plunge 0 gives √2·cos 45° = 1, and plunge
        // 90° gives 0.
        double r = Math.Sqrt(2) * Math.Cos(((Math.PI / 2 + bearing.Plunge) / 2));
        return new Vector2D(r * Math.Sin(bearing.Trend), r * Math.Cos(bearing.Trend));
    }

    private static TrendPlunge convertToUpperHemisphereProjection(TrendPlunge bearing)
    {
        TrendBearing trend;
        PlungeBearing plunge;
        // Only the trend turns by 180 degrees, and the plunge passes unchanged.
        // EnsureBearingValidRange returns the pair in its valid range.
        TrendPlunge.EnsureBearingValidRange(bearing.TrendBearing + TrendBearing.ANGLE_180, bearing.PlungeBearing,
            out trend, out plunge);
        return new TrendPlunge(trend, plunge);
    }

    private static TrendPlunge getEqualAngleProjection(Vector2D point)
    {
        var r = point.Length();

        // This inverts the equal-angle radius: r = 1 gives plunge 0, and r = 0 gives 90 degrees.
        var plunge = Math.PI / 2 - 2 * Math.Atan(r);
        double angle;
        if (point.Y != 0)
        {
            // Atan2 takes X first, so the angle is measured clockwise from +Y as in the forward
            // projection. For example, (−0.5, 0.5) gives −45 degrees, and the final wrap turns
            // that into 315.
            angle = Math.Atan2(point.X, point.Y);
        }
        else
        {
            if (point.X >= 0)
                angle = Math.PI / 2;
            else
                angle = Math.PI * (1 + 1 / 2.0); //270 deg in radians
        }

        return new TrendPlunge((angle + 2 * Math.PI) % (2 * Math.PI), plunge);
    }

    private static TrendPlunge getEqualAreaProjection(Vector2D point)
    {
        // Dividing by √2 undoes the forward scale, and the clamp keeps Acos defined. Length 1
        // gives r ≈ 0.707 and plunge 0, while length √2 or more gives plunge −90 degrees.
        var r = Math.Min(point.Length() / Math.Sqrt(2), 1);

        // Plunge bearing > 90 degreees is undefined. (Equal are net has >= 45 deg radius
        // pole vector.)
        var plunge = 2 * Math.Acos((r)) - Math.PI / 2;
        double angle;
        if (point.Y != 0)
        {
            angle = Math.Atan2((point).X, (point).Y);
        }
        else
        {
            if (point.X >= 0)
                angle = Math.PI / 2;
            else
                angle = Math.PI * (1 + 1 / 2.0); //270 deg in radians
        }
        return new TrendPlunge((angle + 2 * Math.PI) % (2 * Math.PI), plunge);
    }
}
