using DipsData.BearingData;
using DipsData.IntersectionData;

namespace DipsData.KinematicAnalysis;

/// <summary>
/// Decides from the intersection line whether it lies in the critical zone for failure.
/// </summary>
public interface IIntersectionCriticalZone<T> where T : Planar {
        /// <summary>
        /// Compares whether the given intersection is in the critical zone
        /// </summary>
        bool IsIntersectionInsideCritical(Intersection<T> intersection);
}
