/*
 * Describes a cone by the orientation of its center and its angle.
 */
using DipsData.BearingData;

namespace DipsData.FeatureAnalysis;

public interface ICone {
    TrendPlunge Center { get; }

    double ConeAngle { get; }
}
