/*
 * Keeps an ordered list of proto references in step with a list of per-item tracking helpers, and
 * changes that list only through undoable actions. Insert, Remove, Append and Replace build an
 * action context without touching the list. When that context runs, the nested undoable classes
 * call InternalInsert and InternalRemoveAt, which change the caller's list and the helper list
 * together and raise the before and after events. Each helper stores its own position, is reused
 * for the same proto reference, and reports value edits back through OnEdited. TrackSetInAction
 * lets one caller at a time attach handlers whose extra actions are joined onto Insert and Remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppAPI;

namespace LORRAVIA.CommonCode;

public class StateTrackedSet<TStateToTrack> : ITrackableList<ITrackableSetItem<TStateToTrack>>,
    ISettableCollection<TStateToTrack>,
    ITrackableSettableCollection<TStateToTrack>
{
    //-------------------------------------
    //Internal class to handle tracking
    private class StateTrackedModelHelperSet : StateTrackedModelHelper<TStateToTrack>, ITrackableSetItem<TStateToTrack>
    {
        private StateTrackedSet<TStateToTrack> set;
        /// <summary>
        /// Position of this item in stateInOrder. It is public so CorrectIndicies can rewrite it
        /// after inserts and removals, and Changed reads it when reporting an edit.
        /// </summary>
        public int index;
        private readonly ProtoReference<TStateToTrack> protoReference;

        public StateTrackedModelHelperSet(string nameOfState, ProtoReference<TStateToTrack> protoReference,
            StateTrackedSet<TStateToTrack> set, int index, Func<TStateToTrack, TStateToTrack> cloneState,
            IUndoRedoManager undoRedoManager, Action toFollowWith)
            : base(nameOfState, protoReference.Value, protoReference.SetValue, cloneState, undoRedoManager, toFollowWith)
        {
            this.protoReference = protoReference;
            this.set = set;
            this.index = index;
        }

        /// <summary>
        /// Builds a removal by reference but does not run it. The position is looked up when the
        /// action runs, so the item is still found if it has moved since.
        /// </summary>
        public IStateChangingActionContext RemoveSelf()
        {
            return set.Remove(protoReference);
        }

        /// <summary>
        /// Runs the base change handling first, then raises the set's Edited and OrderedEdited
        /// events with this item's current index.
        /// </summary>
        protected override void Changed(TStateToTrack val)
        {
            base.Changed(val);
            set.OnEdited(index, this);
        }
        
        public ProtoReference<TStateToTrack> GetProtoReference() => protoReference;
    }

    private readonly string nameOfSet;
    /// <summary>
    /// The caller's list is stored as given, not copied, so InternalInsert and InternalRemoveAt
    /// write straight into it and the owner sees every performed or undone change.
    /// </summary>
    private readonly IList<ProtoReference<TStateToTrack>> listOfStateToTrack;
    /// <summary>
    /// Parallel to listOfStateToTrack: entry i is the helper for reference i. InternalInsert and
    /// InternalRemoveAt change both lists at the same position to keep them aligned.
    /// </summary>
    private readonly List<StateTrackedModelHelperSet> stateInOrder = new();

    /// <summary>
    /// One helper per proto reference. Entries are only ever added here, so reinserting a
    /// reference, for example when a removal is undone, brings back the same helper object that
    /// subscribers saw before.
    /// </summary>
    private readonly Dictionary<ProtoReference<TStateToTrack>, StateTrackedModelHelperSet>
        protoReference2TrackableSetItems = new();

    /// <summary>
    /// Non-null only while a handle from TrackSetInAction is undisposed. Insert and both Remove
    /// overloads read it.
    /// </summary>
    private TrackableInnerState innerStateTracker;

    private readonly Func<TStateToTrack, TStateToTrack> cloneState;
    private readonly Func<TStateToTrack, string> stateNameBuilder;
    private readonly Action toFollowWith;
    private readonly IUndoRedoManager undoRedoManager;

    public StateTrackedSet(string nameOfSet, IList<ProtoReference<TStateToTrack>> listOfStateToTrack, Func<TStateToTrack, TStateToTrack> cloneState, Func<TStateToTrack, string> stateNameBuilder, IUndoRedoManager undoRedoManager, Action toFollowWith = null)
    {
        this.nameOfSet = nameOfSet;
        this.cloneState = cloneState;
        this.stateNameBuilder = stateNameBuilder;
        this.listOfStateToTrack = listOfStateToTrack;
        this.undoRedoManager = undoRedoManager;
        this.toFollowWith = toFollowWith;

        //setup
        for (int i = 0; i < listOfStateToTrack.Count; ++i)
        {
            var trackedSet = HandleStateTrackedWrapping(this.listOfStateToTrack[i], i);
            stateInOrder.Insert(i, trackedSet);
            CorrectIndicies(i);
        }
    }

    /// <summary>
    /// Returns the cached helper for the reference, or creates and caches one. The index argument
    /// matters only on creation, so callers fix positions afterwards with CorrectIndicies.
    /// </summary>
    private StateTrackedModelHelperSet HandleStateTrackedWrapping(ProtoReference<TStateToTrack> newState, int index)
    {
        StateTrackedModelHelperSet trackedSet;
        if (!protoReference2TrackableSetItems.TryGetValue(
                newState, out trackedSet))
        {
            trackedSet = new StateTrackedModelHelperSet(stateNameBuilder.Invoke(newState.Value()), newState, this, index,
                cloneState, undoRedoManager, toFollowWith);
            protoReference2TrackableSetItems.Add(newState, trackedSet);
        }

        return trackedSet;
    }

    private StateTrackedModelHelperSet HandleStateTrackedUnWrapping(int index)
    {
        return stateInOrder[index];
    }

    /// <summary>
    /// Rewrites the stored index of every helper from the given position to the end. Example:
    /// inserting X at 1 into A,B,C gives A,X,B,C and sets X to 1, B to 2 and C to 3, while A keeps
    /// 0.
    /// </summary>
    private void CorrectIndicies(int index)
    {
        for (var pos = index; pos < stateInOrder.Count; ++pos)
        {
            stateInOrder[pos].index = pos;
        }
    }

    #region implement ITrackableSet

    /// <summary>
    /// Returns the helper list itself, in current order.
    /// </summary>
    public IEnumerable<ITrackableSetItem<TStateToTrack>> GetAllTrackedStates => stateInOrder;
    
    public event Action<ITrackableSetItem<TStateToTrack>> Adding;
    public event Action<ITrackableSetItem<TStateToTrack>> Removing;
    public event Action<ITrackableSetItem<TStateToTrack>> Added;
    public event Action<ITrackableSetItem<TStateToTrack>> Removed;
    public event Action<ITrackableSetItem<TStateToTrack>> Edited;
    public event Action<ITrackableSetItem<TStateToTrack>, int> OrderedAdding;
    public event Action<ITrackableSetItem<TStateToTrack>, int> OrderedRemoving;
    public event Action<ITrackableSetItem<TStateToTrack>, int> OrderedAdded;
    public event Action<ITrackableSetItem<TStateToTrack>, int> OrderedRemoved;
    public event Action<ITrackableSetItem<TStateToTrack>, int> OrderedEdited;
    #endregion

    /// <summary>
    /// Nothing changes until the returned context is run, but the display name is read from the
    /// value now. If a TrackSetInAction handler is active, its context for the new item comes first
    /// and the insertion is appended after it.
    /// </summary>
    public IStateChangingActionContext Insert(ProtoReference<TStateToTrack> newValue, int index)
    {
        var innerAction = innerStateTracker?.NewItemHandler?.Invoke(newValue);
        string name = stateNameBuilder.Invoke(newValue.Value());
        var action = new InsertItemUndoable<TStateToTrack>("Add " + name + " to " + nameOfSet, this, index, newValue);
        var outerAction = new UndoableActionStateChangingAction(undoRedoManager, action, new HashSet<Action>(){toFollowWith});

        if (innerAction != null)
            return innerAction.Append(outerAction);

        return outerAction;
    }

    /// <summary>
    /// Reads the reference at index now, for the old-item handler and the name. The removal itself
    /// uses the index at the moment the action runs.
    /// </summary>
    public virtual IStateChangingActionContext Remove(int index)
    {
        var protoReference = listOfStateToTrack[index];
        var innerAction = innerStateTracker?.OldItemHandler?.Invoke(protoReference);
        string name = stateNameBuilder.Invoke(protoReference.Value());
        var action = new RemoveItemUndoable<TStateToTrack>("Remove " + name + " from " + nameOfSet, this, index);
        var outerAction = new UndoableActionStateChangingAction(undoRedoManager, action, new HashSet<Action>(){toFollowWith});

        if (innerAction != null)
            return innerAction.Append(outerAction);

        return outerAction;
    }

    /// <summary>
    /// Like the index overload, but the action finds the reference's position when it runs and
    /// reports failure if the reference is absent.
    /// </summary>
    public virtual IStateChangingActionContext Remove(ProtoReference<TStateToTrack> protoReference)
    {
        var innerAction = innerStateTracker?.OldItemHandler?.Invoke(protoReference);
        string name = stateNameBuilder.Invoke(protoReference.Value());
        var action = new RemoveItemByProtoReferenceUndoable<TStateToTrack>("Remove " + name + " from " + nameOfSet, this,
            protoReference);
        var outerAction = new UndoableActionStateChangingAction(undoRedoManager, action, new HashSet<Action>(){toFollowWith});

        if (innerAction != null)
            return innerAction.Append(outerAction);

        return outerAction;
    }

    /// <summary>
    /// The end index is fixed when the action is built, as Count at this moment.
    /// </summary>
    public IStateChangingActionContext Append(ProtoReference<TStateToTrack> newValue)
    {
        return Insert(newValue, listOfStateToTrack.Count);
    }

    /// <summary>
    /// No TrackSetInAction handler is consulted here. The action removes and then reinserts at
    /// index, so subscribers see a removal and an add rather than an edit.
    /// </summary>
    public IStateChangingActionContext Replace(int index, ProtoReference<TStateToTrack> newValue)
    {
        var oldProtoReference = listOfStateToTrack[index];
        string oldName = stateNameBuilder.Invoke(oldProtoReference.Value());
        string name = stateNameBuilder.Invoke(newValue.Value());
        var action = new ReplaceItemUndoable<TStateToTrack>($"Replace {oldName} with {name} in {nameOfSet}", this, index,
            newValue);

        return new UndoableActionStateChangingAction(undoRedoManager, action, new HashSet<Action>(){toFollowWith});
    }


    #region state manipulating actions

    /// <summary>
    /// Order matters: Adding and OrderedAdding fire before either list changes, while Added and
    /// OrderedAdded fire after both lists and all indices are updated.
    /// </summary>
    private StateTrackedModelHelperSet InternalInsert(int index, ProtoReference<TStateToTrack> newValue)
    {
        var createdState = HandleStateTrackedWrapping(newValue, index);
        Adding?.Invoke(createdState);
        OrderedAdding?.Invoke(createdState, index);

        listOfStateToTrack.Insert(index, newValue);
        stateInOrder.Insert(index, createdState);
        CorrectIndicies(index);
        Added?.Invoke(createdState);
        OrderedAdded?.Invoke(createdState, index);

        return createdState;
    }

    private void OnEdited(int index, ITrackableSetItem<TStateToTrack> item)
    {
        Edited?.Invoke(item);
        OrderedEdited?.Invoke(item, index);
    }

    /// <summary>
    /// Removing and OrderedRemoving fire while the item is still present; Removed and
    /// OrderedRemoved fire after it is gone. The returned helper stays cached in
    /// protoReference2TrackableSetItems.
    /// </summary>
    private StateTrackedModelHelperSet InternalRemoveAt(int index)
    {
        var createdState = HandleStateTrackedUnWrapping(index);
        Removing?.Invoke(createdState);
        OrderedRemoving?.Invoke(createdState, index);

        listOfStateToTrack.RemoveAt(index);
        stateInOrder.RemoveAt(index);
        CorrectIndicies(index);
        Removed?.Invoke(createdState);
        OrderedRemoved?.Invoke(createdState, index);
        return createdState;
    }

    #endregion

    #region undo redo actions

    private class InsertItemUndoable<T> : UndoableAction
    {
        private readonly ProtoReference<T> itemToInsert;
        private readonly int index;
        private readonly StateTrackedSet<T> toTrack;

        public InsertItemUndoable(string name, StateTrackedSet<T> toTrack, int index, ProtoReference<T> itemToInsert) :
            base(name)
        {
            this.toTrack = toTrack;
            this.index = index;
            this.itemToInsert = itemToInsert;
        }

        public override bool Do()
        {
            toTrack.InternalInsert(index, itemToInsert);
            return true;
        }

        /// <summary>
        /// Removes at the same stored index, which points at the inserted item only if later
        /// changes were undone first.
        /// </summary>
        public override bool Undo()
        {
            toTrack.InternalRemoveAt(index);
            return true;
        }
    }

    private class AppendItemUndoable<T> : UndoableAction
    {
        private readonly ProtoReference<T> itemToInsert;
        private readonly StateTrackedSet<T> toTrack;

        public AppendItemUndoable(string name, StateTrackedSet<T> toTrack, ProtoReference<T> itemToInsert) : base(name)
        {
            this.toTrack = toTrack;
            this.itemToInsert = itemToInsert;
        }

        /// <summary>
        /// The end position is computed when Do runs, and Undo removes whatever is last.
        /// </summary>
        public override bool Do()
        {
            toTrack.InternalInsert(toTrack.listOfStateToTrack.Count, itemToInsert);
            return true;
        }

        public override bool Undo()
        {
            toTrack.InternalRemoveAt(toTrack.listOfStateToTrack.Count - 1);
            return true;
        }
    }

    private class RemoveItemUndoable<T> : UndoableAction
    {
        private readonly int index;
        private readonly StateTrackedSet<T> toTrack;
        private ProtoReference<T> itemRemoved;

        public RemoveItemUndoable(string name, StateTrackedSet<T> toTrack, int index) : base(name)
        {
            this.toTrack = toTrack;
            this.index = index;
        }

        public override bool Do()
        {
            // Captures the reference before removing it, so Undo reinserts the same reference and,
            // through the cache, the same helper. If Do never ran, itemRemoved is null and Undo
            // does nothing.
            itemRemoved = toTrack.listOfStateToTrack[index];
            toTrack.InternalRemoveAt(index);
            return true;
        }

        public override bool Undo()
        {
            if (itemRemoved != null)
                toTrack.InternalInsert(index, itemRemoved);

            return true;
        }
    }

    private class RemoveItemByProtoReferenceUndoable<T> : UndoableAction
    {
        private readonly ProtoReference<T> protoReference;
        private readonly StateTrackedSet<T> toTrack;
        private int? removedAtIndex;

        public RemoveItemByProtoReferenceUndoable(string name, StateTrackedSet<T> toTrack,
            ProtoReference<T> protoReference) : base(name)
        {
            this.toTrack = toTrack;
            this.protoReference = protoReference;
        }

        public override bool Do()
        {
            // Returns false without changing anything if the reference is not in the list.
            // removedAtIndex then stays null, so Undo does nothing.
            var foundAt = toTrack.listOfStateToTrack.IndexOf(protoReference);
            if (foundAt == -1)
                return false;
            removedAtIndex = foundAt;
            toTrack.InternalRemoveAt(foundAt);
            return true;
        }

        public override bool Undo()
        {
            if (removedAtIndex != null)
                toTrack.InternalInsert(removedAtIndex.Value, protoReference);

            return true;
        }
    }

    private class ReplaceItemUndoable<T> : UndoableAction
    {
        private readonly int index;
        private readonly ProtoReference<T> newValue;
        private readonly StateTrackedSet<T> toTrack;
        private ProtoReference<T> itemReplaced;

        public ReplaceItemUndoable(string name, StateTrackedSet<T> toTrack, int index, ProtoReference<T> newValue) :
            base(name)
        {
            this.toTrack = toTrack;
            this.index = index;
            this.newValue = newValue;
        }

        public override bool Do()
        {
            // Remembers the old reference, then removes it and inserts the new one at the same
            // position.
            itemReplaced = toTrack.listOfStateToTrack[index];

            toTrack.InternalRemoveAt(index);
            toTrack.InternalInsert(index, newValue);
            return true;
        }

        public override bool Undo()
        {
            // Removes the new item and puts the old one back in its place.
            toTrack.InternalRemoveAt(index);

            if (itemReplaced != null)
                toTrack.InternalInsert(index, itemReplaced);

            return true;
        }
    }

    #endregion

    /// <summary>
    /// Returns a handle. While it is undisposed, Insert calls NewItemHandler and both Remove
    /// overloads call OldItemHandler, and any context a handler returns is joined in front of the
    /// set's own action. Dispose the handle to detach.
    /// </summary>
    public IDisposable TrackSetInAction(Func<ProtoReference<TStateToTrack>, IStateChangingActionContext> NewItemHandler,
        Func<ProtoReference<TStateToTrack>, IStateChangingActionContext> OldItemHandler)
    {
        return new TrackableInnerState(this, NewItemHandler, OldItemHandler);
    }

    private class TrackableInnerState : IDisposable
    {
        public readonly Func<ProtoReference<TStateToTrack>, IStateChangingActionContext> NewItemHandler;
        public readonly Func<ProtoReference<TStateToTrack>, IStateChangingActionContext> OldItemHandler;
        private readonly StateTrackedSet<TStateToTrack> owner;

        public TrackableInnerState(StateTrackedSet<TStateToTrack> owner,
            Func<ProtoReference<TStateToTrack>, IStateChangingActionContext> NewItemHandler,
            Func<ProtoReference<TStateToTrack>, IStateChangingActionContext> OldItemHandler)
        {
            this.owner = owner;
            this.NewItemHandler = NewItemHandler;
            this.OldItemHandler = OldItemHandler;

            // Only one handle may be active per set. A second one throws before registering, which
            // leaves the first in place.
            if (this.owner.innerStateTracker != null)
                throw new Exception("Currently only one action can be applied at a time.");

            this.owner.innerStateTracker = this;
        }

        public void Dispose()
        {
            // Clears the owner's tracker unconditionally.
            owner.innerStateTracker = null;
        }
    }
}
