/*
 * Extends the visibility group with Import and Export commands. These commands wrap
 * caller-supplied actions through a command builder. The command labels are built from the group
 * name in lower case, so a group named "Tools" gives "Import tools" and "Export tools".
 */
using CommunityToolkit.Mvvm.Input;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

/// <summary>
///     Base class. Defines a grouping of a type of visibility object.
/// </summary>
public class ImportExportableTypeGroupEntity<T> : TypeGroupEntity<T>, IImportExportableVisibilityObject
    where T : class, IGroupableVisibilityObject
{
    private readonly DipsProject.Commands.CommandBuilder _commandBuilder;

    public ImportExportableTypeGroupEntity(string GroupName, SettableState<bool> isVisible,
        IOperationManager operationManager,
        IUndoRedoManager undoRedoManager, System.Action import, System.Action export) : base(GroupName, isVisible)
    {
        this._commandBuilder = new DipsProject.Commands.CommandBuilder(operationManager, undoRedoManager);

        this.ImportCommand =
            _commandBuilder.CreateCommand("Import " + GroupName.ToLower(), import);
        this.ExportCommand =
            _commandBuilder.CreateCommand("Export " + GroupName.ToLower(), export);
    }

    /// <summary>
    /// The base class detaches its event handlers first, and then the command builder that owns
    /// both commands is disposed.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        _commandBuilder.Dispose();
    }

    #region Operations

    public IRelayCommand ImportCommand { get; }

    public IRelayCommand ExportCommand { get; }

    #endregion
}
