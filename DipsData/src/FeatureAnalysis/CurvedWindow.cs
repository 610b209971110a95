using DipsData.BearingData;

namespace DipsData.FeatureAnalysis
{
    public class CurvedWindow : IPoleWindow
    {
        /// <summary>
        /// This window is rectangular by default, but can be 'made curved'.
        /// This class assumes that firstCorner is to the left (rotating to the right) when in the lower hemisphere,
        /// and secondCorner is to the right
        /// (rotating to the right when facing the lower hemisphere).
        /// </summary>
        /// <param name="firstCorner"></param>
        /// <param name="secondCorner"></param>
        public CurvedWindow(TrendPlunge firstCorner, TrendPlunge secondCorner)
        {
            FirstCorner = firstCorner;
            SecondCorner = secondCorner;
        }

        public TrendPlunge FirstCorner { get; }
        public TrendPlunge SecondCorner { get; }

        /// <summary>
        /// A trend range test combined with a plunge range test. The order of the corners sets
        /// which side of the trend wrap counts as inside. eps is not used.
        /// </summary>
        public bool IsPoleInside<T>(T pole, double eps = 0) where T : Planar
        {
            return (TrendBearing.IsTrendBetween(pole.GetPoleBearing().TrendBearing, FirstCorner.TrendBearing, SecondCorner.TrendBearing) &&
                PlungeBearing.IsPlungeBetween(pole.GetPoleBearing().PlungeBearing, FirstCorner.PlungeBearing, SecondCorner.PlungeBearing));
        }
    }
}
