using LORRAVIA.CommonCode;

namespace DipsProject;

/// <summary>
/// The project a command works on, with the operation manager that marks the command busy and
/// sets it idle again.
/// </summary>
public sealed class ProjectOperationManager(Project activeDocument, IOperationManager? operationManager)
{
    public Project ActiveDocument { get; } = activeDocument;

    public IOperationManager? OperationManager { get; } = operationManager;
}
