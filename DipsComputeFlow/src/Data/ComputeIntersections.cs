/*
 * Builds cached, lazily evaluated lists of planes and wraps them in intersection providers. The
 * planes come from poles, set associations, per-set statistics and user planes. The constructor
 * feeds its DynamicValue inputs into nested ComputeTask subclasses and wraps each one in a
 * CachedComputeTask, together with an empty provider of the matching kind. Both binned tasks take
 * a pole-intersection task itself as their input, so they chain off those caches.
 * ComputeAllIntersectionsAsync computes the two pole-based tasks first and then the five
 * mean-set-plane and user-plane tasks, and Dispose releases all nine cached tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LORRAVIA.CommonCode;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.IntersectionData;
using DipsData.PoleData;
using CSharpFunctionalExtensions;
using System.Linq;
using DipsData.BinningStrategy;

namespace DipsComputeFlow.Data
{
    /// <summary>
    /// Owns the nine cached tasks, so disposing this object is the only step that releases them.
    /// </summary>
    public class ComputeIntersections : IDisposable
    {
        /// <summary>
        /// The seven provider tasks differ only in their compute class and inputs; every one is
        /// built with evaluateLazily set to true.
        /// </summary>
        public readonly CachedComputeTask<IIntersectionsProvider<Planar>> AllPoleIntersections;
        public readonly CachedComputeTask<IIntersectionsProvider<Planar>> AllSetVersusSetPoleIntersections;
        public readonly CachedComputeTask<IIntersectionsProvider<Planar>> UnweightedMeanSetPlaneAndUserPlaneIntersections;
        public readonly CachedComputeTask<IIntersectionsProvider<Planar>> WeightedMeanSetPlaneAndUserPlaneIntersections;
        public readonly CachedComputeTask<IIntersectionsProvider<Planar>> UnweightedMeanSetPlaneIntersections;
        public readonly CachedComputeTask<IIntersectionsProvider<Planar>> WeightedMeanSetPlaneIntersections;
        public readonly CachedComputeTask<IIntersectionsProvider<Planar>> UserPlaneIntersections;

        /// <summary>
        /// These hold binned bearings derived from the two pole tasks; ComputeAllIntersectionsAsync
        /// does not start them.
        /// </summary>
        public readonly CachedComputeTask<IEnumerable<VectorBearing>> AllPoleIntersectionsCachedBinned;
        public readonly CachedComputeTask<IEnumerable<VectorBearing>> AllSetVersusSetPoleIntersectionsCachedBinned;

        public ComputeIntersections(
            DynamicValue<IPolesProvider> polesProvider,
            DynamicValue<SetAssociations> setAssociations,
            DynamicValue<IEnumerable<Set>> setList,
            DynamicValue<IEnumerable<SetStatisticsResults>> unweightedSetStatisticsResults,
            DynamicValue<IEnumerable<SetStatisticsResults>> weightedSetStatisticsResults,
            DynamicValue<IEnumerable<Plane>> userPlanesList
        )
        {
            // The second argument is an empty AllIntersectionsProvider, the same provider type
            // that ComputeAllPoleIntersections returns.
            AllPoleIntersections = new CachedComputeTask<IIntersectionsProvider<Planar>>(
                new ComputeAllPoleIntersections(polesProvider),
                new AllIntersectionsProvider<Planar>(new List<Planar>()),
                evaluateLazily: true
            );

            // The empty value here is an AllSetVersusSetIntersectionsProvider with no (set, poles)
            // entries, matching what its compute class returns.
            AllSetVersusSetPoleIntersections = new CachedComputeTask<IIntersectionsProvider<Planar>>(
                new ComputeAllSetVersusSetPoleIntersections(polesProvider, setAssociations, setList),
                new AllSetVersusSetIntersectionsProvider<Planar>(new List<(Set, IList<Planar>)>()),
                evaluateLazily: true
            );

            // This task and the one below share one compute class; they differ only in taking the
            // unweighted or the weighted statistics, and both take the same user plane list.
            UnweightedMeanSetPlaneAndUserPlaneIntersections = new CachedComputeTask<IIntersectionsProvider<Planar>>(
                new ComputeMeanSetPlaneAndUserPlaneIntersections(unweightedSetStatisticsResults, userPlanesList),
                new AllIntersectionsProvider<Planar>(new List<Planar>()),
                evaluateLazily: true
            );

            WeightedMeanSetPlaneAndUserPlaneIntersections = new CachedComputeTask<IIntersectionsProvider<Planar>>(
                new ComputeMeanSetPlaneAndUserPlaneIntersections(weightedSetStatisticsResults, userPlanesList),
                new AllIntersectionsProvider<Planar>(new List<Planar>()),
                evaluateLazily: true
            );

            // Same pairing as above without user planes: the unweighted and weighted statistics
            // each get their own task.
            UnweightedMeanSetPlaneIntersections = new CachedComputeTask<IIntersectionsProvider<Planar>>(
                new ComputeMeanSetPlaneIntersections(unweightedSetStatisticsResults),
                new AllIntersectionsProvider<Planar>(new List<Planar>()),
                evaluateLazily: true
            );

            WeightedMeanSetPlaneIntersections = new CachedComputeTask<IIntersectionsProvider<Planar>>(
                new ComputeMeanSetPlaneIntersections(weightedSetStatisticsResults),
                new AllIntersectionsProvider<Planar>(new List<Planar>()),
                evaluateLazily: true
            );

            UserPlaneIntersections = new CachedComputeTask<IIntersectionsProvider<Planar>>(
                new ComputeUserPlaneIntersections(userPlanesList),
                new AllIntersectionsProvider<Planar>(new List<Planar>()),
                evaluateLazily: true
            );

            // AllPoleIntersections is passed where a DynamicValue of a provider is expected, so
            // this task's input is that cached task's result.
            AllPoleIntersectionsCachedBinned = new CachedComputeTask<IEnumerable<VectorBearing>>(
                new ComputeCachedBinnedIntersections(AllPoleIntersections),
                Enumerable.Empty<VectorBearing>(),
                evaluateLazily: true
            );

            // Chained on the set-versus-set task in the same way; its starting value is an empty
            // bearing sequence.
            AllSetVersusSetPoleIntersectionsCachedBinned = new CachedComputeTask<IEnumerable<VectorBearing>>(
                new ComputeCachedBinnedIntersections(AllSetVersusSetPoleIntersections),
                Enumerable.Empty<VectorBearing>(),
                evaluateLazily: true
            );
        }

        /// <summary>
        /// Runs in two stages: within each Task.WhenAll the tasks run concurrently, and the second
        /// batch starts only after both pole-based tasks finish. If either task in the first stage
        /// faults, the await rethrows and the second batch is never started.
        /// </summary>
        public async Task ComputeAllIntersectionsAsync()
        {
            await Task.WhenAll(
                AllPoleIntersections.ComputeAsync(),
                AllSetVersusSetPoleIntersections.ComputeAsync()
            );

            await Task.WhenAll(
                UnweightedMeanSetPlaneAndUserPlaneIntersections.ComputeAsync(),
                WeightedMeanSetPlaneAndUserPlaneIntersections.ComputeAsync(),
                UnweightedMeanSetPlaneIntersections.ComputeAsync(),
                WeightedMeanSetPlaneIntersections.ComputeAsync(),
                UserPlaneIntersections.ComputeAsync()
            );
        }

        /// <summary>
        /// Disposes all nine cached tasks in declaration order, including the two binned tasks that
        /// ComputeAllIntersectionsAsync never starts.
        /// </summary>
        public void Dispose()
        {
            AllPoleIntersections.Dispose();
            AllSetVersusSetPoleIntersections.Dispose();
            UnweightedMeanSetPlaneAndUserPlaneIntersections.Dispose();
            WeightedMeanSetPlaneAndUserPlaneIntersections.Dispose();
            UnweightedMeanSetPlaneIntersections.Dispose();
            WeightedMeanSetPlaneIntersections.Dispose();
            UserPlaneIntersections.Dispose();
            AllPoleIntersectionsCachedBinned.Dispose();
            AllSetVersusSetPoleIntersectionsCachedBinned.Dispose();
        }

        /// <summary>
        /// Treats every pole from the provider as a plane for intersection purposes.
        /// </summary>
        public class ComputeAllPoleIntersections : ComputeTask<IPolesProvider, IIntersectionsProvider<Planar>>
        {
            public ComputeAllPoleIntersections(DynamicValue<IPolesProvider> polesProvider) : base(polesProvider)
            {
            }

            protected override IIntersectionsProvider<Planar> ComputeFunction(IPolesProvider polesProvider)
            {
                // Cast<Planar> throws InvalidCastException if any pole is not a Planar; ToList
                // takes a snapshot, so the provider never re-enumerates GetAllPoles.
                return new AllIntersectionsProvider<Planar>(
                    polesProvider.GetAllPoles().Cast<Planar>().ToList()
                );
            }
        }

        /// <summary>
        /// Groups poles by set so that intersections can be formed between sets.
        /// </summary>
        public class ComputeAllSetVersusSetPoleIntersections : ComputeTask<IPolesProvider, SetAssociations, IEnumerable<Set>, IIntersectionsProvider<Planar>>
        {
            public ComputeAllSetVersusSetPoleIntersections(
                DynamicValue<IPolesProvider> polesProvider,
                DynamicValue<SetAssociations> setAssociations,
                DynamicValue<IEnumerable<Set>> setList
            ) : base(polesProvider, setAssociations, setList)
            {
            }

            protected override IIntersectionsProvider<Planar> ComputeFunction(IPolesProvider intersectionsProvider, SetAssociations setAssociations, IEnumerable<Set> setList)
            {
                // Materialised once so that the count check and the loop read the same sequence.
                var computedSetList = setList.ToList();
                // With fewer than two sets there is no pair to intersect, so zero or one set gives
                // an empty provider. With three sets, three (set, poles) entries are produced
                // below.
                if (computedSetList.Count < 2)
                {
                    return new AllSetVersusSetIntersectionsProvider<Planar>(new List<(Set, IList<Planar>)>());
                }

                var poleLists = new List<(Set, IList<Planar>)>();
                foreach (var set in computedSetList)
                {
                    // Each entry keeps its set alongside that set's poles as a list of Planar, in
                    // the order of the set list.
                    poleLists.Add((set, setAssociations.GetPolesInSet(set, false).Cast<Planar>().ToList()));
                }

                return new AllSetVersusSetIntersectionsProvider<Planar>(poleLists);
            }
        }

        /// <summary>
        /// Narrows the set-versus-set case to one chosen pair of sets, either of which may be
        /// absent.
        /// </summary>
        public class ComputeSetVersusSetPoleIntersections : ComputeTask<
            IPolesProvider,
            SetAssociations,
            OrderlessPair<Maybe<Set>>,
            IEnumerable<Set>,
            IIntersectionsProvider<Planar>
        >
        {
            public ComputeSetVersusSetPoleIntersections(
                DynamicValue<IPolesProvider> polesProvider,
                DynamicValue<SetAssociations> setAssociations,
                DynamicValue<OrderlessPair<Maybe<Set>>> setPair,
                DynamicValue<IEnumerable<Set>> setList
            ) : base(
                polesProvider,
                setAssociations,
                setPair,
                setList
            )
            {
            }

            protected override IIntersectionsProvider<Planar> ComputeFunction(
                IPolesProvider intersectionsProvider,
                SetAssociations setAssociations,
                OrderlessPair<Maybe<Set>> setPair,
                IEnumerable<Set> setList
            )
            {
                // This guards the .Value reads below. When the pair includes Maybe<Set>.None, the
                // result is a provider whose two pole lists are both empty.
                if (setPair.IncludedInPair(Maybe<Set>.None))
                {
                    return new SetVersusSetIntersectionsProvider<Planar>(
                        new List<Planar>(),
                        new List<Planar>()
                    );
                }

                // By this point, the set pair have values
                return new SetVersusSetIntersectionsProvider<Planar>(
                    setAssociations.GetPolesInSet(setPair.Item1.Value, false).Cast<Planar>().ToList(),
                    setAssociations.GetPolesInSet(setPair.Item2.Value, false).Cast<Planar>().ToList()
                );
            }
        }

        /// <summary>
        /// Combines each set's mean plane with the user planes into one list of candidate planes.
        /// </summary>
        public class ComputeMeanSetPlaneAndUserPlaneIntersections : ComputeTask<
            IEnumerable<SetStatisticsResults>,
            IEnumerable<Plane>,
            IIntersectionsProvider<Planar>
        >
        {
            public ComputeMeanSetPlaneAndUserPlaneIntersections(
                DynamicValue<IEnumerable<SetStatisticsResults>> setStatisticsResults,
                DynamicValue<IEnumerable<Plane>> userPlaneList
            ) : base(
                setStatisticsResults,
                userPlaneList
            )
            {
            }

            protected override IIntersectionsProvider<Planar> ComputeFunction(
                IEnumerable<SetStatisticsResults> setStatisticsResults,
                IEnumerable<Plane> userPlaneList
            )
            {
                // Sets without a mean plane are skipped, and user planes are appended after the
                // means. For example, three statistics results with one missing mean, plus two
                // user planes, give four planars: two means, then two user planes.
                return new AllIntersectionsProvider<Planar>(
                    setStatisticsResults
                        .Where(x => x.MeanSetPlane.HasValue)
                        .Select(x => x.MeanSetPlane.Value)
                        .Concat(userPlaneList)
                        .Cast<Planar>()
                        .ToList()
                );
            }
        }

        /// <summary>
        /// Same as the class above, but restricted to mean set planes.
        /// </summary>
        public class ComputeMeanSetPlaneIntersections : ComputeTask<
            IEnumerable<SetStatisticsResults>,
            IIntersectionsProvider<Planar>
        >
        {
            public ComputeMeanSetPlaneIntersections(
                DynamicValue<IEnumerable<SetStatisticsResults>> setStatisticsResults
            ) : base(setStatisticsResults)
            {
            }

            protected override IIntersectionsProvider<Planar> ComputeFunction(
                IEnumerable<SetStatisticsResults> setStatisticsResults
            )
            {
                // A statistics result whose MeanSetPlane has no value contributes nothing, so an
                // input where no set has a mean plane yields an empty provider.
                return new AllIntersectionsProvider<Planar>(
                    setStatisticsResults
                        .Where(x => x.MeanSetPlane.HasValue)
                        .Select(x => x.MeanSetPlane.Value)
                        .Cast<Planar>()
                        .ToList()
                );
            }
        }

        /// <summary>
        /// Passes the user planes through unchanged, apart from the cast, as the plane list.
        /// </summary>
        public class ComputeUserPlaneIntersections : ComputeTask<
            IEnumerable<Plane>,
            IIntersectionsProvider<Planar>
        >
        {
            public ComputeUserPlaneIntersections(
                DynamicValue<IEnumerable<Plane>> userPlaneList
            ) : base(
                userPlaneList
            )
            {
            }

            protected override IIntersectionsProvider<Planar> ComputeFunction(
                IEnumerable<Plane> userPlaneList
            )
            {
                // The list preserves the user plane order; an empty input gives an empty provider.
                return new AllIntersectionsProvider<Planar>(
                    userPlaneList
                        .Cast<Planar>()
                        .ToList()
                );
            }
        }

        /// <summary>
        /// Turns a provider's intersections into binned bearings using a fixed polar binning
        /// layout.
        /// </summary>
        public class ComputeCachedBinnedIntersections : ComputeTask<
            IIntersectionsProvider<Planar>,
            IEnumerable<VectorBearing>
        >
        {
            public ComputeCachedBinnedIntersections(
                DynamicValue<IIntersectionsProvider<Planar>> intersectionsProvider
            ) : base(
                intersectionsProvider
            )
            {
            }

            protected override IEnumerable<VectorBearing> ComputeFunction(
                IIntersectionsProvider<Planar> intersectionsProvider
            )
            {
                // GetAllIntersections yields possibly-undefined entries, and Choose keeps only
                // those with a value, so undefined intersections never reach the binning step.
                var allIntersections = intersectionsProvider.GetAllIntersections();
                var allDefinedIntersections = allIntersections.Choose();

                // The bins start at trend 0 and split the revolution into 90 trend bins, so each
                // bin is 4 degrees wide (360 / 90 = 4).
                var binningStrategy = new PolarBinningStrategy(startBinTrend: 0.0, numTrendBins: 90);
                // Binning is delegated to CachedBinnedIntersections with the strategy above, and
                // its result is returned as the task value.
                var binnedIntersections = CachedBinnedIntersections.GetBinnedIntersections(allDefinedIntersections, binningStrategy);

                return binnedIntersections;
            }
        }
    }
}
