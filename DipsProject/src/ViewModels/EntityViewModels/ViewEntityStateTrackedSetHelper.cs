using AppAPI;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.EntityViewModels;

/// <summary>
/// This class manages the state of the entities for each view.
/// It behaves like a StateTrackedSet hold the State of entities for each view.
/// </summary>
/// <typeparam name="TViewStateToTrack"></typeparam>
/// <typeparam name="TEntityStateToTrack"></typeparam>
/// <typeparam name="TStateToTrack"></typeparam>
public class ViewEntityStateTrackedSetHelper<TViewStateToTrack, TEntityStateToTrack, TStateToTrack>
    : IDisposable
{
    /// <summary>
    /// Views arrive only through AddView and RemoveView; this helper never subscribes to the view
    /// set, so view additions and removals are not noticed unless those methods are called.
    /// </summary>
    private readonly StateTrackedSet<TViewStateToTrack> viewStateTrackedSet;
    private readonly StateTrackedSet<TEntityStateToTrack> entityStateTrackedSet;
    private readonly Func<TViewStateToTrack, TEntityStateToTrack, string> stateNameBuilder;
    /// <summary>
    /// getState and setState take ProtoReferences rather than values, so each pair's model reads
    /// and writes through the application's model on every access instead of holding its own copy.
    /// </summary>
    private readonly Func<ProtoReference<TViewStateToTrack>, ProtoReference<TEntityStateToTrack>, TStateToTrack> getState;
    private readonly Action<ProtoReference<TViewStateToTrack>, ProtoReference<TEntityStateToTrack>, TStateToTrack> setState;
    private readonly Action<ProtoReference<TViewStateToTrack>, ProtoReference<TEntityStateToTrack>> addState;
    private readonly Action<ProtoReference<TViewStateToTrack>, ProtoReference<TEntityStateToTrack>> removeState;
    private readonly Func<TStateToTrack, TStateToTrack> cloneState;
    private readonly IUndoRedoManager undoRedoManager;
    private readonly Action? toFollowWith;

    /// <summary>
    /// A dictionary of view and entity pairs and their corresponding state models.
    /// The key is the ProtoReference of the view and entity, and the value is the StateTrackedModelHelperWithProtoReferences.
    /// </summary>
    private readonly Dictionary<(ProtoReference<TViewStateToTrack>, ProtoReference<TEntityStateToTrack>),
    StateTrackedModelHelperWithProtoReferences<TStateToTrack>> dictOfStateToTrack = [];

    /// <summary>
    /// This class manages the state of the entities for each view.
    /// It behaves like a StateTrackedSet hold the State of entities for each view.
    /// </summary>
    /// <param name="viewStateTrackedSet"></param>
    /// <param name="entityStateTrackedSet"></param>
    /// <param name="stateNameBuilder"></param>
    /// <param name="getState"></param>
    /// <param name="setState"></param>
    /// <param name="addState"></param>
    /// <param name="removeState"></param>
    /// <param name="cloneState"></param>
    /// <param name="undoRedoManager"></param>
    /// <param name="toFollowWith"></param>
    public ViewEntityStateTrackedSetHelper(
        StateTrackedSet<TViewStateToTrack> viewStateTrackedSet,
        StateTrackedSet<TEntityStateToTrack> entityStateTrackedSet,
        Func<TViewStateToTrack, TEntityStateToTrack, string> stateNameBuilder,
        Func<ProtoReference<TViewStateToTrack>, ProtoReference<TEntityStateToTrack>, TStateToTrack> getState,
        Action<ProtoReference<TViewStateToTrack>, ProtoReference<TEntityStateToTrack>, TStateToTrack> setState,
        Action<ProtoReference<TViewStateToTrack>, ProtoReference<TEntityStateToTrack>> addState,
        Action<ProtoReference<TViewStateToTrack>, ProtoReference<TEntityStateToTrack>> removeState,
        Func<TStateToTrack, TStateToTrack> cloneState,
        IUndoRedoManager undoRedoManager,
        Action? toFollowWith = null)
    {
        // Fields are assigned before the loops below, which call addState and the builders and
        // capture these delegates in each pair model.
        this.viewStateTrackedSet = viewStateTrackedSet;
        this.entityStateTrackedSet = entityStateTrackedSet;
        this.stateNameBuilder = stateNameBuilder;
        this.setState = setState;
        this.getState = getState;
        this.addState = addState;
        this.removeState = removeState;
        this.cloneState = cloneState;
        this.undoRedoManager = undoRedoManager;
        this.toFollowWith = toFollowWith;


        //Register all the view and entity pairs and their corresponding state models
        foreach (var view in viewStateTrackedSet.GetAllTrackedStates)
        {
            foreach (var entity in entityStateTrackedSet.GetAllTrackedStates)
            {
                // addState runs before the model is built, as in AddView and OnEntityAdding, because
                // building the model reads the pair's state from the application's model.
                addState(view.GetProtoReference(), entity.GetProtoReference());

                // One model per view and entity pair: with 3 views and 4 entities this creates 12
                // models and makes 12 addState calls.
                var stateModel = new StateTrackedModelHelperWithProtoReferences<TStateToTrack>(
                    name: stateNameBuilder(((DynamicValue<TViewStateToTrack>)view).Value, ((DynamicValue<TEntityStateToTrack>)entity).Value),
                    getState: () => getState(view.GetProtoReference(), entity.GetProtoReference()),
                    setState: (x) => setState(view.GetProtoReference(), entity.GetProtoReference(), x),
                    cloneState: cloneState,
                    undoRedoManager: undoRedoManager,
                    toFollowWith: toFollowWith);

                // The indexer overwrites, so an item reported twice by GetAllTrackedStates leaves
                // only the last model for that pair.
                dictOfStateToTrack[(view.GetProtoReference(), entity.GetProtoReference())] = stateModel;
            }
        }


        // We do not add any new view, because we dont have a way to be informed if view is being added
        // Until the view is actually being made visible, we do not need to add the state for that view & entity pair
        // yet.


        // When entity state set gets a new entity, go through all entities and add a new state for each view
        this.entityStateTrackedSet.Adding += OnEntityAdding;

        // When a entity is removed, go through all views and remove the state for that view & entity pair
        this.entityStateTrackedSet.Removed += OnEntityRemoved;
    }

    /// <summary>
    /// Method to add the state for a view. Typically called when the view is being made active or visible
    /// </summary>
    /// <param name="view"></param>
    public void AddView(ITrackableSetItem<TViewStateToTrack> view)
    {
        foreach (var entity in entityStateTrackedSet.GetAllTrackedStates)
        {
            // addState is called for every entity even when the pair is already tracked, so it
            // runs again when a view is added a second time; the model is only built if the pair
            // is missing.
            addState(view.GetProtoReference(), entity.GetProtoReference());
            if (!this.dictOfStateToTrack.ContainsKey((view.GetProtoReference(), entity.GetProtoReference())))
            {
                var stateModel = new StateTrackedModelHelperWithProtoReferences<TStateToTrack>(
                    name: stateNameBuilder(((DynamicValue<TViewStateToTrack>)view).Value, ((DynamicValue<TEntityStateToTrack>)entity).Value),
                    getState: () => getState(view.GetProtoReference(), entity.GetProtoReference()),
                    setState: (x) => setState(view.GetProtoReference(), entity.GetProtoReference(), x),
                    cloneState: cloneState,
                    undoRedoManager: undoRedoManager,
                    toFollowWith: toFollowWith);

                // The model is built without a ContainsKey check on the outer loop, so calling
                // AddView twice keeps the first model for each pair.
                dictOfStateToTrack[(view.GetProtoReference(), entity.GetProtoReference())] = stateModel;
            }
        }
    }

    /// <summary>
    /// Method to remove the state for a view. Typically called when the view is being made inactive or not visible
    /// </summary>
    /// <param name="view"></param>
    public void RemoveView(ITrackableSetItem<TViewStateToTrack> view)
    {
        // Only the application-side state is removed here; the pair models stay in
        // dictOfStateToTrack, so a later AddView reuses them and GetSettableState still finds
        // them.
        foreach (var entity in entityStateTrackedSet.GetAllTrackedStates)
        {
            removeState(view.GetProtoReference(), entity.GetProtoReference());
        }
    }

    /// <summary>
    /// When a new entity is added, add a new state for each view
    /// </summary>
    /// <param name="entity"></param>
    private void OnEntityAdding(ITrackableSetItem<TEntityStateToTrack> entity)
    {
        // This handler runs for Adding, so the entity may not yet be listed in
        // entityStateTrackedSet; it only needs the new entity and the current views.
        foreach (var view in viewStateTrackedSet.GetAllTrackedStates)
        {
            // As in AddView, addState runs for every view even when the pair already has a model.
            addState(view.GetProtoReference(), entity.GetProtoReference());
            if (!this.dictOfStateToTrack.ContainsKey((view.GetProtoReference(), entity.GetProtoReference())))
            {
                var stateModel = new StateTrackedModelHelperWithProtoReferences<TStateToTrack>(
                    name: stateNameBuilder(((DynamicValue<TViewStateToTrack>)view).Value, ((DynamicValue<TEntityStateToTrack>)entity).Value),
                    getState: () => getState(view.GetProtoReference(), entity.GetProtoReference()),
                    setState: (x) => setState(view.GetProtoReference(), entity.GetProtoReference(), x),
                    cloneState: cloneState,
                    undoRedoManager: undoRedoManager,
                    toFollowWith: toFollowWith);
                dictOfStateToTrack[(view.GetProtoReference(), entity.GetProtoReference())] = stateModel;
            }
        }
    }

    /// <summary>
    /// When an entity is removed, remove the state for that entity in all views
    /// </summary>
    /// <param name="entity"></param>
    private void OnEntityRemoved(ITrackableSetItem<TEntityStateToTrack> entity)
    {
        // When a entity is removed, go through all views and remove the state for that view & entity pair
        foreach (var view in viewStateTrackedSet.GetAllTrackedStates)
        {
            // Remove the state key pair from the dictionary
            removeState(view.GetProtoReference(), entity.GetProtoReference());

            // Remove the state tracked model from the dictionary
            dictOfStateToTrack.Remove((view.GetProtoReference(), entity.GetProtoReference()));
        }
    }


    /// <summary>
    /// Gets the settable state for a view and entity pair.
    /// </summary>
    /// <param name="view"></param>
    /// <param name="entity"></param>
    /// <returns></returns>
    public SettableState<TStateToTrack> GetSettableState(ITrackableSetItem<TViewStateToTrack> view, ITrackableSetItem<TEntityStateToTrack> entity)
    {
        // Returns the settable state for the view and entity pair
        // This is used to get and set the state for the view and entity pair
        return this.dictOfStateToTrack[(view.GetProtoReference(), entity.GetProtoReference())];
    }

    /// <summary>
    /// Get all the state models for all the view and entity pairs
    /// </summary>
    /// <returns></returns>
    public IEnumerable<StateTrackedModelHelperWithProtoReferences<TStateToTrack>> GetAllTrackedStates()
    {
        // This is the live dictionary view: adding or removing pairs while a caller enumerates it
        // throws InvalidOperationException.
        return dictOfStateToTrack.Values;
    }

    /// <summary>
    /// Get all the state models for a given view
    /// </summary>
    /// <param name="view"></param>
    /// <returns></returns>
    public IEnumerable<StateTrackedModelHelperWithProtoReferences<TStateToTrack>> GetAllTrackedStatesForView(ITrackableSetItem<TViewStateToTrack> view)
    {
        // Filters all pairs linearly, so the cost grows with views times entities; evaluation is
        // deferred until the result is enumerated.
        return dictOfStateToTrack
            .Where(x => x.Key.Item1.Equals(view.GetProtoReference()))
            .Select(x => x.Value);
    }


    /// <summary>
    /// Get all the state models for a given view
    /// </summary>
    /// <param name="view"></param>
    /// <returns></returns>
    public IEnumerable<StateTrackedModelHelperWithProtoReferences<TStateToTrack>> GetAllTrackedStatesForView(ProtoReference<TViewStateToTrack> view)
    {
        // Same filter keyed on a ProtoReference directly, for callers that hold no
        // ITrackableSetItem.
        return dictOfStateToTrack
            .Where(x => x.Key.Item1.Equals(view))
            .Select(x => x.Value);
    }


    /// <summary>
    /// Only the entity set events are unhooked; the pair models in the dictionary are left as they
    /// are.
    /// </summary>
    public void Dispose()
    {
        entityStateTrackedSet.Adding -= OnEntityAdding;
        entityStateTrackedSet.Removed -= OnEntityRemoved;
    }
}

