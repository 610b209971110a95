using DipsComputeFlow.Data;

namespace DipsProject.ViewModels;

/// <summary>
/// A row of processed data that stands for one pole with its extra data and its set.
/// </summary>
public interface IPlanarInfo
{
    PoleWithExtraData PlanarInfo { get; }

    /// <summary>
    /// The set the pole belongs to, if any.
    /// </summary>
    DipsData.FeatureAnalysis.Set? SetAssociation { get; }
}
