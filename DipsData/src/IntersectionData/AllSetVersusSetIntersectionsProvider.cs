/*
 * Gathers intersections between planes of different sets. For every unordered pair of input sets
 * it builds one SetVersusSetIntersectionsProvider and stores it twice: in a dictionary keyed by
 * the set pair, and in a list whose order fixes the global numbering. Enumeration and index lookup
 * both walk that list, so the first provider's intersections come first, then the next provider's,
 * and so on. Planes of the same set are never paired with each other.
 */
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsData.IntersectionData
{
    public class AllSetVersusSetIntersectionsProvider<T> : IIntersectionsProvider<T> where T : Planar
    {
        private readonly List<Set> _setList;
        private readonly Dictionary<OrderlessPair<Set>, SetVersusSetIntersectionsProvider<T>> _setPair2IntersectionsProviders;
        private readonly List<SetVersusSetIntersectionsProvider<T>> _intersectionsProviders;

        public AllSetVersusSetIntersectionsProvider(IList<(Set set, IList<T> planes)> planeLists)
        {
            var lists = planeLists;
            // This n(n−1)/2 counts set pairs, not intersections, and only presizes the
            // collections; for example, 4 sets give 6 providers.
            var totalIntersections = lists.Count * (lists.Count - 1) / 2;
            _setList = new List<Set>(lists.Count);
            _setPair2IntersectionsProviders = new Dictionary<OrderlessPair<Set>, SetVersusSetIntersectionsProvider<T>>(totalIntersections);
            _intersectionsProviders = new List<SetVersusSetIntersectionsProvider<T>>(totalIntersections);
            for (int i = 0; i < lists.Count; i++)
            {
                var set1 = lists[i].set;
                _setList.Add(set1);
                var planes1 = lists[i].planes;
                for (int j = i + 1; j < lists.Count; j++)
                {
                    var set2 = lists[j].set;
                    var planes2 = lists[j].planes;
                    // OrderlessPair makes (A,B) and (B,A) one key, so listing a set twice in the
                    // input makes Add throw on the repeated pair.
                    var key = new OrderlessPair<Set>(set1, set2);
                    var intersectionProvider = new SetVersusSetIntersectionsProvider<T>(planes1, planes2);
                    _setPair2IntersectionsProviders.Add(key, intersectionProvider);
                    _intersectionsProviders.Add(intersectionProvider);
                }
            }
            // Count is the sum of each provider's m·n; for example, sets of 2, 3 and 4 planes give
            // 6 + 8 + 12 = 26.
            Count = _setPair2IntersectionsProviders.Values.Sum(x => x.Count);
        }

        public IReadOnlyDictionary<OrderlessPair<Set>, SetVersusSetIntersectionsProvider<T>> SetPair2IntersectionsProviders 
            => _setPair2IntersectionsProviders;

        public IEnumerable<OrderlessPair<Set>> GetAllSetPairs()
        {
            return _setPair2IntersectionsProviders.Keys;
        }

        public IEnumerable<Set> GetAllSets()
        {
            return _setList;
        }

        public SetVersusSetIntersectionsProvider<T> GetSetVersusSetIntersectionsProvider(OrderlessPair<Maybe<Set>> setPair)
        {
            // IncludedInPair is checked first so that .Value is never read on a None side. A
            // missing side or an unknown pair yields an empty provider with Count 0.
            if(setPair.IncludedInPair(Maybe<Set>.None) ||
                !_setPair2IntersectionsProviders.TryGetValue(new OrderlessPair<Set>(setPair.Item1.Value, setPair.Item2.Value), out var value))
            {
                return new SetVersusSetIntersectionsProvider<T>(new List<T>(), new List<T>());
            }
            return value;
        }

        public int Count { get;}

        public IEnumerable<Maybe<Intersection<T>>> GetAllIntersections()
        {
            foreach(var intersectionsProvider in _intersectionsProviders)
            {
                foreach(Maybe<Intersection<T>> intersection in intersectionsProvider.GetAllIntersections())
                {
                    yield return intersection;
                }
            }
        }

        /// <summary>
        /// Builds the intersection directly from the two planes without checking which sets they
        /// come from.
        /// </summary>
        public Maybe<Intersection<T>> GetIntersectionFromPlanePair(T plane1, T plane2)
        {
            return Intersection<T>.Create(plane1, plane2);
        }

        public Maybe<Intersection<T>> GetIntersectionFromIntersectionIndex(int intersectionIndex)
        {
            var cumulativeCount = 0;
            var providerIndex = 0;
            foreach(var intersectionsProvider in _intersectionsProviders)
            {
                // Finds the provider whose range holds the index. With counts 6, 8 and 12, index
                // 10 stops at the second provider with cumulativeCount 6.
                if(intersectionIndex < cumulativeCount + intersectionsProvider.Count) break;

                providerIndex++;
                cumulativeCount += intersectionsProvider.Count;
            }

            // Continuing that example, the local index is 10 − 6 = 4.
            var intersectionIndexInProvider = intersectionIndex - cumulativeCount;

            // An index at or beyond Count leaves providerIndex equal to the number of providers,
            // so the list indexer throws.
            return _intersectionsProviders[providerIndex].GetIntersectionFromIntersectionIndex(intersectionIndexInProvider);
        }
    }
}
