/*
 * A cone window around a center bearing that tests both poles and intersection lines against
 * ConeAngle. It passes true as MeasureAngle's flag, where CircularWindow passes false, and its eps
 * defaults to 0.
 */
using DipsData.BearingData;
using DipsData.IntersectionData;

namespace DipsData.FeatureAnalysis
{
    public class Cone : ICone, IPoleWindow, IIntersectionWindow
    {
        public Cone(TrendPlunge center, double coneAngle)
        {
            Center = center;
            ConeAngle = coneAngle;
        }

        public TrendPlunge Center { get; }
        public double ConeAngle { get; }

        public bool IsPoleInside<T>(T pole, double eps = 0) where T : Planar
        {
            return TrendPlunge.MeasureAngle(Center, pole.GetPoleBearing(), true) <= ConeAngle + eps;
        }

        public bool IsIntersectionInside<T>(Intersection<T> intersection, double eps = 0) where T : Planar
        {
            // An intersection is itself a TrendPlunge, so it is measured directly without
            // converting it to a pole bearing.
            return TrendPlunge.MeasureAngle(Center, intersection, true) <= ConeAngle + eps;
        }
    }
}
