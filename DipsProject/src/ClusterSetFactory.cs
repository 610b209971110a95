/*
 * Turns pole orientation data into project set entities through two clustering routes. The manual
 * route runs fuzzy clustering seeded with user initial guesses, groups poles by the center each
 * was assigned to, and wraps each non-empty group in a circular set window. The automatic route
 * checks that no pole lacks the data it will use, runs fuzzy clustering for every cluster count in
 * a range, and keeps the result with the lowest fuzzy hypervolume. Its labels are then turned into
 * cluster set windows. Finished sets reach the entity manager as one combined, renamed action run
 * with Do.
 */
using System.Drawing;
using AppAPI;
using DipsAPI;
using LORRAVIA.CommonCode;
using IxroLia;
using DipsComputeFlow.Data;
using DipsData;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.PoleData;
using DipsProject.ViewModels.EntityViewModels;
using CoreTypes = DipsAPI.CoreTypes;
using TrendPlunge = DipsData.BearingData.TrendPlunge;
using SetStatisticsSettings = DipsAPI.SetStatisticsSettings;

namespace DipsProject;

/// <summary>
/// Holds no fields, so its methods share no state and depend only on their arguments.
/// </summary>
public static class ClusterSetFactory
{
    /// <summary>
    /// Returns either the sets or an error message, never both. The name callback runs once per
    /// non-empty cluster, so skipped clusters use up no names.
    /// </summary>
    public static (List<SetEntityInfo>? Sets, string? Error) BuildManualClusterSets(
        List<Pole> allPoles,
        ManualClusterAnalysisSettings settings,
        Func<string> getNextUniqueName)
    {
        // Initial guesses and the maximum cluster size are converted to radians before clustering.
        // A false return means no usable centers or assignments, so the method stops here.
        if (!FuzzyClusterAnalysis.ComputeFuzzyClustersFromInitialGuesses(
            allPoles,
            settings.InitialGuesses.Select(x => new TrendPlunge(x.Trend.AngleRadians, x.Plunge.AngleRadians)).ToArray(),
            settings.MaximumClusterSize.AngleRadians,
            out var finalClusterCenters,
            out var poleCentroidValues))
        {
            return (null, "Fuzzy clustering algorithm failed to converge.");
        }

        var newManualClusterSets = new List<SetEntityInfo>();
        // The entries of poleCentroidValues line up by position with allPoles, and each holds the
        // index of the center its pole was assigned to. Every center scans every pole.
        for (var i = 0; i < finalClusterCenters.Length; i++)
        {
            var mask = new List<Pole>();
            for (var j = 0; j < poleCentroidValues.Length; j++)
            {
                if (poleCentroidValues[j] == i)
                {
                    mask.Add(allPoles[j]);
                }
            }

            // A center with no assigned poles produces no set, so the output can hold fewer sets
            // than there were centers.
            if (mask.Count <= 0)
            {
                continue;
            }

            var name = getNextUniqueName();
            var clusterCenter = new TrendPlunge(finalClusterCenters[i]);
            var clusterCenterVec = clusterCenter.GetVector3D();

            // Poles are axial, so the center may point into either hemisphere. Poles within 90
            // degrees of the center (dot >= 0, zero included) are counted against the rest. With 2
            // on the center's side and 5 opposite, the center is reversed. A 3-to-3 tie keeps the
            // original direction.
            var scaledCount = mask.Count(p => clusterCenterVec.Dot(p.GetPoleVector3D()) >= 0);
            var reverseCount = mask.Count - scaledCount;
            if (reverseCount > scaledCount)
            {
                clusterCenter = clusterCenter.ReverseDirection();
            }

            // Center and cone angle come back in radians and are converted to AngleData below.
            var circularWindow = FuzzyClusterAnalysis.ComputeCircularWindow(mask, clusterCenter);

            // The set and its window share one name and one color. The statistics settings object
            // is reused from the manual settings, not rebuilt.
            newManualClusterSets.Add(new SetEntityInfo
            {
                Color = settings.EntityColor,
                ID = name,
                SetWindowEntityInfo = new SetWindowEntityInfo
                {
                    Color = settings.EntityColor,
                    SetWindowType = eSetWindowType.Circular,
                    CircularSetWindow = new DipsAPI.CircularWindow
                    {
                        ID = name,
                        Center = new DipsAPI.TrendPlunge
                        {
                            Trend = CoreTypes.AngleData.FromRadians(circularWindow.Center.Trend),
                            Plunge = CoreTypes.AngleData.FromRadians(circularWindow.Center.Plunge)
                        },
                        ConeAngle = CoreTypes.AngleData.FromRadians(circularWindow.ConeAngle)
                    },
                    StatisticsSettings = settings.SetStatisticsSettings
                }
            });
        }

        return (newManualClusterSets, null);
    }

