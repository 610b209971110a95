using DipsData.BearingData;
using DipsData.IntersectionData;
using System;

namespace DipsData.FeatureAnalysis
{
    /// <summary>
    /// A specialized cone window that is centered at the vertical direction.
    /// This special implementation allows performance boosts due to not having to have 
    /// dot product calculations between center directions and cone orientations.
    /// </summary>
    public class VerticalCenterCone : ICone, IPoleWindow, IIntersectionWindow
    {
        public VerticalCenterCone(double coneAngle)
        {
            ConeAngle = coneAngle;
            Center = new TrendPlunge(0, Math.PI / 2);
        }

        public TrendPlunge Center { get; }
        public double ConeAngle { get; }

        public bool IsPoleInside<T>(T pole, double eps = 0) where T : Planar
        {
            // Inside when the plunge is at least π/2 − ConeAngle. For example, a 30° cone accepts
            // plunges of 60° or more.
            return pole.GetPoleBearing().Plunge + eps >= Math.PI / 2 - ConeAngle;
        }

        public bool IsIntersectionInside<T>(Intersection<T> intersection, double eps = 0) where T : Planar
        {
            return intersection.Plunge + eps >= Math.PI / 2 - ConeAngle;
        }
    }
}
