using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LORRAVIA.CommonCode;
/// <summary>
/// Keeps separate undo and redo stacks of actions, each with a Guid ID used by the range methods.
/// </summary>
public interface IUndoRedoManager
{
    /// <summary>
    /// Returns the boolean result of running the action.
    /// </summary>
    bool DoAction(IUndoableAction action);
    /// <summary>
    /// Takes an action without the DoAction return value, for example one whose change has already
    /// been applied.
    /// </summary>
    void AddUndoableAction(IUndoableAction action);
    /// <summary>
    /// Runs the action through a long-action handler, with a title, finite or indefinite progress,
    /// and optional cancellation.
    /// </summary>
    bool DoActionAsync(IUndoableAction action, ILongActionHandler la, EventHandler<RunWorkerCompletedEventArgs> complete, CancelEventHandler hdl, string title, bool is_finite, bool can_cancel);

    /// <summary>
    /// Returns whether or not there is an action available to undo.
    /// </summary>
    bool CanUndo();

    /// <summary>
    /// Undoes the action (if possible)
    /// </summary>
    /// <returns>true if it an action was undone</returns>
    bool UndoAction();

    /// <summary>
    /// undo actions until event occured
    /// last undone event included
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    bool UndoActionsUntil(Guid id);

    /// <summary>
    /// undo actions until event occured
    /// last undone event not included
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    bool UndoActionsUntilExclusive(Guid id);


    /// <summary>
    /// Empties the undo stack only.
    /// </summary>
    void ClearUndo();



    /// <summary>
    /// Returns whether or not there is an action available to Redo.
    /// </summary>
    bool CanRedo();

    /// <summary>
    /// Redo the last Undone event.
    /// </summary>
    /// <returns>True  if an action was Redone</returns>
    bool RedoAction();

    /// <summary>
    /// redoes actions until specified event
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    bool RedoActionsUntil(Guid id);

    /// <summary>
    /// Empties the redo stack only.
    /// </summary>
    void ClearRedo();

    /// <summary>
    /// Recomputes IsModified, typically by comparing the history with CleanActionID.
    /// </summary>
    void RefreshModifiedState();



    ReadOnlyCollection<IUndoableAction> UndoStack { get; }
    ReadOnlyCollection<IUndoableAction> RedoStack { get; }
    /// <summary>
    /// Raised after the history changes.
    /// </summary>
    event Action ActionTaken;
}
