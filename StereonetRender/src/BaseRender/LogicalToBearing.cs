/*
 * Maps 2D logical stereonet coordinates to trend/plunge bearings and back for the projection
 * method and hemisphere fixed at construction, delegating both directions to
 * StereographicProjection2D. Points inside the unit circle convert directly. Points outside it are
 * mirrored back inside, and the bearing is returned with its plunge negated.
 */
using DipsData.BearingData;
using DipsStereonet;
using DipsStereonet.Drawing;
using System;

namespace StereonetRender.BaseRender
{
    // Class to establish relationship between Transform of 2D projection which is the StereonetProjector and 
    // its relationship with a StereonetFrame

    public class LogicalToBearing : ICoordinateFrame<Vector2D, TrendPlunge>
    {
        private readonly StereographicProjection2D.eProjectionMethod projMethod;
        private readonly StereographicProjection2D.eProjectionHemisphere projHemi =
            StereographicProjection2D.eProjectionHemisphere.LOWER_HEMISPHERE;

        public LogicalToBearing(StereographicProjection2D.eProjectionMethod projectionMethod,
            StereographicProjection2D.eProjectionHemisphere projectionHemisphere)
        {
            projMethod = projectionMethod;
            projHemi = projectionHemisphere;
        }

        public TrendPlunge T1ToT2(Vector2D value)
        {
            var valueLength = value.Length();
            if (valueLength > 1.0)
            {
                var unitVector = value.Normalize();
                if (valueLength > 1.5)
                    value = 1.5 * unitVector;  // Clip now that we have "captured" the direction.

                // Reflects across the unit circle along the same direction, so a point at distance
                // d lands at 2 - d. For example, 1.2 maps to 0.8, and 2.0 is clipped to 1.5 and
                // maps to 0.5.
                var reflectedValue = (2.0 * unitVector - value);
                var tp = StereographicProjection2D.LogicalToBearing(reflectedValue, projMethod, projHemi);
                return new TrendPlunge(tp.TrendBearing, -1 * tp.PlungeBearing);
            }
            else
                return StereographicProjection2D.LogicalToBearing(value, projMethod, projHemi);
        }

        public Vector2D T2ToT1(TrendPlunge value)
        {
            return StereographicProjection2D.BearingToLogical(value, projMethod, projHemi);
        }
    }
}
