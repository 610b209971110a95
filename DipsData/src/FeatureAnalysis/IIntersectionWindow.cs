/*
 * Tests whether an intersection falls inside a window, with an optional eps tolerance.
 */
using DipsData.BearingData;
using DipsData.IntersectionData;

namespace DipsData.FeatureAnalysis;

public interface IIntersectionWindow {
    bool IsIntersectionInside<T>(Intersection<T> intersection, double eps = 0) where T : Planar;
}
