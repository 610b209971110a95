namespace DipsProject.ViewModels;

/// <summary>
/// A visibility object registered with the manager that holds its related objects.
/// </summary>
public interface IGroupedVisibilityObject
{
    IVisibilityObjectManager VisibilityObjectManager { get; }
}
