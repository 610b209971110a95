/*
 * Removes cluster-type set windows from the entity manager when the data they were built from
 * changes. Any addition, edit or removal of an orientation data set removes every cluster set.
 * Removing or editing a data filter removes only the cluster sets whose cluster window points at
 * that filter. The removals are chained into one action under a single name and run once. The
 * constructor subscribes to the five events and Dispose unsubscribes them, so the instance keeps
 * reacting until it is disposed.
 */
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.EntityViewModels;

public class ClusterSetInvalidator : IDisposable
{
    private readonly EntityManager entityManager;
    private readonly DataFilterManager dataFilterManager;

    public ClusterSetInvalidator(EntityManager entityManager, DataFilterManager dataFilterManager)
    {
        this.entityManager = entityManager;
        this.dataFilterManager = dataFilterManager;
        
        // All three kinds of orientation data change go to one handler, because each of them drops
        // every cluster set.
        this.entityManager.OrientationDataSets.OrderedAdded += OnOrientationDataChanged;
        this.entityManager.OrientationDataSets.OrderedEdited += OnOrientationDataChanged;
        this.entityManager.OrientationDataSets.OrderedRemoved += OnOrientationDataChanged;
        
        // Only filter removal and filter edits are watched; adding a filter removes no cluster
        // set.
        this.dataFilterManager.DataFilters.OrderedRemoved += OnFilterRemoved;
        this.dataFilterManager.DataFilters.OrderedEdited += OnFilterEdited;
    }

    private void OnOrientationDataChanged(ITrackableSetItem<DipsAPI.OrientationDataSet> _, int __)
    {
        // The lazy query is turned into a list before removal, because the removal changes
        // entityManager.SetInfos, which that query reads.
        var clusterSetsToRemove = GetAllClusterSets().ToList();
        if (clusterSetsToRemove.Any())
        {
            RemoveInvalidClusterSets(clusterSetsToRemove);
        }
    }
    
    private void OnFilterRemoved(ITrackableSetItem<DipsAPI.DataFilter> deletedFilter, int __)
    {
        // The filter is matched by its proto reference, which is compared with each cluster
        // window's ClusterFilter.
        var filterRef = deletedFilter.GetProtoReference();
        var clusterSetsWithDeletedFilter = GetClusterSetsUsingFilter(filterRef);
        
        if (clusterSetsWithDeletedFilter.Any())
        {
            RemoveInvalidClusterSets(clusterSetsWithDeletedFilter);
        }
    }
    
    private void OnFilterEdited(ITrackableSetItem<DipsAPI.DataFilter> editedFilter, int __)
    {
        var filterRef = editedFilter.GetProtoReference();
        var clusterSetsWithEditedFilter = GetClusterSetsUsingFilter(filterRef);
        
        if (clusterSetsWithEditedFilter.Any())
        {
            RemoveInvalidClusterSets(clusterSetsWithEditedFilter);
        }
    }

    private List<EntityManager.SetInfo> GetClusterSetsUsingFilter(AppAPI.ProtoReference<DipsAPI.DataFilter> filterRef)
    {
        return GetAllClusterSets()
            .Where(setInfo =>
            {
                // A set with no cluster window, or with a window that has no cluster filter, never
                // matches.
                var clusterWindow = setInfo.TrackedSetItem.Value.SetWindowEntityInfo.ClusterSetWindow;
                return clusterWindow?.ClusterFilter != null && 
                       filterRef.Equals(clusterWindow.ClusterFilter);
            })
            .ToList();
    }

    private IEnumerable<EntityManager.SetInfo> GetAllClusterSets()
    {
        // Lazy: entityManager.SetInfos is read again on each enumeration, and only windows of type
        // Cluster pass.
        return entityManager.SetInfos
            .Where(setInfo => setInfo.TrackedSetItem.Value.SetWindowEntityInfo.SetWindowType == 
                             DipsAPI.eSetWindowType.Cluster);
    }
    
    private void RemoveInvalidClusterSets(List<EntityManager.SetInfo> invalidSets)
    {
        // Aggregate has no seed, so it would throw on an empty list.
        if (!invalidSets.Any()) 
        {
            return;
        }

        // In reverse order so that removals don't change the index values
        invalidSets.AsEnumerable()
            .Reverse()
            .Select(setInfo => setInfo.TrackedSetItem.RemoveSelf())
            .Aggregate((acc, next) => acc.Append(next))
            .Rename("Remove automatic cluster sets")
            .Do();
    }
    
    public void Dispose()
    {
        // Detaches exactly the handlers that the constructor attached.
        entityManager.OrientationDataSets.OrderedAdded -= OnOrientationDataChanged;
        entityManager.OrientationDataSets.OrderedEdited -= OnOrientationDataChanged;
        entityManager.OrientationDataSets.OrderedRemoved -= OnOrientationDataChanged;

        dataFilterManager.DataFilters.OrderedRemoved -= OnFilterRemoved;
        dataFilterManager.DataFilters.OrderedEdited -= OnFilterEdited;
    }
}
