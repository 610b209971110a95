namespace DipsProject;

/// <summary>
/// The group of project data a change falls in, following the parts of <see cref="ProjectData"/>.
/// </summary>
public enum ProjectDataChangeCategory
{
    Settings,
    DataFilters,
    OrientationData,
    DfnTemplates,
    Sets,
    UserPlanes,
    Folds,
    Views,
}

/// <summary>
/// What happened to the item a <see cref="ProjectDataChangeInfo"/> names.
/// </summary>
public enum ProjectDataChangeKind
{
    Added,
    Modified,
    Removed,
}
