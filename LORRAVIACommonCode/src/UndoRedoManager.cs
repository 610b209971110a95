using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// The undo history of one <see cref="IUndoRedoContainer"/>. Both stacks are kept oldest first,
    /// so the last entry of UndoStack is the next action to undo and the last entry of RedoStack
    /// the next one to redo. The container's IsModified follows the top of the undo stack against
    /// its CleanActionID.
    /// </summary>
    public class UndoRedoManager : IUndoRedoManager
    {
        private readonly IUndoRedoContainer container;
        private readonly List<IUndoableAction> undoStack = new();
        private readonly List<IUndoableAction> redoStack = new();

        public UndoRedoManager(IUndoRedoContainer container)
        {
            this.container = container;
            UndoStack = undoStack.AsReadOnly();
            RedoStack = redoStack.AsReadOnly();
        }

        public ReadOnlyCollection<IUndoableAction> UndoStack { get; }
        public ReadOnlyCollection<IUndoableAction> RedoStack { get; }

        public event Action ActionTaken;

        /// <summary>
        /// An action whose Do fails is not recorded and leaves the redo stack as it was.
        /// </summary>
        public bool DoAction(IUndoableAction action)
        {
            if (!action.Do()) return false;
            Record(action);
            return true;
        }

        public void AddUndoableAction(IUndoableAction action)
        {
            Record(action);
        }

        /// <summary>
        /// Without a long-action handler the action runs at once; otherwise it runs through the
        /// handler and is recorded when it completes without error, cancellation or failure.
        /// </summary>
        public bool DoActionAsync(IUndoableAction action, ILongActionHandler la, EventHandler<RunWorkerCompletedEventArgs> complete, CancelEventHandler hdl, string title, bool is_finite, bool can_cancel)
        {
            if (la == null)
            {
                bool result = DoAction(action);
                complete?.Invoke(this, new RunWorkerCompletedEventArgs(result, null, false));
                return result;
            }

            la.SetupLongAction(title, is_finite, can_cancel, hdl);
            return la.DoLongActionModeless((s, e) => e.Result = action.Do(), null, (s, e) =>
            {
                if (e.Error == null && !e.Cancelled && e.Result is true) Record(action);
                complete?.Invoke(s, e);
            });
        }

        public bool CanUndo() => undoStack.Count > 0;

        public bool CanRedo() => redoStack.Count > 0;

        public bool UndoAction()
        {
            if (!UndoOne()) return false;
            Changed();
            return true;
        }

        public bool RedoAction()
        {
            if (!RedoOne()) return false;
            Changed();
            return true;
        }

        /// <summary>
        /// Undoes down to and including the action with this ID; false when it is not in the undo
        /// stack.
        /// </summary>
        public bool UndoActionsUntil(Guid id)
        {
            if (undoStack.All(a => a.ID != id)) return false;
            IUndoableAction undone;
            do
            {
                undone = undoStack[^1];
                UndoOne();
            } while (undone.ID != id);
            Changed();
            return true;
        }

        /// <summary>
        /// Undoes the actions done after the one with this ID, which stays done.
        /// </summary>
        public bool UndoActionsUntilExclusive(Guid id)
        {
            if (undoStack.All(a => a.ID != id)) return false;
            while (undoStack[^1].ID != id) UndoOne();
            Changed();
            return true;
        }

        /// <summary>
        /// Redoes up to and including the action with this ID; false when it is not in the redo
        /// stack.
        /// </summary>
        public bool RedoActionsUntil(Guid id)
        {
            if (redoStack.All(a => a.ID != id)) return false;
            IUndoableAction redone;
            do
            {
                redone = redoStack[^1];
                RedoOne();
            } while (redone.ID != id);
            Changed();
            return true;
        }

        public void ClearUndo()
        {
            undoStack.Clear();
            Changed();
        }

        public void ClearRedo()
        {
            redoStack.Clear();
            Changed();
        }

        public void RefreshModifiedState()
        {
            if (container == null) return;
            Guid top = undoStack.Count > 0 ? undoStack[^1].ID : Guid.Empty;
            container.IsModified = top != container.CleanActionID;
        }

        private void Record(IUndoableAction action)
        {
            undoStack.Add(action);
            redoStack.Clear();
            Changed();
        }

        private bool UndoOne()
        {
            if (undoStack.Count == 0) return false;
            var action = undoStack[^1];
            undoStack.RemoveAt(undoStack.Count - 1);
            action.Undo();
            redoStack.Add(action);
            return true;
        }

        private bool RedoOne()
        {
            if (redoStack.Count == 0) return false;
            var action = redoStack[^1];
            redoStack.RemoveAt(redoStack.Count - 1);
            action.Do();
            undoStack.Add(action);
            return true;
        }

        private void Changed()
        {
            RefreshModifiedState();
            ActionTaken?.Invoke();
        }
    }
}
