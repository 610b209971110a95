using DipsData.BearingData;
using DipsData.IntersectionData;

namespace DipsData.KinematicAnalysis;

/// <summary>
/// A pole critical zone given by its membership test; the kinematic analyses build their zones
/// from the slope, friction and lateral limit windows with it.
/// </summary>
internal sealed class PoleCriticalZone<T>(Func<T, bool> isInside) : IPoleCriticalZone<T> where T : Planar
{
    public bool IsPoleInsideCritical(T pole) => isInside(pole);
}

/// <summary>
/// An intersection critical zone given by its membership test.
/// </summary>
internal sealed class IntersectionCriticalZone<T>(Func<Intersection<T>, bool> isInside) : IIntersectionCriticalZone<T> where T : Planar
{
    public bool IsIntersectionInsideCritical(Intersection<T> intersection) => isInside(intersection);
}
