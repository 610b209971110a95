/*
 * Assembles a DipsResults snapshot of one analysis and saves or loads it as a file through
 * DataSharingModule. GetDipsResults fills each section from its own private collector; the pole,
 * set, spacing and persistence collectors each fetch the compute run for the optional filter,
 * while the user-plane and traverse collectors read the engine without it. Every exported
 * orientation passes through DipsUtility.EnsureBearingValidRange first. Spacing and persistence
 * statistics come only from borehole traverses, for each set that has matching poles and a mean
 * plane, and each data series is fitted against several statistical distributions whose results
 * are kept side by side.
 */
using AppAPI;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsComputeFlow;
using DipsComputeFlow.Chart;
using DipsComputeFlow.Data;
using DipsData;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.StatisticalAnalysis;
using DipsData.TraverseData;
using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.DataSharing;
using SetStatistics = DipsAPI.SetStatistics;
using JointSpacingAnalysisSettings = DipsComputeFlow.Chart.JointSpacingAnalysisSettings;
using LORRAVIA.CommonCode;

namespace DipsProject.DataSharing
{
    public class DipsResultsDataSharing
    {

        /// <summary>
        /// A null filter is passed straight to GetComputeRun in each collector, and GetComputeRun
        /// is called separately by each collector that takes the filter, so user planes and
        /// traverses appear in full whatever filter is given.
        /// </summary>
        public static DipsResults GetDipsResults(bool isMetric, EntityManager entityManager, DipsEngine engine, ProtoReference<DataFilter>? filter = null)
        {
            var dipsResults = new DipsResults()
            {
                IsMetric = isMetric,
                Poles = GetPoles(engine, filter),
                UserPlanes = GetUserPlanes(entityManager, engine),
                Sets = GetSets(entityManager, engine, filter),
                Traverses = GetTraverses(entityManager, engine),
                SpacingStatistics = GetSpacingStatistics(entityManager, engine, filter),
                PersistenceStatistics = GetPersistenceStatistics(entityManager, engine, filter),
            };

            return dipsResults;
        }

        private static List<DipDipDirectionPole> GetPoles(DipsEngine engine, ProtoReference<DataFilter>? filter = null)
        {
            // Builds one DipDipDirectionPole per pole from the filtered compute run, with the
            // bearing normalised and the optional distance, location and persistence left null
            // when the source pole has no value.
            return engine.GetComputeRun(filter).GetPolesProviderDV().Value.GetAllPoles().Select(x =>
            {
                var input = x.GetDipDipDirectionBearing();
                // The normalised outputs, not the raw input bearing, go into the exported plane.
                DipsUtility.EnsureBearingValidRange(input.DipDirection, input.Dip, out double validDD, out double validDip, false);

                var pole = new DipDipDirectionPole()
                {
                    Plane = new DipsAPI.DipDipDirection()
                    {
                        Dip = validDip,
                        DipDirection = validDD
                    },
                    Quantity = x.Quantity,
                    Weight = x.Weight,
                    Traverse = (x.Traverse as ITraverseData)?.Name,
                    Distance = x.Distance.HasValue ? x.Distance.Value : null,
                    Set = (x.Set as SetWithID)?.ID,
                    X = x.Location.HasValue ? x.Location.Value.X : null,
                    Y = x.Location.HasValue ? x.Location.Value.Y : null,
                    Z = x.Location.HasValue ? x.Location.Value.Z : null,
                    Persistence = x.Persistence.HasValue ? x.Persistence.Value : null,
                };
                return pole;
            }).ToList();
        }

        private static List<UserPlane> GetUserPlanes(EntityManager entityManager, DipsEngine engine)
        {
            return entityManager.UserPlanes.GetAllTrackedStates.Select(x =>
            {
                // The user plane's orientation comes from the engine's computed value looked up by
                // the entity's proto reference; the entity itself supplies only the name and
                // colour.
                var input = engine.ProtoRef2UserPlaneCV[x.GetProtoReference()].Value.GetDipDipDirectionBearing();
                DipsUtility.EnsureBearingValidRange(input.DipDirection, input.Dip, out double validDD, out double validDip, false);

                var plane = new UserPlane()
                {
                    Name = x.Value.Plane.ID,
                    Color = x.Value.Color,
                    Plane = new DipsAPI.DipDipDirection()
                    {
                        Dip = validDip,
                        DipDirection = validDD
                    },
                };

                return plane;

            }).ToList();
        }