    /// <summary>
    /// Returns null when nothing is missing. Otherwise it returns one message naming every column
    /// in which at least one pole lacks a value.
    /// </summary>
    public static string? ValidateNoMissingClusteringData(List<Pole> poles, bool isWeighted, IList<IColumnVM>? numericColumns = null, IList<IColumnVM>? catColumns = null)
    {
        var missingColumns = new List<string>();

        // A NaN in any vector component counts as missing orientation.
        var missingOrientationData = poles.Any(pole => pole.GetPoleVector3D() is var q && (double.IsNaN(q.X) || double.IsNaN(q.Y) || double.IsNaN(q.Z)));
        if (missingOrientationData)
        {
            missingColumns.Add("Orientation (Dip/Dip Direction)");
        }

        var missingQuantity = poles.Any(pole => double.IsNaN(pole.GetQuantity(isWeighted)));
        if (missingQuantity)
        {
            missingColumns.Add("Quantity");
        }

        if (numericColumns is not null)
        {
            foreach (var column in numericColumns)
            {
                // A pole that is not a PoleWithExtraData counts as missing for every extra column.
                // A double value is missing only when it is NaN. Any other value must be non-null,
                // and its ToString text must parse with double.TryParse, which uses the current
                // culture. So "12.5" passes, while "" or "abc" counts as missing.
                var missingColumnData = poles.Any(pole => pole is not PoleWithExtraData p || 
                                                         (column.GetDataFromPole(p) is var value &&
                                                          (value is double d ? 
                                                             double.IsNaN(d) :
                                                             value is null || 
                                                             !double.TryParse(value.ToString(), out _))));
                if (missingColumnData)
                {
                    missingColumns.Add(column.HeaderNoUnit);
                }
            }
        }

        if (catColumns is not null)
        {
            foreach (var column in catColumns)
            {
                // A categorical value is missing when it is null or its text is empty.
                var missingColumnData = poles.Any(pole => pole is not PoleWithExtraData p || 
                                                         (column.GetDataFromPole(p) is var value &&
                                                          (value is null || string.IsNullOrEmpty(value.ToString()))));
                if (missingColumnData)
                {
                    missingColumns.Add(column.HeaderNoUnit);
                }
            }
        }

        if (missingColumns.Count == 0)
        {
            return null;
        }

        // For example, both the orientation and quantity checks failing gives "Column(s)
        // 'Orientation (Dip/Dip Direction)', 'Quantity' contain missing data...".
        var columnNamesString = string.Join(", ", missingColumns.Select(c => $"'{c}'"));
        return $"Column(s) {columnNamesString} contain missing data. Please fill in all missing data points before running automatic cluster analysis.";
    }

    /// <summary>
    /// Orientation goes in as X/Y/Z triples of each pole vector, and quantity goes in as weighted
    /// or unweighted per the settings. Both lists stay index-aligned with allPoles.
    /// </summary>
    public static (ModelResults? Results, string? Error) RunAutomaticClustering(
        List<Pole> allPoles,
        AutomaticClusterAnalysisSettings settings,
        IList<double[]>? numericData = null,
        IList<double>? minNumericData = null,
        IList<double>? maxNumericData = null,
        IList<string[]>? catData = null)
    {
        var orientationData = allPoles
            .Select(pole =>
            {
                var vec = pole.GetPoleVector3D();
                return new[] { vec.X, vec.Y, vec.Z };
            })
            .ToList();

        var quantityData = allPoles.Select(pole => pole.GetQuantity(settings.IsWeighted)).ToList();

        // A percent is turned into a fraction, so 20 becomes 0.2.
        double minimumMembershipDegree = settings.MinimumMembershipDegreePercent / 100.0;

        ModelResults? bestResults = null;
        // Starting at MaxValue lets the first finite hypervolume win. Counts are tried upward and
        // the test is strict, so ties keep the smaller count. Hypervolumes of 5.1, 4.2 and 4.2 for
        // 2, 3 and 4 clusters pick 3. A NaN hypervolume never wins.
        var bestScore = double.MaxValue;

        for (var numClusters = settings.MinNumClusters; numClusters <= settings.MaxNumClusters; numClusters++)
        {
            var results = FuzzyClustering.Run(
                numClusters,
                settings.FuzzinessParameter,
                settings.NumberOfRuns,
                settings.ConvergenceTolerance,
                settings.MaxIterations,
                settings.RandomSeed,
                quantityData,
                minimumMembershipDegree,
                null,
                orientationData,
                numericData,
                minNumericData,
                maxNumericData,
                catData);

            if (results.FuzzyHypervolume < bestScore)
            {
                bestScore = results.FuzzyHypervolume;
                bestResults = results;
            }
        }

        // This is reached when MinNumClusters exceeds MaxNumClusters, or when no run scored below
        // MaxValue.
        if (bestResults is null)
        {
            return (null, "Cluster analysis failed. No valid results produced.");
        }

        return (bestResults, null);
    }

