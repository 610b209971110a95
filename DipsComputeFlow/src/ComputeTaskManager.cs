using DipsComputeFlow.Data;
using DipsData.FeatureAnalysis;
using LORRAVIA.CommonCode;

namespace DipsComputeFlow;

/// <summary>
/// Pole filter, associates poles from set and user planes.
/// </summary>
/// <typeparam name="TFilter"></typeparam>
public class ComputeTaskManager<TFilter> : IDisposable
{
    /// <summary>
    /// Shared with the unfiltered run's traverses; filtered runs do not use it.
    /// </summary>
    private readonly DynamicValue<double> MinimumBiasAngle;

    /// <summary>
    /// Creates a new <see cref="ComputeTaskManager{TFilter}"/>.
    /// </summary>
    /// <param name="minimumBiasAngle"></param>
    public ComputeTaskManager(DynamicValue<double> minimumBiasAngle)
    {
        MinimumBiasAngle = minimumBiasAngle;
        // this compute run hosts the non-filterable data like statistical sets.
        UnfilteredComputeRun = new UnfilteredPolesComputeRun(MinimumBiasAngle);
    }

    /// <summary>
    /// Compute run hosting statistical sets and other pole data that 
    /// was not subjected to the filtering process in the filtered
    /// compute runs.
    /// </summary>
    public readonly UnfilteredPolesComputeRun UnfilteredComputeRun;

    /// <summary>
    /// Each filtered run owns its own compute tasks but shares the same set, plane and fold
    /// definitions with the unfiltered run.
    /// </summary>
    public readonly Dictionary<TFilter, FilteredPolesComputeRun> Filter2ComputeRuns = new Dictionary<TFilter, FilteredPolesComputeRun>();

    /// <summary>
    /// Throws on a duplicate filter key from Dictionary.Add, but only after the new run and its
    /// copied lists are built, so that run is never disposed.
    /// </summary>
    public FilteredPolesComputeRun AddFilter(
        TFilter filter,
        DynamicValue<IPolesProvider> filterPolesProvider)
    {
        // Run set our initial value.
        var polesComputeRun = new FilteredPolesComputeRun(
            filterPolesProvider);

        // Copy in the set list definition
        for (var i = 0; i < UnfilteredComputeRun.Sets.SetList.Count; i++)
        {
#pragma warning disable CA2021
            // Inserting at i in increasing order rebuilds the same ordering as the unfiltered
            // lists, so indices stay aligned for later InsertAt and RemoveAt calls.
            polesComputeRun.Sets.InsertAt(
                i,
                UnfilteredComputeRun.Sets.SetList[i],
                UnfilteredComputeRun.Sets.SetStatisticsSettingsList[i]);
#pragma warning restore CA2021
        }

        // Copy in the user planes
        for (var i = 0; i < UnfilteredComputeRun.UserPlanes.UserPlaneList.Count; i++)
        {
#pragma warning disable CA2021
            polesComputeRun.UserPlanes.InsertAt(i, UnfilteredComputeRun.UserPlanes.UserPlaneList[i]);
#pragma warning restore CA2021
        }

        // Copy in the fold list
        for (var i = 0; i < UnfilteredComputeRun.Folds.FoldList.Count; i++)
        {
#pragma warning disable CA2021
            polesComputeRun.Folds.InsertAt(i, UnfilteredComputeRun.Folds.FoldList[i]);
#pragma warning restore CA2021
        }

        // Registered last, so a throw during copying leaves the dictionary unchanged.
        Filter2ComputeRuns.Add(filter, polesComputeRun);

        return polesComputeRun;
    }

    public bool ContainsFilter(TFilter filter)
        => Filter2ComputeRuns.ContainsKey(filter);

    public void RemoveFilter(TFilter filter)
    {
        // Throws KeyNotFoundException for an unknown filter, before anything is removed.
        Filter2ComputeRuns[filter].Dispose();
        Filter2ComputeRuns.Remove(filter);
    }

    public void ClearFilters()
    {
        foreach (var i in Filter2ComputeRuns.Values)
        {
            i.Dispose();
        }
        Filter2ComputeRuns.Clear();
    }

    public async Task ComputeUnfiltered()
    {
        await UnfilteredComputeRun.ComputeAll();
    }

    public async Task ComputeFiltered()
    {
        // Filtered runs compute concurrently; each still computes its own steps in order.
        await Task.WhenAll(Filter2ComputeRuns.Values.Select(x => x.ComputeAll()));
    }

    /// <summary>
    /// Every run gets the same index, so all set lists must already be the same length and order.
    /// </summary>
    public void SetInsertAt(int index, DynamicValue<Set> set, DynamicValue<SetStatisticsSettings> settings)
    {
        // setting transfer to the primary pole compute run.
        UnfilteredComputeRun.Sets.InsertAt(index, set, settings);

        // Setting transfer to the filtered pole compute runs.
        foreach (var i in Filter2ComputeRuns.Values)
        {
            i.Sets.InsertAt(index, set, settings);
        }
    }

    /// <summary>
    /// Removes by index from every run; if lists ever drift out of alignment, different sets get
    /// removed.
    /// </summary>
    public void SetRemoveAt(int index)
    {
       
        // setting transfer to the primary pole compute run.
        UnfilteredComputeRun.Sets.RemoveAt(index);

        // Setting transfer to the filtered pole compute runs.
        foreach (var i in Filter2ComputeRuns.Values)
        {
            i.Sets.RemoveAt(index);
        }
    }

    public void UserPlaneInsertAt(int index, DynamicValue<Plane> userPlane)
    {
        UnfilteredComputeRun.UserPlanes.InsertAt(index, userPlane);

        // user plane transfer to the filtered pole compute runs.
        foreach (var i in Filter2ComputeRuns.Values)
        {
            i.UserPlanes.InsertAt(index, userPlane);
        }
    }

    public void UserPlaneRemoveAt(int index)
    {
        UnfilteredComputeRun.UserPlanes.RemoveAt(index);
        // user plane transfer to the filtered pole compute runs.
        foreach (var i in Filter2ComputeRuns.Values)
        {
            i.UserPlanes.RemoveAt(index);
        }
    }

    public void FoldInsertAt(int index, DynamicValue<Fold> fold)
    {
        UnfilteredComputeRun.Folds.InsertAt( index, fold);
        // fold transfer to the filtered pole compute runs.
        foreach (var i in Filter2ComputeRuns.Values)
        {
            i.Folds.InsertAt(index, fold);
        }
    }

    public void FoldRemoveAt(int index)
    {
        UnfilteredComputeRun.Folds.RemoveAt(index);
        // fold transfer to the filtered pole compute runs.
        foreach (var i in Filter2ComputeRuns.Values)
        {
            i.Folds.RemoveAt(index);
        }
    }

    /// <summary>
    /// The filter dictionary is not cleared, so the disposed runs stay reachable through
    /// Filter2ComputeRuns.
    /// </summary>
    public void Dispose()
    {
        UnfilteredComputeRun.Dispose();
        foreach (var i in Filter2ComputeRuns.Values) i.Dispose();
    }
}