        private static List<SetStatistics> GetSets(EntityManager entityManager, DipsEngine engine, ProtoReference<DataFilter>? filter = null)
        {
            // One compute run is fetched up front and reused for every set, so all set statistics
            // come from the same filtered run.
            var computeRun = engine.GetComputeRun(filter);

            return entityManager.Sets.GetAllTrackedStates.Select(set =>
            {
                var setDV = engine.ProtoRef2SetCV[set.GetProtoReference()];
                // The results from the call with false fill MeanPlane and FisherK; the call with
                // true below fills the Weighted fields.
                var fisherSetResults = computeRun.Sets.GetResults(setDV, false).Value;
                DipsAPI.DipDipDirection? meanPlane = null;
                // A set without a mean plane keeps a null MeanPlane instead of a normalised
                // bearing.
                if (fisherSetResults.MeanSetPlane.HasValue)
                {
                    var input = fisherSetResults.MeanSetPlane.Value.GetDipDipDirectionBearing();
                    DipsUtility.EnsureBearingValidRange(input.DipDirection, input.Dip, out double validDD, out double validDip, false);

                    meanPlane = new DipsAPI.DipDipDirection()
                    {
                        Dip = validDip,
                        DipDirection = validDD
                    };
                }

                var arithmeticSetResults = computeRun.Sets.GetResults(setDV, true).Value;
                DipsAPI.DipDipDirection? meanPlaneWeighted = null;
                if (arithmeticSetResults.MeanSetPlane.HasValue)
                {
                    var input = arithmeticSetResults.MeanSetPlane.Value.GetDipDipDirectionBearing();
                    DipsUtility.EnsureBearingValidRange(input.DipDirection, input.Dip, out double validDD, out double validDip, false);

                    meanPlaneWeighted = new DipsAPI.DipDipDirection()
                    {
                        Dip = validDip,
                        DipDirection = validDD
                    };
                }


                var setStat = new SetStatistics()
                {
                    Name = set.Value.ID,
                    Color = set.Value.Color,
                    MeanPlane = meanPlane,
                    FisherK = fisherSetResults.SetStatistics.HasValue ? fisherSetResults.SetStatistics.Value.FisherK : null,
                    MeanPlaneWeighted = meanPlaneWeighted,
                    FisherKWeighted = arithmeticSetResults.SetStatistics.HasValue ? arithmeticSetResults.SetStatistics.Value.FisherK : null,
                };
                return setStat;

            }).ToList();
        }

        private static List<DipsAPI.Traverse> GetTraverses(EntityManager entityManager, DipsEngine engine)
        {
            var outputTraverses = new List<DipsAPI.Traverse>();

            foreach (var traverse in entityManager.OrientationDataSets.GetAllTrackedStates)
            {
                // Only traverses whose computed traverse is an IBoreholeTraverse are exported;
                // every other orientation data set is skipped, so the list can be shorter than the
                // tracked data sets.
                if (engine.ProtoRef2TraverseCV[traverse.GetProtoReference()].Value.Traverse.Traverse is IBoreholeTraverse borehole)
                {
                    // The borehole polyline is copied point by point into Vector3 values, keeping
                    // X, Y and Z.
                    outputTraverses.Add(new DipsAPI.Traverse()
                    {
                        Name = traverse.Value.Name,
                        Type = traverse.Value.OrientationDataType,
                        Polyline = borehole.GetPolyline().Select(x => new Vector3(x.X, x.Y, x.Z)).ToList()
                    });
                }
            }
            return outputTraverses;
        }

