using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxroLia;
using DipsData.BearingData;
using DipsData.PoleData;

namespace DipsProject.AutomaticClusterAnalysis;

/// <summary>
/// Cluster labels on unclustered <see cref="Pole"/> rows that are excluded from automatic clustering.
/// </summary>
public static class AutomaticClusterAnalysisMissingData
{
    /// <summary>
    /// Distinct from labels the clustering itself produces, so excluded rows can be told apart from
    /// clustered ones and from outliers.
    /// </summary>
    public const int ExcludedMissingDataLabel = -2;

    /// <summary>
    /// DIPS requires every displayed pole to have dip and dip direction; other columns are checked separately.
    /// This matches pole validity: both in-range and orientation-vector-valid orientation (not placeholder).
    /// </summary>
    public static bool HasValidOrientationForClustering(Pole pole)
    {
        // Any exception while building the vector counts as invalid orientation rather than
        // stopping the analysis.
        try
        {
            Vector3D v = pole.GetPoleVector3D();
            if (double.IsNaN(v.X) || double.IsNaN(v.Y) || double.IsNaN(v.Z) ||
                double.IsInfinity(v.X) || double.IsInfinity(v.Y) || double.IsInfinity(v.Z))
            {
                return false;
            }

            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Whether this row can be used for clustering: valid pole data and every selected extra column has a value.
    /// </summary>
    public static bool IsPoleCompleteForClustering(
        Pole pole,
        IEnumerable<ExtraColumnOption> numericExtraColumns,
        IEnumerable<ExtraColumnOption> categoricalExtraColumns,
        Func<Pole, IColumnVM, double?> getNumericValueFromPole,
        Func<Pole, IColumnVM, string> getStringValueFromPole)
    {
        if (!HasValidOrientationForClustering(pole))
        {
            return false;
        }

        // Only selected columns count; an unselected column with blanks never excludes a row.
        foreach (ExtraColumnOption c in numericExtraColumns.Where(c => c.IsSelected))
        {
            if (!getNumericValueFromPole(pole, c.Column).HasValue)
            {
                return false;
            }
        }

        foreach (ExtraColumnOption c in categoricalExtraColumns.Where(c => c.IsSelected))
        {
            // An empty string counts as missing, the same as null.
            if (string.IsNullOrEmpty(getStringValueFromPole(pole, c.Column)))
            {
                return false;
            }
        }

        return true;
    }

    public static (List<Pole> Poles, List<int> OriginalIndices) GetCompletePolesForClustering(
        IReadOnlyList<Pole> allPoles,
        IEnumerable<ExtraColumnOption> numericExtraColumns,
        IEnumerable<ExtraColumnOption> categoricalExtraColumns,
        Func<Pole, IColumnVM, double?> getNumericValueFromPole,
        Func<Pole, IColumnVM, string> getStringValueFromPole)
    {
        List<Pole> poles = new List<Pole>();
        List<int> originalIndices = new List<int>();
        // Indices are collected in ascending order, so OriginalIndices[i] is the full-list
        // position of Poles[i]; ExpandClusteringResultsToFullPoleList relies on this pairing.
        for (int i = 0; i < allPoles.Count; i++)
        {
            if (IsPoleCompleteForClustering(allPoles[i], numericExtraColumns, categoricalExtraColumns,
                    getNumericValueFromPole, getStringValueFromPole))
            {
                poles.Add(allPoles[i]);
                originalIndices.Add(i);
            }
        }

        return (poles, originalIndices);
    }

    /// <summary>
    /// Display names for the "pole data" slot and each selected extra column (same ids as the collection columns:
    /// <c>"Pole data"</c>, <see cref="ExtraColumnOption.DisplayName"/>).
    /// Adds a name only if at least one row fails that field's completeness rule.
    /// </summary>
    public static IReadOnlyList<string> GetMissingDataFieldNames(
        List<Pole> poles,
        IEnumerable<ExtraColumnOption> numericExtraColumns,
        IEnumerable<ExtraColumnOption> categoricalExtraColumns,
        Func<Pole, IColumnVM, double?> getNumericValueFromPole,
        Func<Pole, IColumnVM, string> getStringValueFromPole)
    {
        List<string> names = new List<string>();

        // Uses the same rules as IsPoleCompleteForClustering, so a name is listed only if some row
        // would be excluded for that field.
        if (poles.Any(p => !HasValidOrientationForClustering(p)))
        {
            names.Add("Pole data");
        }

        foreach (ExtraColumnOption c in numericExtraColumns.Where(x => x.IsSelected))
        {
            if (poles.Any(p => !getNumericValueFromPole(p, c.Column).HasValue))
            {
                names.Add(c.DisplayName);
            }
        }

        foreach (ExtraColumnOption c in categoricalExtraColumns.Where(x => x.IsSelected))
        {
            if (poles.Any(p => string.IsNullOrEmpty(getStringValueFromPole(p, c.Column))))
            {
                names.Add(c.DisplayName);
            }
        }

        return names;
    }

    /// <summary>
    /// Dialog copy when some rows lack required fields: only the named fields have incomplete rows;
    /// put <paramref name="rowsUsedForClustering" /> and <paramref name="totalRowCount" /> in the bullet intro,
    /// then the Continue line.
    /// </summary>
    public static string BuildMissingDataProceedPrompt(
        IReadOnlyList<string> missingFieldNames,
        int totalRowCount,
        int rowsUsedForClustering)
    {
        // Guarantees the excluded count below is never negative; e.g. 120 total and 95 used gives
        // 25 excluded.
        if (rowsUsedForClustering < 0 || rowsUsedForClustering > totalRowCount)
        {
            throw new ArgumentOutOfRangeException(nameof(rowsUsedForClustering));
        }

        int excludedRowCount = totalRowCount - rowsUsedForClustering;
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("The following columns have at least one row with incomplete data:");
        sb.AppendLine();
        foreach (string name in missingFieldNames)
        {
            sb.AppendLine($"  • {name}");
        }

        sb.AppendLine();

        sb.AppendLine($"{excludedRowCount} row(s) will be excluded from clustering.");

        sb.AppendLine($"{rowsUsedForClustering} row(s) will be used for clustering.");
        sb.AppendLine();
        sb.Append("Do you want to continue?");
        return sb.ToString();
    }

    /// <summary>
    /// Maps labels from the algorithm on the subset back to the full pole list. The subset order is such that original index in
    /// the whole pole list for subset index <c>i</c> is <c>subsetToFullOriginalIndices[i]</c>.
    /// </summary>
    /// <param name="subsetResults">The keys are clusters analyzed. For instance, if testing for both 3 and 4 clusters, the keys would be 3 and 4.</param>
    public static IDictionary<int, ModelResults> ExpandClusteringResultsToFullPoleList(
        IDictionary<int, ModelResults> subsetResults,
        int fullCount,
        IReadOnlyList<int> subsetToFullOriginalIndices)
    {
        Dictionary<int, ModelResults> expanded = new();
        // Iterating in key order keeps insertion order predictable for callers that enumerate the
        // result.
        foreach (KeyValuePair<int, ModelResults> kvp in subsetResults.OrderBy(x => x.Key))
        {
            // The results from one analyzed configuration (consisting of use case and numClusters)
            ModelResults sub = kvp.Value;

            // A cluster label for each pole in the subset of poles used for the current configuration
            int[] subLabels = sub.LabelsOutliers;

            // All cluster labels in the subset
            int[] subAllLabels = sub.AllLabels;
            // Every row starts as excluded and is overwritten only if it was in the subset; e.g.
            // full 5, subset indices [0,2,4] leaves rows 1 and 3 at -2.
            int[] fullLabels = new int[fullCount];
            for (int f = 0; f < fullCount; f++)
            {
                fullLabels[f] = ExcludedMissingDataLabel;
            }

            // Assign the subset label to each and every pole
            for (int j = 0; j < subLabels.Length; j++)
            {
                // Assumes subLabels is no longer than the index map; a longer label array throws
                // IndexOutOfRangeException.
                fullLabels[subsetToFullOriginalIndices[j]] = subLabels[j];
            }

            int[]? fullAllLabels = null;
            // AllLabels is expanded only when it lines up one-to-one with the subset; otherwise
            // the subset array is passed through unchanged and its length differs from fullCount.
            if (subAllLabels is not null && subAllLabels.Length == subLabels.Length)
            {
                fullAllLabels = new int[fullCount];
                for (int f = 0; f < fullCount; f++)
                {
                    fullAllLabels[f] = ExcludedMissingDataLabel;
                }

                for (int j = 0; j < subAllLabels.Length; j++)
                {
                    fullAllLabels[subsetToFullOriginalIndices[j]] = subAllLabels[j];
                }
            }

            // Scores are copied as computed on the subset; they describe only the clustered rows,
            // not the excluded ones.
            expanded[kvp.Key] = new ModelResults
            {
                LabelsOutliers = fullLabels,
                AllLabels = fullAllLabels ?? sub.AllLabels,
                FuzzyHypervolume = sub.FuzzyHypervolume,
                SilhouetteScore = sub.SilhouetteScore,
                DunnIndex = sub.DunnIndex,
                SilhouetteScoreOutliers = sub.SilhouetteScoreOutliers,
                DunnIndexOutliers = sub.DunnIndexOutliers,
                QuantizationError = sub.QuantizationError,
                GBest = sub.GBest,
            };
        }

        return expanded;
    }
}
