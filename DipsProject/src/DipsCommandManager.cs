using DipsAPI;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;
using IxroLia;

namespace DipsProject
{
    /// <summary>
    /// Contains all logic for keeping track of dynamic values to notify Commands they should enable or disable themselves.
    /// </summary>
    public class DipsCommandManager : CommandManager
    {
        protected readonly DynamicValue<Project> Project;

        private DynamicValueTracker<Project> projChangedListener;

        private DynamicValueTracker<bool> undoChangedListener;

        /// <summary>
        /// The trackers below keep this manager subscribed to the project and its undo state for
        /// its whole lifetime.
        /// </summary>
        public DipsCommandManager(IMessenger messenger, DynamicValue<Project> Project) : base(messenger)
        {
            this.Project = Project;

            // bool corresponds to whether undo button should be enabled
            DynamicValue<bool> canUndo = Project
                .MapWithSubChange<Project, IUndoRedoManager>(
                    (Project p, Action a) => { if (p != null) p.UndoRedoManager.ActionTaken += a; },
                    (Project p, Action a) => { if (p != null) p.UndoRedoManager.ActionTaken -= a; },
                    (Project p) => p?.UndoRedoManager)
                .Map((IUndoRedoManager u) => u?.CanUndo() ?? false);

            // Command enablement is re-checked whenever undo availability flips, not only when the
            // project is swapped.
            undoChangedListener = new(canUndo, OnCanUndoChanged, false);
            projChangedListener = new(Project, OnProjectChanged, false);
        }

        public void OnProjectChanged(Project p)
        {
            CheckCommandsCanExecute();
        }

        private void OnCanUndoChanged(bool canUndo)
        {
            CheckCommandsCanExecute();
        }
    }
}
