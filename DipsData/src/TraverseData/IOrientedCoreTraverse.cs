using DipsData.BearingData;

namespace DipsData.TraverseData;

/// <summary>
/// The AlphaBeta core angles are turned into a pole using the hole orientation at the given
/// distance.
/// </summary>
public interface IOrientedCoreTraverse : IBoreholeTraverse {
    /// <summary>
    /// Returns the processed orientation for oriented core survey
    /// </summary>
    TrendPlunge GetProcessedPole(AlphaBeta bearing, double distance);
}
