using DipsComputeFlow.Data;

namespace DipsProject.ViewModels;

/// <summary>
/// A row of processed data that stands for one pole with its extra data.
/// </summary>
public interface IPlanarInfo
{
    PoleWithExtraData PlanarInfo { get; }
}
