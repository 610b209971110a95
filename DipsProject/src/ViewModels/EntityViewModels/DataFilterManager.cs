/*
 * Owns the tracked set of data filters and, for each filter, a writable pole provider registered
 * with the engine. An added filter gets a provider filled from the processed poles matching its
 * filter string. A removed filter is unregistered and forgotten. When processed data updates or a
 * filter is edited, every provider is refilled and filter computation runs again.
 */
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsComputeFlow.Data;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.EntityViewModels;

public class DataFilterManager
{
    public readonly StateTrackedSet<DataFilter> DataFilters;
    private readonly DipsEngine dipsEngine;
    private readonly IProvideProcessedDipsData processedData;
    private readonly IMessenger messenger;
    /// <summary>
    /// Entries are added in DataFilterAdded and removed in DataFilterRemoved. The engine holds the
    /// same provider object, so replacing its Value reaches the engine.
    /// </summary>
    private readonly Dictionary<ITrackableSetItem<DataFilter>, 
        WriteableDynamicValue<IPolesProvider>> filterToPolesProvider = new();
    
    public DataFilterManager(ProjectData? projectData, DipsEngine dipsEngine, Project p,
        IProvideProcessedDipsData processedData, IUndoRedoManager undoRedoManager)
    {
        this.dipsEngine = dipsEngine;
        this.processedData = processedData;
        this.messenger = p.messenger;

        // The set starts from the project's saved filter references, or empty when projectData is
        // null. It is given a protobuf deep-clone function, the filter Name and RunComputeFilters.
        DataFilters = new StateTrackedSet<DataFilter>("Data Filters",
            projectData?.dataFilters ?? new List<AppAPI.ProtoReference<DataFilter>>(),
            filterData => ProtoBuf.Serializer.DeepClone(filterData), data => data.Name, undoRedoManager, dipsEngine.RunComputeFilters);
        
        TrackableSet.TrackSet(DataFilters, DataFilterAdded, DataFilterRemoved);
        // Deleted filters are also passed to the project's HandleDeleteFilter.
        DataFilters.TrackSetInAction(null, p.HandleDeleteFilter);
        DataFilters.Edited += OnFilterEdited;

        processedData.ProcessedDataUpdated += OnProcessedDataUpdated;
    }
    
    private void DataFilterAdded(ITrackableSetItem<DataFilter> newItem)
    {
        // A null result from GetFilteredProcessedPoles becomes an empty list, so a provider always
        // holds a list.
        var preProcessedData = processedData.GetFilteredProcessedPoles(newItem.Value.FilterString)?.Select(x => 
            x.PlanarInfo).ToList() ?? new List<PoleWithExtraData>();
        
        var provider = new WriteableDynamicValue<IPolesProvider>(new FilteredPolesProvider(preProcessedData));
        // The indexer overwrites any earlier provider for the same item.
        filterToPolesProvider[newItem] = provider;
        dipsEngine.AddFilter(newItem, provider);
    }

    private void DataFilterRemoved(ITrackableSetItem<DataFilter> oldItem)
    {
        dipsEngine.RemoveFilter(oldItem);
        filterToPolesProvider.Remove(oldItem);
    }

    private void OnProcessedDataUpdated(IProvideProcessedDipsData pd)
    {
        // Update all existing filter providers with new data
        foreach (var kvp in filterToPolesProvider)
        {
            var preProcessedData = processedData.GetFilteredProcessedPoles(kvp.Key.Value.FilterString)?.Select(x => 
                x.PlanarInfo).ToList() ?? new List<PoleWithExtraData>();
            // Replaces the value inside the existing provider, not the dictionary entry, so the
            // engine's registration stays valid.
            kvp.Value.Value = new FilteredPolesProvider(preProcessedData);
        }
        
        // Runs once, after every provider is refilled.
        dipsEngine.RunComputeFilters();
    }
    
    private void OnFilterEdited(ITrackableSetItem<DataFilter> filter)
    {
        // An edited filter string passes other poles: the providers are refilled and computed again.
        OnProcessedDataUpdated(processedData);
        // Sent on the project's messenger, where the project's processed data listens.
        messenger.Send(new DataFilterChangedMessage(filter.GetProtoReference()));
    }
}
