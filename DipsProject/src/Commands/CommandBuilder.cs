using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;

namespace DipsProject.Commands;

/// <summary>
/// Instances might be created when a document becomes active, and discarded (disposed) when that document is inactive.
/// A single instance is tied to a specific document's collection of relay commands.
/// </summary>
public class CommandBuilder : IDisposable
{
    // This is a subscriber to the currently active project. Were we to use WeakReferenceMessenger.Default.Register(this) , we would not need
    // to call UnregisterAll()
    // But, UnregisterAll also handles all other messages from the object itself (like non-static handlers for other messages, like ActiveOperationChangedMessage) so.
    private readonly IOperationManager operationManager;
    private readonly DynamicValueTracker<Project> projChangedListener;
    private readonly DynamicValueTracker<bool> undoChangedListener;
    private readonly IUndoRedoManager _undoRedoManager;

    private bool _disposed = false;

    /// <summary>
    /// Only commands created through this builder are refreshed; Dispose clears the list so a
    /// discarded document's commands stop being notified.
    /// </summary>
    private readonly IList<IRelayCommand> relayCommandList = new List<IRelayCommand>();

    public CommandBuilder(IOperationManager operationManager, IUndoRedoManager undoRedoManager)
    {
        this.operationManager = operationManager;
        _undoRedoManager = undoRedoManager;
        // Registrations are keyed on this instance; Dispose must call UnregisterAll or the
        // handlers keep firing for an inactive document.
        WeakReferenceMessenger.Default.Register<ActiveOperationChangedMessage>(this, (_, m) => ReceiveActiveOperationChanged(m));
        WeakReferenceMessenger.Default.Register<ActiveDocumentViewChangedMessage>(this, (_, m) => ReceiveActiveDocumentViewChanged(m));

        // A strong event subscription, so it must be removed in Dispose or the undo manager keeps
        // this builder alive.
        undoRedoManager.ActionTaken += OnUndoRedoChanged;
    }

    private void ReceiveActiveOperationChanged(ActiveOperationChangedMessage m)
    {
        CheckCommandsCanExecute();
    }

    private void ReceiveActiveDocumentViewChanged(ActiveDocumentViewChangedMessage m)
    {
        CheckCommandsCanExecute();
    }

    private void OnUndoRedoChanged()
    {
        CheckCommandsCanExecute();
    }

    private void CheckCommandsCanExecute()
    {
        foreach (IRelayCommand command in relayCommandList)
        {
            command.NotifyCanExecuteChanged();
        }
    }

    private bool IsIdleState()
    {
        // With no operation manager the command is treated as idle, so commands still run.
        return operationManager?.isIdleState ?? true;
    }

    /// <summary>
    /// The operation receives a completion callback and must call it, possibly later, to unlock the
    /// UI; if it never does, every command here stays disabled.
    /// </summary>
    public IRelayCommand CreateCommand(string operationName, Action<Action> operation, Func<bool> canExecute = null)
    {
        RelayCommand relayCommand = new RelayCommand(() =>
        {
            // The operation will MODIFY a project. That happens when it is executed, and not when it is undone and redone (important).
            operationManager?.SetOperation(new Operation(operationName));

            operation(() => { operationManager?.SetIdleState(); }); // Clear the operation if one exists, so that the window isn't locked. Otherwise, the user would have to restart the application

        }, () => IsIdleState() && (canExecute?.Invoke()??true));
        relayCommandList.Add(relayCommand);
        return relayCommand;
    }

    public IRelayCommand CreateCommand(string operationName, System.Action operation, Func<bool> canExecute = null)
    {
        RelayCommand relayCommand = new RelayCommand(() =>
        {
            // The operation will MODIFY a project. That happens when it is executed, and not when it is undone and redone (important).
            operationManager?.SetOperation(new Operation(operationName));

            try
            {
                operation();
            }
            finally
            {
                // In a finally block: if the operation throws, the operation state is still cleared and
                // the commands are enabled again.
                operationManager?.SetIdleState(); // Clear the operation if one exists, so that the window isn't locked. Otherwise, the user would have to restart the application
            }
        }, () => IsIdleState() && (canExecute?.Invoke()??true));
        relayCommandList.Add(relayCommand);
        return relayCommand;
    }

    public void Dispose()
    {
        // Guards repeated disposal; unsubscribing twice is harmless but the flag keeps the
        // sequence single.
        if (_disposed) return;
        _disposed = true;
        _undoRedoManager.ActionTaken -= OnUndoRedoChanged;
        WeakReferenceMessenger.Default.UnregisterAll(this);
        relayCommandList.Clear();
    }
}
