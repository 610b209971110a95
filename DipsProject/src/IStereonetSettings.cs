using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject;

/// <summary>
/// A stereonet view's kinematic analysis and intersection settings.
/// </summary>
public interface IStereonetSettings
{
    SettableState<KinematicAnalysisSettings> KinematicAnalysisSettings { get; }

    SettableState<eIntersectionType> IntersectionType { get; }

    SettableState<SetVersusSet> SetVersusSet { get; }
}
