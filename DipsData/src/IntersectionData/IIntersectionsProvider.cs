/*
 * Looks up plane intersections by plane pair or by index, where each result may be absent, and can
 * count and list all of them.
 */
using CSharpFunctionalExtensions;
using DipsData.BearingData;

namespace DipsData.IntersectionData;

public interface IIntersectionsProvider<T> where T : Planar {
        Maybe<Intersection<T>> GetIntersectionFromPlanePair(T plane1, T plane2);
        Maybe<Intersection<T>> GetIntersectionFromIntersectionIndex(int intersectionIndex);
        int Count { get; }

        IEnumerable<Maybe<Intersection<T>>> GetAllIntersections();
}
