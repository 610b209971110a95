using DipsAPI;

namespace DipsProject;

/// <summary>
/// Describes the kind of change to data.
/// </summary>
/// <param name="Category">The data category of the change.</param>
/// <param name="Name">The name of the piece of data.</param>
/// <param name="Kind">The type or kind of change to the item.</param>
public readonly record struct ProjectDataChangeInfo(
  ProjectDataChangeCategory Category,
  string Name,
  ProjectDataChangeKind Kind
);
