/*
 * Wraps one undoable action together with a set of follow-up callbacks and hands it to an
 * undo/redo manager when run. When callbacks exist, Do wraps the action in FollowWithAction so
 * they run after every Do and Undo. Append merges two such contexts into one MultiUndoableAction
 * under the first action's name and unions their callbacks. Rename changes only the displayed
 * name.
 */
using System;
using System.Collections.Generic;
using AppAPI;

namespace LORRAVIA.CommonCode;

public class UndoableActionStateChangingAction : IStateChangingActionContext
{
    public UndoableActionStateChangingAction(IUndoRedoManager undoRedoManager, IUndoableAction action, ISet<Action> toFollowWith = null)
    {
        this.undoRedoManager = undoRedoManager;
        this.action = action;
        this.toFollowWith = toFollowWith;
    }

    protected IUndoRedoManager undoRedoManager;
    protected IUndoableAction action;
    private ISet<Action> toFollowWith;
    public virtual void Do()
    {
        // Without a callback set, the action goes to the manager unwrapped.
        if (toFollowWith == null)
        {
            undoRedoManager.DoAction(action);
            return;
        }

        Action follow = null;
        {
            // Each entry is null-checked because callers may put a null delegate into the set, as
            // StateTrackedSet does when it has no toFollowWith.
            follow = () =>
            {
                foreach (var to in toFollowWith)
                {
                    to?.Invoke();
                }
            };
        }

        var actionRedecorated = new FollowWithAction(action, follow);
        undoRedoManager.DoAction(actionRedecorated);
    }

    public virtual IStateChangingActionContext Rename(string newNameForActionContext)
    {
        return new UndoableActionStateChangingAction(undoRedoManager,
            new RenamedAction(action, newNameForActionContext), toFollowWith);
    }

    protected class RenamedAction : IUndoableAction
    {
        private readonly IUndoableAction action;

        public RenamedAction(IUndoableAction action, string newName)
        {
            this.action = action;
            Name = newName;
        }

        public string Name { get; }

        /// <summary>
        /// Keeps the wrapped action's ID and Log; only Name differs.
        /// </summary>
        public Guid ID => action.ID;

        public string Log => action.Log;

        public bool Do()
        {
            return action.Do();
        }

        public bool Undo()
        {
            return action.Undo();
        }
    }

    private class FollowWithAction : IUndoableAction
    {
        private readonly IUndoableAction action;
        private readonly Action toFollowWith;

        public FollowWithAction(IUndoableAction action, Action toFollowWith)
        {
            this.action = action;
            this.toFollowWith = toFollowWith;
        }

        public string Name => action.Name;

        public Guid ID => action.ID;

        public string Log => action.Log;

        public bool Do()
        {
            // The callbacks run after the inner action even when it returns false.
            var ret = action.Do();
            toFollowWith?.Invoke();
            return ret;
        }

        public bool Undo()
        {
            var ret = action.Undo();
            toFollowWith?.Invoke();
            return ret;
        }
    }

    /// <summary>
    /// The HashSet union removes equal delegates, so a callback shared by both contexts runs once
    /// per Do or Undo, not twice. Any context of another type throws.
    /// </summary>
    public virtual IStateChangingActionContext Append(IStateChangingActionContext other)
    {
        if (other is UndoableActionStateChangingAction otherAsUSCAction)
        {
            var newAction = new MultiUndoableAction(action.Name, new[] { action, otherAsUSCAction.action });
            HashSet<Action> mergeAction = new HashSet<Action>();
            if (toFollowWith != null)
            {
                mergeAction.UnionWith(toFollowWith);
            }
            if(otherAsUSCAction.toFollowWith != null)
            {
                mergeAction.UnionWith(otherAsUSCAction.toFollowWith);
            }
            return new UndoableActionStateChangingAction(undoRedoManager, newAction, mergeAction);
        }

        throw new Exception();
    }
}
