namespace DipsProject;

/// <summary>
/// The kind of project data a change touches.
/// </summary>
public enum ProjectDataChangeCategory
{
    OrientationDataSet,
    Set,
    UserPlane,
    Fold,
    DataFilter
}

/// <summary>
/// What happened to the piece of data.
/// </summary>
public enum ProjectDataChangeKind
{
    Added,
    Removed,
    Modified
}
