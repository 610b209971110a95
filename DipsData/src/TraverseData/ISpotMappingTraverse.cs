using DipsData.BearingData;

namespace DipsData.TraverseData;

/// <summary>
/// There is no distance parameter because a spot mapping has a single fixed orientation for the
/// traverse.
/// </summary>
public interface ISpotMappingTraverse {
    // returns the processed pole bearing
    TrendPlunge GetProcessedPole(TrendPlunge bearing);

    // use to get the weight for the pole bearing
    double GetWeight(TrendPlunge pole, double minBiasAngle);
}
