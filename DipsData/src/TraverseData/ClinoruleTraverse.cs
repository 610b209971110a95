/*
 * A spot-mapping traverse along a line: measured poles are rotated about the vertical by the
 * line's trend and then weighted against that line.
 */
using DipsData.BearingData;
using MathNet.Numerics;

namespace DipsData.TraverseData
{
    public class ClinoruleTraverse : ISpotMappingTraverse
    {        
        public readonly Linear TraverseOrientation;

        public ClinoruleTraverse(Linear traverseOrientation)
        {
            TraverseOrientation = traverseOrientation;
        }

        public TrendPlunge GetProcessedPole(TrendPlunge bearing)
        {
            // The sum can pass 2π before normalization; for example, 350° plus 20° gives 370°.
            // Plunge is kept as measured.
            var trend = bearing.TrendBearing + TraverseOrientation.TrendBearing;
            var plunge = bearing.PlungeBearing;
            return (new TrendPlunge(trend, plunge)).EnsureBearingValidRange(false);
        }

        public double GetWeight(TrendPlunge pole, double minBiasAngle)
        {
            return TerzaghiWeighting.ComputeWeightLinear(minBiasAngle, TraverseOrientation, pole);
        }     
    }
}
