/*
 * Provides undoable, observable state. StateTrackedModelHelper wraps get, apply and clone
 * delegates: it exposes a cloned Value, and SetState routes a change through an undoable action
 * that records the old raw value, applies the new one and raises ValueChanged. SettableSubState
 * hands out one such helper per set item, keyed by the item's proto reference. Each helper's
 * delegates reach into a sub-part of the item's current raw value, and changes to the item are
 * re-raised on the helper. Undo restores the recorded value through the same apply-and-notify
 * path.
 */
namespace LORRAVIA.CommonCode;

using AppAPI;

/// <summary>
/// One instance serves many set items; helpers are created lazily on first request and kept in the
/// dictionary afterwards.
/// </summary>
public class SettableSubState<TStateToTrack, TSubStateToTrack>
    : ITrackableSetItemSubState<TStateToTrack, TSubStateToTrack>
{
    private readonly string nameOfSubState;
    private readonly Func<TStateToTrack, TSubStateToTrack> getSubState;
    private readonly Action<TStateToTrack, TSubStateToTrack> applySubState;
    private readonly Func<TSubStateToTrack, TSubStateToTrack> cloneSubState;
    private readonly Action? afterChanges;
    private readonly IUndoRedoManager undoRedoManager;

    public static SettableSubState<TStateToTrack, TSubStateToTrack> Build(string nameOfSubState,
        Func<TStateToTrack, TSubStateToTrack> getSubState,
        Action<TStateToTrack, TSubStateToTrack> applySubState,
        Func<TSubStateToTrack, TSubStateToTrack> cloneSubState, IUndoRedoManager undoRedoManager,
        Action? afterChanges = null) =>
        new(nameOfSubState, getSubState, applySubState, cloneSubState, undoRedoManager, afterChanges);

    private readonly Dictionary<ProtoReference<TStateToTrack>,
            SettableState<TSubStateToTrack>>
        protoReference2SettableSubStates = [];

    private SettableSubState(string nameOfSubState,
        Func<TStateToTrack, TSubStateToTrack> getSubState,
        Action<TStateToTrack, TSubStateToTrack> applySubState,
        Func<TSubStateToTrack, TSubStateToTrack> cloneSubState, IUndoRedoManager undoRedoManager,
        Action? afterChanges = null)
    {
        this.nameOfSubState = nameOfSubState;
        this.getSubState = getSubState;
        this.applySubState = applySubState;
        this.cloneSubState = cloneSubState;
        this.undoRedoManager = undoRedoManager;
        this.afterChanges = afterChanges;
    }

    public SettableState<TSubStateToTrack> GetSettableSubState(ITrackableSetItem<TStateToTrack> setItem)
    {
        // Items whose proto references compare equal share one helper, so listeners attached
        // earlier keep receiving changes.
        if (!protoReference2SettableSubStates.TryGetValue(setItem.GetProtoReference(), out var trackedModelHelper))
        {
            trackedModelHelper =
                new StateTrackedWithSubChangeModelHelper<TStateToTrack, TSubStateToTrack>(nameOfSubState,
                    setItem,
                    getSubState,
                    applySubState,
                    cloneSubState,
                    undoRedoManager,
                    afterChanges);
            protoReference2SettableSubStates.Add(setItem.GetProtoReference(), trackedModelHelper);
        }

        return trackedModelHelper;
    }


    /// <summary>
    /// The getter and applier call setItem.GetValueRaw() each time, so they act on the item's
    /// current object rather than one captured at construction.
    /// </summary>
    private class StateTrackedWithSubChangeModelHelper<T2, T3>
        : StateTrackedModelHelper<T3>
    {
        public StateTrackedWithSubChangeModelHelper(string nameOfState, ITrackableSetItem<T2> setItem,
            Func<T2, T3> getSubState, Action<T2, T3> applySubState, Func<T3, T3> cloneSubState,
            IUndoRedoManager undoRedoManager,
            Action? afterChanges = null)
            : base(nameOfState,
                () => getSubState(setItem.GetValueRaw()),
                sub => applySubState(setItem.GetValueRaw(), sub),
                cloneSubState,
                undoRedoManager,
                afterChanges)
        {
            // The argument passed to Changed is ignored by the base implementation, which raises
            // the freshly cloned Value instead.
            setItem.ValueChanged += x => Changed(getSubState(x));
        }
    }
}

