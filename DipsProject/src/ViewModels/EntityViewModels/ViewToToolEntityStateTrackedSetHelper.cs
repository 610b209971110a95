using AppAPI;

using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.EntityViewModels;

/// <summary>
/// A class that manages the state of entities associated with a view and tool (e.g. contours in stereonet tools). 
/// This class facilitates the creation, removal, and tracking of state-tracked sets for each view.
/// <br/>
/// It behaves like a Dictionary of <see cref="StateTrackedSet{TEntityState}"/>.
/// It CONNECTS the ListOfEntityStates (The one passed into the State Tracked Sets) with the underlying lists held in the app in the View State Models
/// This way, if the list gets modified by undos and redos in a mechanism outside of this class, the state models will be updated accordingly.
/// </summary>
/// <typeparam name="TViewStateToTrack">The type of the view state that this helper will track.</typeparam>
/// <typeparam name="TEntityStateToTrack">The type of the entity state that will be tracked.</typeparam> 
public class ViewToToolEntityStateTrackedSetHelper<TViewStateToTrack, TEntityStateToTrack>
    : IDisposable
{
    private readonly string nameOfSet;
    private readonly Func<TEntityStateToTrack, TEntityStateToTrack> cloneState;
    private readonly Func<TEntityStateToTrack, string> stateNameBuilder;
    /// <summary>
    /// Called each time a list is needed instead of being held, so a list that the model replaces,
    /// for example during undo or redo, is still the one edited.
    /// </summary>
    private readonly Func<ProtoReference<TViewStateToTrack>, IList<TEntityStateToTrack>> getListOfEntityStates;
    private readonly IUndoRedoManager undoRedoManager;
    private readonly Action? toFollowWith;

    /// <summary>
    /// Dictionary of all the state trackers from the viewStateTrackedSet
    /// </summary>
    private readonly Dictionary<ProtoReference<TViewStateToTrack>, StateTrackedSetForUnderlyingList>
        dictOfTrackedSets;

    /// <summary>
    /// A class that manages the state of entities associated with a view and tool (e.g. contours in stereonet tools). 
    /// This class facilitates the creation, removal, and tracking of state-tracked sets for each view.
    /// <br/>
    /// It behaves like a Dictionary of <see cref="StateTrackedSet{TEntityState}"/>.
    /// It CONNECTS the ListOfEntityStates (The one passed into the State Tracked Sets) with the underlying lists held in the app in the View State Models
    /// This way, if the list gets modified by undos and redos in a mechanism outside of this class, the state models will be updated accordingly.
    /// </summary>
    /// <param name="nameOfSet">The name of the state tracked set. Will be used to generate state names.</param>
    /// <param name="viewStateTrackedSet">State tracked set of the views</param>
    /// <param name="getListOfEntityStates">Get the underlying list of entity states for a given view. </param>
    /// <param name="cloneState">Function to clone an entity state</param>
    /// <param name="stateNameBuilder">Function to build the state name of each entity state.</param>
    /// <param name="undoRedoManager">The Undo Manager</param>
    /// <param name="toFollowWith">Function to call after the state has been set.</param>
    public ViewToToolEntityStateTrackedSetHelper(
        string nameOfSet,
        StateTrackedSet<TViewStateToTrack> viewStateTrackedSet,
        Func<ProtoReference<TViewStateToTrack>, IList<TEntityStateToTrack>> getListOfEntityStates,
        Func<TEntityStateToTrack, TEntityStateToTrack> cloneState,
        Func<TEntityStateToTrack, string> stateNameBuilder,
        IUndoRedoManager undoRedoManager,
        Action? toFollowWith = null)
    {

        // Only these two fields are assigned before the dictionary is built; the lambdas below
        // capture the constructor parameters, not the fields.
        this.nameOfSet = nameOfSet;
        this.getListOfEntityStates = getListOfEntityStates;

        //Query all the views
        dictOfTrackedSets = viewStateTrackedSet.GetAllTrackedStates.ToDictionary(
            view => view.GetProtoReference(),
            view => new StateTrackedSetForUnderlyingList(
                new StateTrackedSet<TEntityStateToTrack>(
                    nameOfSet,
                    getListOfEntityStates(view.GetProtoReference()).Select(ent => ProtoReference<TEntityStateToTrack>.Create(ent)).ToList(),
                    cloneState,
                    stateNameBuilder,
                    undoRedoManager,
                    toFollowWith),
                () => getListOfEntityStates(view.GetProtoReference())
                ));

        this.cloneState = cloneState;
        this.stateNameBuilder = stateNameBuilder;
        this.undoRedoManager = undoRedoManager;
        this.toFollowWith = toFollowWith;
    }


    /// <summary>
    /// Method to add the state for a view. Typically called when the view is being made active or visible
    /// </summary>
    /// <param name="view"></param>
    public void AddView(ITrackableSetItem<TViewStateToTrack> view)
    {
        // A view that is already tracked keeps its existing set; a repeated AddView does nothing.
        if (!dictOfTrackedSets.ContainsKey(view.GetProtoReference()))
        {
            dictOfTrackedSets[view.GetProtoReference()] = new StateTrackedSetForUnderlyingList(new StateTrackedSet<TEntityStateToTrack>(
                    nameOfSet,
                    getListOfEntityStates(view.GetProtoReference()).Select(ent => ProtoReference<TEntityStateToTrack>.Create(ent)).ToList(),
                    cloneState,
                    stateNameBuilder,
                    undoRedoManager,
                    toFollowWith),
                () => getListOfEntityStates(view.GetProtoReference())
                );
        }
    }

    /// <summary>
    /// Method to remove the state for a view. Typically called when the view is being made invisible
    /// </summary>
    /// <param name="view"></param>
    public void RemoveView(ITrackableSetItem<TViewStateToTrack> view)
    {
        if (dictOfTrackedSets.TryGetValue(view.GetProtoReference(), out var trackedList))
        {
            // Unhook before removing so that later changes to the orphaned set cannot write into
            // the view's list.
            trackedList.Dispose();
            dictOfTrackedSets.Remove(view.GetProtoReference());
        }

    }


    /// <summary>
    /// Gets the state tracked set for a view.
    /// </summary>
    /// <param name="view"></param>
    /// <returns></returns>
    public StateTrackedSet<TEntityStateToTrack> GetStateTrackedSet(ITrackableSetItem<TViewStateToTrack> view)
    {
        // Returns the state tracked set for the view
        // This is used to track the state of entities associated with the view.
        return dictOfTrackedSets[view.GetProtoReference()].StateTrackedSet;
    }


    public void Dispose()
    {
        // The dictionary is not cleared, so the sets stay reachable, but they no longer write
        // through to the lists.
        foreach (var trackedList in dictOfTrackedSets.Values)
        {
            trackedList.Dispose();
        }
    }

    /// <summary>
    /// A class to manage the underlying list of entity states, keeping them in sync with the state tracked set.
    /// Since ListOfEntityStates comes from the underlying model, we need to connect them so it would update
    /// if it is updated outside of this class, e.g. by undos and redoes.
    /// And vice versa.
    /// </summary>
    private class StateTrackedSetForUnderlyingList
        : IDisposable
    {
        public readonly StateTrackedSet<TEntityStateToTrack> StateTrackedSet;
        private readonly Func<IList<TEntityStateToTrack>> getListOfEntityStates;

        public StateTrackedSetForUnderlyingList(
            StateTrackedSet<TEntityStateToTrack> stateTrackedSet,
            Func<IList<TEntityStateToTrack>> getListOfEntityStates)
        {
            this.StateTrackedSet = stateTrackedSet;
            this.getListOfEntityStates = getListOfEntityStates;
            this.StateTrackedSet.OrderedAdded += StateTrackedSet_OrderedAdded;
            this.StateTrackedSet.OrderedRemoved += StateTrackedSet_OrderedRemoved;
            this.StateTrackedSet.OrderedEdited += StateTrackedSet_OrderedEdited;
        }
        
        #region Event Handlers


        /// <summary>
        /// index is the item's position in the ordered set; this relies on the list and the set
        /// keeping the same order and length.
        /// </summary>
        private void StateTrackedSet_OrderedEdited(ITrackableSetItem<TEntityStateToTrack> obj, int index)
        {
            getListOfEntityStates()[index] = obj.GetValueRaw();
        }

        private void StateTrackedSet_OrderedRemoved(ITrackableSetItem<TEntityStateToTrack> obj, int index)
        {
            // RemoveAt shifts later items down, matching the index the set reports after its own
            // removal.
            getListOfEntityStates().RemoveAt(index);
        }

        private void StateTrackedSet_OrderedAdded(ITrackableSetItem<TEntityStateToTrack> obj, int index)
        {
            // Insert at the set's index keeps list order equal to set order; an index greater than
            // the list's Count throws ArgumentOutOfRangeException.
            getListOfEntityStates().Insert(index, obj.GetValueRaw());
        }

        #endregion


        /// <summary>
        /// Dispose of the event handlers to prevent memory leaks.
        /// </summary>
        public void Dispose()
        {
            this.StateTrackedSet.OrderedAdded -= StateTrackedSet_OrderedAdded;
            this.StateTrackedSet.OrderedRemoved -= StateTrackedSet_OrderedRemoved;
            this.StateTrackedSet.OrderedEdited -= StateTrackedSet_OrderedEdited;
        }
    }
}
