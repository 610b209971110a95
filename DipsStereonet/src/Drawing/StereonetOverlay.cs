/*
 * Builds reference overlays about an axis: numTrends planes spaced evenly by rotation, and
 * numPlunges + 1 cones centred on the axis with angles from 0 to 90 degrees.
 */
using System.Collections.Generic;
using DipsData.FeatureAnalysis;
using DipsData.BearingData;

namespace DipsStereonet.Drawing;

public static class StereonetOverlay
{
    public static void GetStereonetOverlayObjects(int numTrends, int numPlunges, TrendPlunge axisOrientation,
        out IList<Plane> trends,
        out IList<Cone> plunges)
    {
        /*
         * Create reference frame aligned with the axis
         */
        var intermediate = axisOrientation.GetVector3D();

        // This is the horizontal direction 90 degrees clockwise in trend from the axis, and its
        // vector is the rotation axis for the planes.
        var right = new TrendPlunge(axisOrientation.TrendBearing + TrendBearing.ANGLE_90, PlungeBearing.ANGLE_0);
        var down = right.GetVector3D();

        trends = new List<Plane>(numTrends);
        var deltaT = Math.PI * 2 / numTrends;
        for (int i = 0; i < numTrends; ++i)
        {
            var trendAngle =
                Vector3D.Rotate(intermediate, i * deltaT, down);
            // Get a trend-plunge from the given angle
            var localTrend = TrendPlunge.GetTrendPlungeFromVector3D(trendAngle);

            trends.Add(new Plane(localTrend));
        }

        plunges = new List<Cone>(numTrends);
        // With numPlunges 3, deltaAlpha is 30 degrees, and the inclusive loop makes cones of 0,
        // 30, 60 and 90 degrees.
        var deltaAlpha = Math.PI / (2 * numPlunges);//Cone angles run from 0 to 90 degrees
        for (int i = 0; i <= numPlunges; ++i)
        {
            plunges.Add(new Cone(axisOrientation, i * deltaAlpha));

        }
    }
}
