namespace DipsProject.ViewModels.Interfaces;

/// <summary>
/// A view that places entities by drawing, through the stereonet whose coordinate system they are
/// drawn in.
/// </summary>
public interface IEntityMode
{
    DipsStereonet2DUCViewModel ActiveEntityCoordinateSystemViewModel { get; }
}
