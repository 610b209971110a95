using DipsData.BearingData;
using DipsData.IntersectionData;

namespace DipsData.FeatureAnalysis
{
    public class Plane : Planar, IPoleWindow, IIntersectionWindow
    {
        /// <summary>
        /// The daylight envelope is built from the plane's own pole.
        /// </summary>
        public Plane(TrendPlunge poleBearing) : base(poleBearing) 
        {
            this.DaylightEnvelope = new DaylightEnvelope(poleBearing);
        }

        public Plane(DipDipDirection bearing) : base(bearing) 
        {
            DaylightEnvelope = new DaylightEnvelope(GetPoleBearing());
        }

        public Plane(StrikeRightDip bearing) : base(bearing) 
        {
            DaylightEnvelope = new DaylightEnvelope(GetPoleBearing());
        }

        public Plane(StrikeLeftDip bearing) : base(bearing) 
        {
            DaylightEnvelope = new DaylightEnvelope(GetPoleBearing());
        }

        public DaylightEnvelope DaylightEnvelope { get; }

        /// <summary>
        /// True if the pole is inside the admissible region, false otherwise.
        /// </summary>
        /// <typeparam name="T">The type of the pole.</typeparam>
        /// <param name="pole">The pole.</param>
        /// <param name="eps">The epsilon threshold, defaults to no epsilon (0.0)</param>
        /// <returns>True if the pole is inside the admissible region, false otherwise.</returns>
        public bool IsPoleInside<T>(T pole, double eps = 0.0) where T : Planar
        {
            // A pole is inside when it is within 90° of this plane's pole, with eps widening the
            // boundary.
            return GetPoleVector3D().Dot(pole.GetPoleVector3D()) >= -eps;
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
            // The intersection direction is tested against the plane's pole the same way.
            return GetPoleVector3D().Dot(intersection.GetVector3D()) >= -eps;
        }

        public override double GetQuantity(bool weighted)
        {
            // A plane always counts as a single unit, whatever the weighted flag.
            return 1.0;
        }
    }
}
