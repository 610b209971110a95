using DipsData.BearingData;

namespace DipsData.TraverseData;

/// <summary>
/// The bearing is a raw reading, corrected using the hole orientation at the given distance.
/// </summary>
public interface ITeleviewerTraverse : IBoreholeTraverse {
    // returns the processed pole bearing
    TrendPlunge GetProcessedPole(TrendPlunge bearing, double distance);
}