    /// <summary>
    /// clusterLabels is indexed in step with allPoles, and negative labels are left out of every
    /// set. Names run on from stateIdx, so with ("Set", 4) the sets become "Set 4", "Set 5" and so
    /// on. The counter is a local copy, and the caller sees no change to it.
    /// </summary>
    public static List<SetEntityInfo> BuildAutomaticClusterSets(
        List<Pole> allPoles,
        int[] clusterLabels,
        AutomaticClusterAnalysisSettings settings,
        Color[] defaultColors,
        (string stateName, int stateIdx) idTuple)
    {
        var sortedClusterIDs = clusterLabels.Distinct().Where(c => c >= 0).OrderBy(c => c).ToList();
        var (stateName, stateIdx) = idTuple;
        var newAutomaticClusterSets = new List<SetEntityInfo>();

        foreach (var clusterID in sortedClusterIDs)
        {
            // The indexed Where pairs each pole with the label at the same position.
            var clusterPoles = allPoles.Where((pole, index) => clusterLabels[index] == clusterID).ToList();
            if (clusterPoles.Count == 0)
            {
                continue;
            }

            // The palette must not be empty. With 10 colors, cluster 12 gets color 2, so colors
            // repeat for large IDs.
            var clusterColor = defaultColors[clusterID % defaultColors.Length];
            var name = $"{stateName} {stateIdx++}";
            var clusterWindow = new DipsData.FeatureAnalysis.ClusterWindow(clusterPoles);

            // Each window gets its own list copy of all labels, plus the settings, member
            // bearings, a computed center and a wrap flag. The bearings and center are stored in
            // radians through AngleData.
            var newClusterSetWindow = new DipsAPI.ClusterWindow
            {
                ID = name,
                ClusterID = clusterID,
                ClusterLabels = clusterLabels.ToList(),
                ClusterSettings = settings,
                ClusterBearings = clusterPoles.Select(pole => new DipsAPI.TrendPlunge
                {
                    Trend = CoreTypes.AngleData.FromRadians(pole.GetPoleBearing().Trend),
                    Plunge = CoreTypes.AngleData.FromRadians(pole.GetPoleBearing().Plunge)
                }).ToList(),
                ClusterCenter = new DipsAPI.TrendPlunge
                {
                    Trend = CoreTypes.AngleData.FromRadians(clusterWindow.GetClusterCenter().Trend),
                    Plunge = CoreTypes.AngleData.FromRadians(clusterWindow.GetClusterCenter().Plunge)
                },
                IsWrappedCluster = clusterWindow.IsWrapped()
            };

            newAutomaticClusterSets.Add(new SetEntityInfo
            {
                ID = name,
                Color = clusterColor,
                SetWindowEntityInfo = new SetWindowEntityInfo
                {
                    Color = clusterColor,
                    SetWindowType = eSetWindowType.Cluster,
                    ClusterSetWindow = newClusterSetWindow,
                    StatisticsSettings = new SetStatisticsSettings
                    {
                        OneStdDev = true,
                        TwoStdDev = true,
                        ThreeStdDev = true,
                        UseCustomInterval = false,
                        CustomInterval = 0.95
                    }
                }
            });
        }

        return newAutomaticClusterSets;
    }

    public static void AddManualClusterSetsToProject(EntityManager entityManager, List<ProtoReference<SetEntityInfo>> setRefs)
    {
        // Aggregate without a seed throws on an empty sequence, so empty input returns before any
        // action is built.
        if (!setRefs.Any())
        {
            return;
        }

        // Each reference is appended to the end of Sets, and all appends run as one action under a
        // single name.
        var aggregatedAction = setRefs
            .Select(setRef => entityManager.Sets.Append(setRef))
            .Aggregate((acc, next) => acc.Append(next));

        aggregatedAction.Rename("Add manual cluster analysis sets").Do();
    }

    public static void AddOrReplaceAutomaticClusterSetsInProject(EntityManager entityManager, List<SetEntityInfo> sets, bool replaceExisting)
    {
        // Returns early for the same reason as above: Aggregate needs at least one insert action.
        if (!sets.Any())
        {
            return;
        }

        // Each new set is inserted at position 0, the front of the set list.
        var aggregatedActions = sets
            .Select(setEntityInfo => entityManager.Sets.Insert(ProtoReference<SetEntityInfo>.Create(setEntityInfo), 0))
            .Aggregate((acc, next) => acc.Append(next));

        if (!replaceExisting)
        {
            aggregatedActions.Rename("Add automatic cluster analysis sets").Do();
            return;
        }

        // This selects every existing set whose window type is Cluster, not only sets from an
        // earlier run.
        var setsToRemove = entityManager.SetInfos
            .Where(setInfo => setInfo.TrackedSetItem.Value.SetWindowEntityInfo.SetWindowType == eSetWindowType.Cluster)
            .ToList();

        if (!setsToRemove.Any())
        {
            aggregatedActions.Rename("Add automatic cluster analysis sets").Do();
            return;
        }

        // Removal actions are built in the reverse of their SetInfos order and combined. The
        // inserts are appended after them, so old cluster sets go before new ones arrive, all in
        // one action.
        setsToRemove
            .AsEnumerable()
            .Reverse()
            .Select(setInfo => setInfo.TrackedSetItem.RemoveSelf())
            .Aggregate((acc, next) => acc.Append(next))
            .Append(aggregatedActions)
            .Rename("Replace automatic cluster analysis sets")
            .Do();
    }
}