/// <summary>
/// Helper class to keep track of the state for a given view & entity pair
/// </summary>
/// The key for the dictionary will be the Proto Reference of the view and the entity
/// The value will be the state model
/// <typeparam name="TStateToTrack"></typeparam>
public class StateTrackedModelHelperWithProtoReferences<TStateToTrack>
    : StateTrackedModelHelper<TStateToTrack>
{
    /// <summary>
    /// Created once from the value present at construction; later setState calls do not replace
    /// this reference.
    /// </summary>
    private readonly ProtoReference<TStateToTrack> protoRef;

    /// <summary>
    /// Helper class to keep track of the state for a given view & entity pair
    /// </summary>
    /// The key for the dictionary will be the Proto Reference of the view and the entity
    /// The value will be the state model
    /// <typeparam name="TStateToTrack"></typeparam>
    public StateTrackedModelHelperWithProtoReferences(
        string name,
        Func<TStateToTrack> getState,
        Action<TStateToTrack> setState,
        Func<TStateToTrack, TStateToTrack> cloneState,
        IUndoRedoManager undoRedoManager,
        Action? toFollowWith = null)
        : base(name, getState, setState, cloneState, undoRedoManager, toFollowWith)
    {
        // GetValueRaw depends on the base constructor having already stored getState, which C#
        // guarantees by running base first.
        protoRef = ProtoReference<TStateToTrack>.Create(this.GetValueRaw());
    }

    /// <summary>
    /// Gets the ProtoReference for this view & entity
    /// </summary>
    /// <returns></returns>
    public ProtoReference<TStateToTrack> GetProtoReference()
    {
        // Returns the ProtoReference for this view & entity
        return protoRef;
    }
}
