using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject;

/// <summary>
/// A view that draws its poles as pole or dip vectors.
/// </summary>
public interface IVectorModeSettings
{
    SettableState<eVectorMode> VectorMode { get; }
}
