/*
 * Tests whether a pole falls inside a window, with an optional eps tolerance.
 */
using DipsData.BearingData;

namespace DipsData.FeatureAnalysis;

public interface IPoleWindow {
    bool IsPoleInside<T>(T pole, double eps = 0) where T : Planar;
}
