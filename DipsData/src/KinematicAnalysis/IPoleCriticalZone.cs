using DipsData.BearingData;

namespace DipsData.KinematicAnalysis;

/// <summary>
/// Decides from the pole of a plane whether it lies in the critical zone.
/// </summary>
public interface IPoleCriticalZone<T> where T : Planar {
        /// <summary>
        /// Compares whether the given pole is in the critical zone
        /// </summary>
        bool IsPoleInsideCritical(T pole);
}
