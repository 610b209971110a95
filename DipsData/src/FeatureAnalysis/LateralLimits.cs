using DipsData.BearingData;
using DipsData.IntersectionData;

namespace DipsData.FeatureAnalysis
{
    public class LateralLimits : IPoleWindow, IIntersectionWindow
    {
        /// <summary>
        /// Both bounds are stored as TrendBearing values.
        /// </summary>
        public LateralLimits(double trend1, double trend2)
        {
            Trend1 = new TrendBearing(trend1);
            Trend2 = new TrendBearing(trend2);
        }

        public TrendBearing Trend1 { get; }
        public TrendBearing Trend2 { get; }

        /// <summary>
        /// True if the pole is inside the admissible region, false otherwise.
        /// </summary>
        /// <typeparam name="T">The type of the pole.</typeparam>
        /// <param name="pole">The pole.</param>
        /// <param name="eps">The epsilon threshold, defaults to no epsilon (0.0)</param>
        /// <returns>True if the pole is inside the admissible region, false otherwise.</returns>
        public bool IsPoleInside<T>(T pole, double eps = 0.0) where T : Planar
        {
            // Only the trend of the pole is tested; plunge is ignored. eps is not used.
            return TrendBearing.IsTrendBetween(pole.GetPoleBearing().TrendBearing, Trend1, Trend2);
        }

        /// <summary>
        /// True if the intersection is inside the admissible region, false otherwise.
        /// </summary>
        /// <typeparam name="T">The type of the pole.</typeparam>
        /// <param name="intersection">The intersection object.</param>
        /// <param name="eps">The epsilon threshold, defaults to no epsilon (0.0)</param>
        /// <returns>True if the pole is inside the admissible region, false otherwise.</returns>
        public bool IsIntersectionInside<T>(Intersection<T> intersection, double eps = 0.0) where T : Planar
        {
            // Only the trend of the intersection is tested, against the same two bounds.
            return TrendBearing.IsTrendBetween(intersection.TrendBearing, Trend1, Trend2);
        }
    }
}
