/*
 * Builds a chain of cached compute tasks over one shared poles provider. It holds two global mean
 * planes, one set-association result computed from all poles and the ordered set list, and, for
 * each set, an unweighted and a weighted statistics task fed by that association result. Sets are
 * added and removed by index through InsertAt and RemoveAt, which keep the set, settings and both
 * result lists aligned position for position and map each set value to its two tasks.
 * ComputeAllSetsAsync runs the stages in dependency order, and Dispose releases every task and
 * list.
 */
using LORRAVIA.CommonCode;
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.PoleData;
using static DipsData.FeatureAnalysis.SetStatistics;

namespace DipsComputeFlow.Data;

// This set of ComputeTasks handles the most of the overhead of the Set & PSC backend
public class ComputeSets : IDisposable {

    // Global mean pole
    public readonly CachedComputeTask<Maybe<Plane>> UnweightedGlobalMeanPlaneOutput;
    public readonly CachedComputeTask<Maybe<Plane>> WeightedGlobalMeanPlaneOutput;

    // Set List
    public readonly DynamicValueList<Set, DynamicValue<Set>> SetList;

    // Calculate Set Associations
    public readonly CachedComputeTask<SetAssociations> SetAssociationOutput;

    // Individual analysis per Set (Dynamic based on number of sets)
    public readonly DynamicValueList<SetStatisticsSettings, DynamicValue<SetStatisticsSettings>> SetStatisticsSettingsList = new();
    /// <summary>
    /// Parallel to SetList: entry i holds the unweighted results task for the set at index i.
    /// </summary>
    public readonly DynamicValueList<SetStatisticsResults, CachedComputeTask<SetStatisticsResults>> UnweightedSetStatisticsOutputs = new();
    public readonly DynamicValueList<SetStatisticsResults, CachedComputeTask<SetStatisticsResults>> WeightedSetStatisticsOutputs = new();
    /// <summary>
    /// Finds a set's two results tasks (unweighted first, weighted second) by the set's
    /// DynamicValue instance, so GetResults works without knowing the set's index.
    /// </summary>
    private readonly Dictionary<DynamicValue<Set>, (CachedComputeTask<SetStatisticsResults>, CachedComputeTask<SetStatisticsResults>)> set2Results = new();

    /// <summary>
    /// Only the global means and the associations are built here; per-set tasks are created in
    /// InsertAt, so a new instance has no statistics tasks.
    /// </summary>
    public ComputeSets(DynamicValue<IPolesProvider> polesProvider) {
        SetList = new DynamicValueList<Set, DynamicValue<Set>>();


        // Global mean pole
        UnweightedGlobalMeanPlaneOutput = new CachedComputeTask<Maybe<Plane>>(new ComputeGlobalMean(polesProvider, DynamicValue.DynamicValueFromConstant(false)));
        WeightedGlobalMeanPlaneOutput = new CachedComputeTask<Maybe<Plane>>(new ComputeGlobalMean(polesProvider, DynamicValue.DynamicValueFromConstant(true)));

        // Set Associations
        SetAssociationOutput = new CachedComputeTask<SetAssociations>(new ComputeSetAssociations(polesProvider, SetList));
    }
    
    /// <summary>
    /// The index must be valid for all four lists, and a set instance that is already present makes
    /// the final dictionary Add throw an ArgumentException.
    /// </summary>
    public void InsertAt(int index, DynamicValue<Set> set, DynamicValue<SetStatisticsSettings> settings) {
        SetList.Insert(index, set);
        SetStatisticsSettingsList.Insert(index, settings);
        // Both tasks share the set, settings and association output and differ only in the
        // weighted flag.
        var unweightedTask = new CachedComputeTask<SetStatisticsResults>(new ComputeIndividualSetStatistics(set, SetAssociationOutput, settings, DynamicValue.DynamicValueFromConstant(false)));
        UnweightedSetStatisticsOutputs.Insert(index, unweightedTask);
        var weightedTask = new CachedComputeTask<SetStatisticsResults>(new ComputeIndividualSetStatistics(set, SetAssociationOutput, settings, DynamicValue.DynamicValueFromConstant(true)));
        WeightedSetStatisticsOutputs.Insert(index, weightedTask);
        set2Results.Add(set, (unweightedTask, weightedTask));
    }
    
    public void RemoveAt(int index) {
        // SetList.RemoveAt returns the removed set, which is then the key for dropping its
        // dictionary entry.
        var set = SetList.RemoveAt(index);
        SetStatisticsSettingsList.RemoveAt(index);
        // The results tasks are disposed as they leave their lists; the set and settings values
        // are only removed.
        UnweightedSetStatisticsOutputs.RemoveAt(index).Dispose();
        WeightedSetStatisticsOutputs.RemoveAt(index).Dispose();
        set2Results.Remove(set);
    }

