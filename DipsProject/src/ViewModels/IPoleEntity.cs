using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

/// <summary>
/// The poles layer of a stereonet view.
/// </summary>
public interface IPoleEntity : IVisibilityObject
{
}
