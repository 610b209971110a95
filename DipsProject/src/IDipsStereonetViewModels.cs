using System;

namespace DipsProject
{
    /// <summary>
    /// The 2D stereonet view's view model, as the workspace releases it when its view closes.
    /// </summary>
    public interface IDipsStereonet2DViewModel : IDisposable
    {
    }

    /// <summary>
    /// The 3D stereonet view's view model, as the workspace releases it when its view closes.
    /// </summary>
    public interface IDipsStereonet3DViewModel : IDisposable
    {
    }
}
