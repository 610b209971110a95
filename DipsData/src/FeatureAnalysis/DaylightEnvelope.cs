using DipsData.BearingData;

namespace DipsData.FeatureAnalysis
{
    public class DaylightEnvelope : IPoleWindow
    {
        private readonly TrendPlunge _pole;

        public DaylightEnvelope(TrendPlunge poleBearing) 
        {
            _pole = poleBearing;
        }

        /// <summary>
        /// True if the pole is inside the admissible region, false otherwise.
        /// </summary>
        /// <typeparam name="T">The type of the pole.</typeparam>
        /// <param name="pole">The pole.</param>
        /// <param name="eps">The epsilon threshold, defaults to no epsilon (0.0)</param>
        /// <returns>True if the pole is inside the admissible region, false otherwise.</returns>
        public bool IsPoleInside<T>(T pole, double eps = 0.0) where T : Planar
        {
            // Inside when the dip vector makes at least 90° with the stored pole, up to eps.
            return _pole.GetVector3D().Dot(pole.GetDipVector3D()) <= eps;
        }
    }
}
