/*
 * Two spot-mapping traverses that pass bearings through unchanged apart from range normalization.
 * PlanarTraverse weights each pole against its stored plane, while SpotMappingTraverse gives every
 * pole a weight of 1, so no sampling-bias correction applies.
 */
using DipsData.BearingData;
using MathNet.Numerics;

namespace DipsData.TraverseData
{
    public class PlanarTraverse : ISpotMappingTraverse
    {
        public readonly Planar TraverseOrientation;

        public PlanarTraverse(Planar traverseOrientation)
        {
            TraverseOrientation = traverseOrientation;
        }

        public TrendPlunge GetProcessedPole(TrendPlunge bearing)
        {
            return bearing.EnsureBearingValidRange(false);
        }

        public double GetWeight(TrendPlunge pole, double minBiasAngle)
        {
            return TerzaghiWeighting.ComputeWeightPlanar(minBiasAngle, TraverseOrientation, pole);
        }

    }

    public class SpotMappingTraverse : ISpotMappingTraverse
    {
        public TrendPlunge GetProcessedPole(TrendPlunge bearing)
        {
            return bearing.EnsureBearingValidRange(false);
        }

        public double GetWeight(TrendPlunge pole, double minBiasAngle)
        {
            // minBiasAngle and the pole are both ignored here.
            return 1.0;
        }
    }
}
