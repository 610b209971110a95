using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

/// <summary>
/// A view model shown for one tracked item of the project's entities.
/// </summary>
public interface IEntityInstance<T>
{
    ITrackableSetItem<T> TrackableSetItem { get; }
}
