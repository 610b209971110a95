/*
 * Dropdown-with-button items that list the steps on the current undo or redo stack, each step an
 * item that undoes or redoes back to it. The base class finds the undo/redo manager through a
 * supplied delegate and looks it up again whenever the active project changes. It rebuilds the
 * list whenever that manager reports an action. Dispose removes both event subscriptions, so items
 * built with a project-change source should be disposed when dropped.
 */
using CommunityToolkit.Mvvm.Collections;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.CommonCode.Ribbons
{
    public abstract class UndoRedoManagerRibbonItemModelBase : RibbonDropdownWithButtonItemModel, IDisposable
    {
        /// <summary>
        /// The manager currently subscribed to; it is swapped only in OnActiveProjectChanged.
        /// </summary>
        protected IUndoRedoManager _undoRedoManager;
        protected readonly Func<IUndoRedoManager> _getUndoRedoManager;
        protected readonly IRaiseProjectChanged _raiseProjectChanged;

        /// <summary>
        /// Starts with an empty sub-item list that UpdateItems fills.
        /// </summary>
        protected UndoRedoManagerRibbonItemModelBase(IUICommandModel uiCommand, string caption, string alternateCaption = "", Func<IUndoRedoManager> getUndoRedoManager = null, IRaiseProjectChanged raiseProjectChanged = null)
            : base(new List<RibbonItemModel>(), uiCommand, caption, alternateCaption: alternateCaption)
        {
            _getUndoRedoManager = getUndoRedoManager;
            _raiseProjectChanged = raiseProjectChanged;
            if (_raiseProjectChanged != null)
            {
                _raiseProjectChanged.ActiveProjectChanged += OnActiveProjectChanged;

            }
            // Binds the manager current at construction, since no project change has fired yet;
            // this also runs when raiseProjectChanged is null.
            OnActiveProjectChanged(null, null);
        }

        private void OnActiveProjectChanged(object sender, IProject newProject)
        {
            IUndoRedoManager newManager = _getUndoRedoManager?.Invoke();
            // The same manager again leaves subscriptions and list as they are, which avoids a
            // second ActionTaken subscription.
            if (!ReferenceEquals(_undoRedoManager, newManager))
            {
                // Unsubscribing the old manager first stops it from rebuilding this list after it
                // has been replaced.
                if (_undoRedoManager != null)
                    _undoRedoManager.ActionTaken -= UpdateItems;
                _undoRedoManager = newManager;
                // No manager leaves the dropdown empty.
                if (_undoRedoManager != null)
                {
                    _undoRedoManager.ActionTaken += UpdateItems;
                    UpdateItems();
                }
                else
                    Commands.Clear();
            }
        }

        /// <summary>
        /// Rebuilds Commands from the current manager's stack; called on ActionTaken and on
        /// re-binding.
        /// </summary>
        protected abstract void UpdateItems();

        /// <summary>
        /// The item stays usable after this but no longer follows project or stack changes.
        /// </summary>
        public void Dispose()
        {
            // Unbind from the project change event.
            if (_raiseProjectChanged != null)
            {
                _raiseProjectChanged.ActiveProjectChanged -= OnActiveProjectChanged;
            }
            // Unbind from the action taken event
            if (_undoRedoManager != null)
                _undoRedoManager.ActionTaken -= UpdateItems;
        }
    }

    public class UndoManagerRibbonItemModel : UndoRedoManagerRibbonItemModelBase
    {
        public UndoManagerRibbonItemModel(IUICommandModel uiCommand, string caption, string alternateCaption = "", Func<IUndoRedoManager> getUndoRedoManager = null, IRaiseProjectChanged raiseProjectChanged = null)
            : base(uiCommand, caption, alternateCaption: alternateCaption, getUndoRedoManager: getUndoRedoManager, raiseProjectChanged: raiseProjectChanged)
        {

        }

        protected override void UpdateItems()
        {
            // A null manager, a null stack or an empty stack all end with an empty list.
            if (_undoRedoManager?.UndoStack == null || _undoRedoManager.UndoStack.Count == 0)
            {
                Commands.Clear();
                return;
            }
            Commands.Clear();
            // Items appear in the reverse of the order UndoStack enumerates, e.g. A, B, C gives C,
            // B, A.
            foreach (var action in _undoRedoManager.UndoStack.Reverse())
            {
                // Copied to a local so that each lambda keeps its own step's ID.
                var actionId = action.ID;
                // Running it undoes back through this step; whether it can run is decided by the
                // manager's CanUndo, not by the step.
                var relayCommand = new RelayCommand(() =>
                {
                    _undoRedoManager.UndoActionsUntil(actionId);
                }, () => _undoRedoManager.CanUndo());
                // No icon; caption and alternate caption are the step name, and
                // RibbonItemModel.Execute runs relayCommand through this command model.
                RibbonItemModel tmp = new RibbonItemModel(new UICommandModel("UndoToAction", action.Name, action.Name, "Undo all actions up to and including " + action.Name, null, relayCommand), null, action.Name, action.Name);
                Commands.Add(
                    tmp
                );
            }
        }
    }

    public class RedoManagerRibbonItemModel : UndoRedoManagerRibbonItemModelBase
    {
        public RedoManagerRibbonItemModel(IUICommandModel uiCommand, string caption, string alternateCaption = "", Func<IUndoRedoManager> getUndoRedoManager = null, IRaiseProjectChanged raiseProjectChanged = null)
                    : base(uiCommand, caption, alternateCaption: alternateCaption, getUndoRedoManager: getUndoRedoManager, raiseProjectChanged: raiseProjectChanged)
        {

        }

        protected override void UpdateItems()
        {
            if (_undoRedoManager?.RedoStack == null || _undoRedoManager.RedoStack.Count == 0)
            {
                Commands.Clear();
                return;
            }
            Commands.Clear();
            // Same layout as the undo list, built from RedoStack in reverse enumeration order.
            foreach (var action in _undoRedoManager.RedoStack.Reverse())
            {
                var actionId = action.ID;
                // Redoes through the chosen step, gated by the manager's CanRedo.
                var relayCommand = new RelayCommand(() =>
                {
                    _undoRedoManager.RedoActionsUntil(actionId);
                }, () => _undoRedoManager.CanRedo());
                RibbonItemModel tmp = new RibbonItemModel(new UICommandModel("RedoToAction", action.Name, action.Name, "Redo all actions up to and including " + action.Name, null, relayCommand), null, action.Name, action.Name);
                Commands.Add(
                    tmp
                );
            }
        }
    }
}
