using LORRAVIA.CommonCode;

namespace DipsWorkspaceContext;

/// <summary>
/// A view model that follows the workspace's active project: it subscribes this handler to
/// <see cref="IRaiseProjectChanged.ActiveProjectChanged"/>.
/// </summary>
public interface IListenForChangeProjects
{
    void OnActiveProjectChanged(object? sender, IProject newProject);
}