    /// <summary>
    /// Throws KeyNotFoundException for a set that was never inserted or has since been removed.
    /// </summary>
    public DynamicValue<SetStatisticsResults> GetResults(DynamicValue<Set> set, bool isWeighted) {
        return isWeighted ? set2Results[set].Item2 : set2Results[set].Item1;
    }

    /// <summary>
    /// Stages run in order: both global means in parallel, then the associations, because every
    /// per-set task reads SetAssociationOutput, then all unweighted set statistics, then all
    /// weighted ones.
    /// </summary>
    public async Task ComputeAllSetsAsync() {
        await Task.WhenAll(
            UnweightedGlobalMeanPlaneOutput.ComputeAsync(),
            WeightedGlobalMeanPlaneOutput.ComputeAsync()
        );
        await SetAssociationOutput.ComputeAsync();
        await Task.WhenAll(UnweightedSetStatisticsOutputs.Select(x => x.ComputeAsync()));
        await Task.WhenAll(WeightedSetStatisticsOutputs.Select(x => x.ComputeAsync()));
    }

    public void Dispose() {
        UnweightedGlobalMeanPlaneOutput.Dispose();
        WeightedGlobalMeanPlaneOutput.Dispose();
        SetAssociationOutput.Dispose();
        SetList.Dispose();
        SetStatisticsSettingsList.Dispose();
        foreach (var task in UnweightedSetStatisticsOutputs) {
            task.Dispose();
        }
        UnweightedSetStatisticsOutputs.Dispose();
        foreach (var task in WeightedSetStatisticsOutputs) {
            task.Dispose();
        }
        WeightedSetStatisticsOutputs.Dispose();
    }
    
    public class ComputeSetAssociations : ComputeTask<IPolesProvider, IEnumerable<Set>, SetAssociations> {

        public ComputeSetAssociations(DynamicValue<IPolesProvider> polesProvider, DynamicValue<IEnumerable<Set>> setList) : base (polesProvider, setList) {}

        protected override SetAssociations ComputeFunction(IPolesProvider polesProvider, IEnumerable<Set> setList) {
            return new SetAssociations(polesProvider.GetAllPoles(), setList);
        }
    }

    public class ComputeIndividualSetStatistics : ComputeTask<Set, SetAssociations, SetStatisticsSettings, bool, SetStatisticsResults> {
        public ComputeIndividualSetStatistics(DynamicValue<Set> set, DynamicValue<SetAssociations> setAssociations, DynamicValue<SetStatisticsSettings> settings, DynamicValue<bool> weighted) : base(set, setAssociations, settings, weighted) {}
        
        protected override SetStatisticsResults ComputeFunction(Set set, SetAssociations setAssociations, SetStatisticsSettings setStatisticsSettings, bool weighted) {
            // Statistics come only from the poles associated with this set, and the pole and entry
            // counts are returned even when there is no mean or Fisher K.
            Set.ComputeSetStatistics(setAssociations.GetPolesInSet(set, true).ToList(), weighted, setStatisticsSettings.Percentiles, out int numPoles, out int numEntries, out Maybe<TrendPlunge> meanPole, out Maybe<double> fisherK, out var variabilityAngles, out var confidenceAngles);
            // When Fisher K has a value, one entry is built per requested percentile, reading both
            // angle lists at the same index; with percentiles [68.26, 95.44] that gives two
            // entries in that order. When Fisher K is None, the set statistics are None too.
            var setStatistic = fisherK.Map(fk => {
                var results = new SetVariabilityAndConfidenceResults[setStatisticsSettings.Percentiles.Count];
                for (int i = 0; i < setStatisticsSettings.Percentiles.Count; i++) {
                    results[i] = new SetVariabilityAndConfidenceResults(setStatisticsSettings.Percentiles[i], variabilityAngles[i].Value, confidenceAngles[i].Value);
                }

                return new SetStatistics(fk, results);
            });
            return new SetStatisticsResults(set, numEntries, numPoles, meanPole, setStatistic);
        }
    }

    public class ComputeGlobalMean : ComputeTask<IPolesProvider, bool, Maybe<Plane>> {
        public ComputeGlobalMean(DynamicValue<IPolesProvider> polesProvider, DynamicValue<bool> weighted) : base(polesProvider, weighted) {}

        protected override Maybe<Plane> ComputeFunction(IPolesProvider polesProvider, bool weighted) {
            // A mean pole with no value becomes None; otherwise the pole is turned into its plane.
            var meanPole = ComputeMeanPolePlane(polesProvider.GetAllPoles(), weighted);
            return meanPole.HasValue ? new Plane(meanPole.Value) : Maybe<Plane>.None;
        }
    }
}