public class StateTrackedModelHelper<TStateToTrack> : SettableState<TStateToTrack>, DynamicValue<TStateToTrack>
{
    public StateTrackedModelHelper(string nameOfState, Func<TStateToTrack> getState,
        Action<TStateToTrack> applyState,
        Func<TStateToTrack, TStateToTrack> cloneState, IUndoRedoManager undoRedoManager,
        Action? afterChanges = null)
    {
        this.nameOfState = nameOfState;
        this.getState = getState;
        this.applyState = applyState;
        this.cloneState = cloneState;
        this.undoRedoManager = undoRedoManager;
        afterChanged = afterChanges;
    }

    public event Action<TStateToTrack> ValueChanged;

    /// <summary>
    /// Every read clones, so callers can modify the result without touching the stored state;
    /// GetValueRaw returns the uncloned state.
    /// </summary>
    public TStateToTrack Value => cloneState(getState());

    /// <summary>
    ///     Called withen SetState context to change the state.
    /// </summary>
    protected virtual void Changed(TStateToTrack val)
    {
        // The argument is ignored, and listeners receive a new clone of the current state.
        ValueChanged?.Invoke(Value);
    }

    public TStateToTrack GetValueRaw() => getState();

    /// <summary>
    /// Lets a caller announce a change made outside SetState.
    /// </summary>
    public void NotifyValueChanged() => Changed(Value);

    /// <summary>
    /// Nothing is applied here: the change runs as an undoable action inside the returned context,
    /// with afterChanged passed along with it.
    /// </summary>
    public virtual IStateChangingActionContext SetState(TStateToTrack newValue)
    {
        return new UndoableActionStateChangingAction(undoRedoManager, BuildUndoableAction(newValue),
            new HashSet<Action> { afterChanged });
    }

    /// <summary>
    /// Applies first and notifies second, so listeners read the new state.
    /// </summary>
    private void SetStateInternal(TStateToTrack newValue)
    {
        applyState(newValue);
        Changed(Value);
    }

    private string BuildActionName()
    {
        // For example, a nameOfState of "Color" gives "Update Color".
        return $"Update {nameOfState}";
    }

    private StateTrackedModelUndoableAction BuildUndoableAction(TStateToTrack newValue)
    {
        return new StateTrackedModelUndoableAction(BuildActionName(), this, newValue);
    }

    private Action<TStateToTrack> applyState;
    private Func<TStateToTrack, TStateToTrack> cloneState;
    private Func<TStateToTrack> getState;
    private Action? afterChanged;

    protected readonly IUndoRedoManager undoRedoManager;

    private string nameOfState;

    private class StateTrackedModelUndoableAction : UndoableAction
    {
        public StateTrackedModelUndoableAction(string name, StateTrackedModelHelper<TStateToTrack> stateTracker,
            TStateToTrack newValue)
            : base(name)
        {
            this.stateTracker = stateTracker;
            this.newValue = newValue;
        }

        public override bool Do()
        {
            // The old value is read raw, before the new value is applied, so Undo has something to
            // restore.
            if (!hasRun) oldValue = stateTracker.GetValueRaw();
            stateTracker.SetStateInternal(newValue);
            return true;
        }

        public override bool Undo()
        {
            // If no old value was recorded, for instance when Undo runs before Do, nothing changes
            // but true is still returned.
            if (oldValue != null) stateTracker.SetStateInternal(oldValue);
            return true;
        }

        private StateTrackedModelHelper<TStateToTrack> stateTracker;
        private bool hasRun;
        private TStateToTrack newValue;
        private TStateToTrack oldValue;
    }
}
