namespace DipsProject;

/// <summary>
/// Returned by a command that starts at once and finishes later, from the events of the entities
/// and dialogs it opened.
/// </summary>
public sealed class CommandHandle
{
}