        private static List<SpacingStatistics> GetSpacingStatistics(EntityManager entityManager, DipsEngine engine, ProtoReference<DataFilter>? filter = null)
        {
            // Shared by every traverse and set pair below, so all spacing statistics come from one
            // filtered run.
            var computeRun = engine.GetComputeRun(filter);
            var output = new List<SpacingStatistics>();

            foreach (var trav in entityManager.OrientationDataSets.GetAllTrackedStates)
            {
                var trav1 = engine.ProtoRef2TraverseCV[trav.GetProtoReference()];
                if (trav1.Value.Traverse.Traverse is IBoreholeTraverse)
                {
                    // Every set is paired with every borehole traverse; with 2 borehole traverses
                    // and 3 sets up to 6 entries can be produced.
                    foreach (var set in entityManager.Sets.GetAllTrackedStates)
                    {
                        var set2 = engine.ProtoRef2SetCV[set.GetProtoReference()];
                        var setResults = computeRun.Sets.GetResults(set2, false).Value;

                        // Keeps only poles on this traverse and in this set, turning each into a
                        // (distance, quantity) pair that serves as the sample for the fits.
                        var poleData = computeRun.GetPolesProviderDV().Value.GetAllPoles().Where(x => Equals(x.Traverse, trav1.Value.Traverse) && Equals(x.Set, set2.Value))
                            .Select(x => (x.Distance!.Value, x.Quantity)).ToList();

                        // A pair with no matching poles or no mean set plane produces no entry at
                        // all rather than an empty one.
                        if (poleData.Any())
                        {
                            if (setResults.MeanSetPlane.HasValue)
                            {
                                // True spacing also needs the set's mean plane and the engine's
                                // minimum bias angle; apparent spacing below is computed from the
                                // same pole pairs and settings alone.
                                var trueSpacingResults = ComputeJointingAnalysis.ComputeTrueJointSpacingAnalysisResults(
                                    poleData,
                                    new JointSpacingAnalysisSettings(set2.Value, trav1.Value.Traverse),
                                    setResults.MeanSetPlane.Value,
                                    engine.minimumBiasAngleDV.Value);

                                var apparentSpacingResults = ComputeJointingAnalysis.ComputeApparentJointSpacingAnalysisResults(
                                    poleData,
                                    new JointSpacingAnalysisSettings(set2.Value, trav1.Value.Traverse));


                                // Both spacing series are fitted separately, so one entry carries
                                // two independent lists of distribution fits.
                                output.Add(new SpacingStatistics()
                                {
                                    Traverse = trav.Value.Name,
                                    Set = set.Value.ID,
                                    TrueSpacingDistributionFits = GetStatisticalDistributionFits(trueSpacingResults.ToArray()),
                                    ApparentSpacingDistributionFits = GetStatisticalDistributionFits(apparentSpacingResults.ToArray())
                                });
                            }
                        }
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Follows the same traverse and set pairing as the spacing statistics, but fits the poles'
        /// persistence values instead of distances.
        /// </summary>
        private static List<PersistenceStatistics> GetPersistenceStatistics(EntityManager entityManager, DipsEngine engine, ProtoReference<DataFilter>? filter = null)
        {
            var computeRun = engine.GetComputeRun(filter);
            var output = new List<PersistenceStatistics>();

            foreach (var trav in entityManager.OrientationDataSets.GetAllTrackedStates)
            {
                var trav1 = engine.ProtoRef2TraverseCV[trav.GetProtoReference()];
                if (trav1.Value.Traverse.Traverse is IBoreholeTraverse)
                {
                    foreach (var set in entityManager.Sets.GetAllTrackedStates)
                    {
                        var set2 = engine.ProtoRef2SetCV[set.GetProtoReference()];
                        var setResults = computeRun.Sets.GetResults(set2, false).Value;

                        // Poles without a persistence value are filtered out before the pairs are
                        // built, so only measured persistence enters the fits.
                        var poleData = computeRun.GetPolesProviderDV().Value.GetAllPoles()
                            .Where(x => Equals(x.Traverse, trav1.Value.Traverse) && Equals(x.Set, set2.Value) && x.Persistence.HasValue)
                            .Select(x => (x.Persistence!.Value, x.Quantity)).ToList();

                        if (poleData.Any())
                        {
                            // The mean plane is not used in the persistence fit, yet a set without
                            // one still gets no persistence entry, matching the spacing rule.
                            if (setResults.MeanSetPlane.HasValue)
                            {
                                output.Add(new PersistenceStatistics()
                                {
                                    Traverse = trav.Value.Name,
                                    Set = set.Value.ID,
                                    PersistenceDistributionFits = GetStatisticalDistributionFits(poleData.ToArray())
                                });
                            }
                        }
                    }
                }
            }

            return output;
        }

        private static List<StatisticalDistributionFit> GetStatisticalDistributionFits((double, double)[] inputData)
        {
            // Fits one distribution to the (value, quantity) pairs and scores it with the
            // Kolmogorov-Smirnov D statistic against the same data.
            StatisticalDistributionFit? fitTest1(eStatisticalDistributions dist)
            {
                IStatisticalDistribution? fit = dist switch
                {
                    eStatisticalDistributions.Normal => NormalDistribution.Fit(inputData),
                    eStatisticalDistributions.Uniform => UniformDistribution.Fit(inputData),
                    eStatisticalDistributions.Triangular => TriangularDistribution.Fit(inputData),
                    eStatisticalDistributions.Exponential => ExponentialDistribution.Fit(inputData),
                    eStatisticalDistributions.Lognormal => LognormalDistribution.Fit(inputData),
                    eStatisticalDistributions.Gamma => GammaDistribution.Fit(inputData),
                    eStatisticalDistributions.Beta => BetaDistribution.Fit(inputData),
                    _ => null,
                };

                // A Fit call returning null, or an enum value with no matching case, leaves this
                // distribution out of the result instead of adding an empty entry.
                if (fit is null)
                {
                    return null;
                }

                // Copies the fitted distribution's mean, range, standard deviation and variance so
                // the export does not depend on the fitted object.
                var distFit = new StatisticalDistribution()
                {
                    DistributionFit = dist,
                    Mean = fit.Mean,
                    Minimum = fit.Minimum,
                    Maximum = fit.Maximum,
                    StandardDeviation = fit.StandardDeviation,
                    Variance = fit.Variance,
                };

                return new StatisticalDistributionFit()
                {
                    Distribution = distFit,
                    KolmogorovSmirnovD = KolmogorovSmirnov.ComputeKolmogorovSmirnovD(inputData, fit),
                };
            }

            // The output order follows this list, not the switch; Lognormal comes before
            // Exponential here, so a list of all seven fits has Lognormal fourth.
            var fits = new List<StatisticalDistributionFit?>()
            {
                fitTest1(eStatisticalDistributions.Normal),
                fitTest1(eStatisticalDistributions.Uniform),
                fitTest1(eStatisticalDistributions.Triangular),
                fitTest1(eStatisticalDistributions.Lognormal),
                fitTest1(eStatisticalDistributions.Exponential),
                fitTest1(eStatisticalDistributions.Gamma),
                fitTest1(eStatisticalDistributions.Beta),

            };
            // Drops the distributions that could not be fitted, so the result holds between zero
            // and seven fits.
            return fits.Where(x => x is not null).Select(x => x!).ToList();
        }

        /// <summary>
        /// Registers DipsResults with DataSharingModule on every call, then saves the object to the
        /// given path.
        /// </summary>
        public static void Write(DipsResults dipsOutput, string tarFilePath)
        {
            // Register classes for serialization
            _ = DataSharingModule.Register<DipsResults>()
                .Register();

            DataSharingModule.SaveObject(dipsOutput, tarFilePath, null);
        }

        public static DipsResults Read(string tarFilePath)
        {
            // The loaded object is cast directly, so anything other than a DipsResults raises an
            // InvalidCastException, while a null result is returned as null.
            var obj = DataSharingModule.LoadObject(tarFilePath, typeof(DipsResults));
            return (DipsResults)obj;
        }

    }
}
