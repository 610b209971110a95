/*
 * Static helpers for stereonet view models. Pole-count thresholds decide whether an operation
 * should show a progress bar, and a simple formula estimates the number of pairwise intersections.
 * A mapping chooses the intersections provider for a selected pair of sets, falling back to an
 * empty provider whenever a set is unset, unmatched or has no entry.
 */
using System.Collections.Generic;
using System.Linq;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsData;
using DipsData.BearingData;
using DipsData.IntersectionData;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;

namespace DipsProject
{
    /// <summary>
    /// Helpers that depend on >1 assembly so that the change counters for profiling and database work are correct
    /// </summary>
    public static class StereonetViewModelHelpers
    {
        // Thresholds for progress dialog vs progress bar
        public static bool ShouldUseIntersectionsProgressBar(IPolesProvider polesProvider) => polesProvider?.GetAllPoles()?.Skip(MinimumPolesForIntersectionProgressDialog)?.Any() ?? true;

        /// <summary>
        /// Skip(N).Any() is true only when there are more than N poles. With the 5000 threshold,
        /// 5000 poles gives false and 5001 gives true. A null provider or null pole list yields
        /// true.
        /// </summary>
        public static bool ShouldUseContoursProgressBar(IPolesProvider polesProvider) => polesProvider?.GetAllPoles()?.Skip(MinimumPolesForContoursProgressDialog)?.Any() ?? true;

        public static bool ShouldUseIntersectionBinsProgressBar(IPolesProvider polesProvider) => polesProvider?.GetAllPoles()?.Skip(MinimumPolesForIntersectionBinsProgressBar)?.Any() ?? true;

        public static bool ShouldUsePolesProgressBar(IPolesProvider polesProvider) => polesProvider?.GetAllPoles()?.Skip(MinimumPolesForPolesProgressDialog)?.Any() ?? true;

        public static int GetEstimatedIntersectionCount(PoleEntity poleEntity)
        {
            // Counts unordered pole pairs as n(n-1)/2. For example, 4 poles gives 6, while 0, 1 or
            // a null entity gives 0. The product is computed in int, so 46,342 or more poles
            // exceed Int32 range.
            int count = poleEntity?.GetAllPoles()?.Count() ?? 0;
            return (count * (count - 1)) / 2;
        }

        public static DynamicValue<IIntersectionsProvider<Planar>> GetSetIntersectionProvider(
            DynamicValue<SetVersusSet> setVsSet,
            DynamicValue<IIntersectionsProvider<Planar>> intersections)
        {
            // Pairs the two dynamic values and maps each pair through GetIntersectionsProvider.
            // The intersections value is cast to AllSetVersusSetIntersectionsProvider, so any
            // other provider type throws InvalidCastException.
            return DynamicValue.Map(DynamicValue.And(setVsSet, intersections), x => GetIntersectionsProvider(x.Item1, (AllSetVersusSetIntersectionsProvider<Planar>)x.Item2));
        }

        private static IIntersectionsProvider<Planar> GetIntersectionsProvider(SetVersusSet setPair, AllSetVersusSetIntersectionsProvider<Planar> allSetVsSet)
        {
            // If either side of the pair is unset, an empty provider is returned.
            if (setPair.SetA == null || setPair.SetB == null)
            {
                return new NoneIntersections<Planar>();
            }

            // The selected sets are resolved by ID against the provider's own SetWithID instances,
            // and those resolved sets form the dictionary key.
            var setA = allSetVsSet.GetAllSets().OfType<SetWithID>().FirstOrDefault(s => s.ID == setPair.SetA.Value().ID);
            var setB = allSetVsSet.GetAllSets().OfType<SetWithID>().FirstOrDefault(s => s.ID == setPair.SetB.Value().ID);

            if (setA == null || setB == null)
            {
                return new NoneIntersections<Planar>();
            }

            // The two resolved sets are looked up as an OrderlessPair key. A missing entry yields
            // the empty provider.
            return allSetVsSet.SetPair2IntersectionsProviders.TryGetValue(
                new OrderlessPair<DipsData.FeatureAnalysis.Set>(setA, setB), out var provider) ? provider : new NoneIntersections<Planar>();
        }

        /// <summary>
        /// An empty provider with zero count, no intersections and None for every lookup. Callers
        /// always receive a usable provider rather than null.
        /// </summary>
        private class NoneIntersections<T> : IIntersectionsProvider<T> where T:Planar
        {
            public int Count => 0;
            public IEnumerable<Maybe<Intersection<T>>> GetAllIntersections() => Enumerable.Empty<Maybe<Intersection<T>>>();

            public Maybe<Intersection<T>> GetIntersectionFromIntersectionIndex(int intersectionIndex) => Maybe.None;

            public Maybe<Intersection<T>> GetIntersectionFromPlanePair(T plane1, T plane2) => Maybe.None;
        }

        /// <summary>
        /// Pole counts compared through Skip, so a collection exactly at a threshold does not
        /// switch to the progress bar.
        /// </summary>
        private const int MinimumPolesForIntersectionProgressDialog = 1000;
        private const int MinimumPolesForContoursProgressDialog = 5000;
        private const int MinimumPolesForPolesProgressDialog = 30000;
        private const int MinimumPolesForIntersectionBinsProgressBar = 3000;

    }
}
