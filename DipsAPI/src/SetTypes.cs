using System.Collections.Generic;
using System.Drawing;
using AppAPI;
using DipsAPI.CoreTypes;

namespace DipsAPI;

#region Sets

/// <summary>
/// A joint set: its name, its colour and the window that picks its poles.
/// </summary>
[ProtoBuf.ProtoContract]
public class SetEntityInfo
{
    [ProtoBuf.ProtoMember(1)] public string ID { get; set; }
    [ProtoBuf.ProtoMember(2)] public Color Color { get; set; }
    [ProtoBuf.ProtoMember(3)] public SetWindowEntityInfo SetWindowEntityInfo { get; set; }
}

/// <summary>
/// The window of a set. SetWindowType says which one of the four windows is in use; the others
/// stay null.
/// </summary>
[ProtoBuf.ProtoContract]
public class SetWindowEntityInfo
{
    [ProtoBuf.ProtoMember(1)] public eSetWindowType SetWindowType { get; set; }
    [ProtoBuf.ProtoMember(2)] public CircularWindow? CircularSetWindow { get; set; }
    [ProtoBuf.ProtoMember(3)] public CurvedWindow? CurvedSetWindow { get; set; }
    [ProtoBuf.ProtoMember(4)] public WrappedFreehandWindow? WrappedFreehandSetWindow { get; set; }
    [ProtoBuf.ProtoMember(5)] public ClusterWindow? ClusterSetWindow { get; set; }
    [ProtoBuf.ProtoMember(6)] public SetStatisticsSettings StatisticsSettings { get; set; }
    [ProtoBuf.ProtoMember(7)] public Color Color { get; set; }

    /// <summary>
    /// The ID of the window in use; null when that window is missing.
    /// </summary>
    public string? GetID() => SetWindowType switch
    {
        eSetWindowType.Circular => CircularSetWindow?.ID,
        eSetWindowType.Curved => CurvedSetWindow?.ID,
        eSetWindowType.WrappedFreehand => WrappedFreehandSetWindow?.ID,
        eSetWindowType.Cluster => ClusterSetWindow?.ID,
        _ => null,
    };
}

[ProtoBuf.ProtoContract]
public class CircularWindow
{
    [ProtoBuf.ProtoMember(1)] public string ID { get; set; }
    [ProtoBuf.ProtoMember(2)] public TrendPlunge Center { get; set; }
    [ProtoBuf.ProtoMember(3)] public AngleData ConeAngle { get; set; }
}

/// <summary>
/// A window bounded by two corners in trend and plunge.
/// </summary>
[ProtoBuf.ProtoContract]
public class CurvedWindow
{
    [ProtoBuf.ProtoMember(1)] public string ID { get; set; }
    [ProtoBuf.ProtoMember(2)] public TrendPlunge FirstCorner { get; set; }
    [ProtoBuf.ProtoMember(3)] public TrendPlunge SecondCorner { get; set; }
}

/// <summary>
/// A polygon drawn on the stereonet; IsWrapped when it crosses the primitive circle.
/// </summary>
[ProtoBuf.ProtoContract]
public class FreehandWindow
{
    [ProtoBuf.ProtoMember(1)] public List<TrendPlunge> Polygon { get; set; } = new();
    [ProtoBuf.ProtoMember(2)] public bool IsWrapped { get; set; }
}

/// <summary>
/// A freehand window and, when it wraps, the part that comes back on the opposite side.
/// </summary>
[ProtoBuf.ProtoContract]
public class WrappedFreehandWindow
{
    [ProtoBuf.ProtoMember(1)] public string ID { get; set; }
    [ProtoBuf.ProtoMember(2)] public FreehandWindow PrimaryWindow { get; set; }
    [ProtoBuf.ProtoMember(3)] public FreehandWindow SecondaryWindow { get; set; }
}

/// <summary>
/// A set found by automatic cluster analysis: the poles of one cluster and how it was found.
/// </summary>
[ProtoBuf.ProtoContract]
public class ClusterWindow
{
    [ProtoBuf.ProtoMember(1)] public string ID { get; set; }
    [ProtoBuf.ProtoMember(2)] public int ClusterID { get; set; }
    [ProtoBuf.ProtoMember(3)] public List<int> ClusterLabels { get; set; } = new();
    [ProtoBuf.ProtoMember(4)] public AutomaticClusterAnalysisSettings ClusterSettings { get; set; }
    [ProtoBuf.ProtoMember(5)] public ProtoReference<DataFilter>? ClusterFilter { get; set; }
    [ProtoBuf.ProtoMember(6)] public List<FullDataFormat> UsedColumnHeaders { get; set; } = new();
    [ProtoBuf.ProtoMember(7)] public List<TrendPlunge> ClusterBearings { get; set; } = new();
    [ProtoBuf.ProtoMember(8)] public TrendPlunge ClusterCenter { get; set; }
    [ProtoBuf.ProtoMember(9)] public bool IsWrappedCluster { get; set; }
}

/// <summary>
/// Which confidence intervals of the set's mean plane are drawn. CustomInterval is a percentage.
/// </summary>
[ProtoBuf.ProtoContract]
public class SetStatisticsSettings
{
    [ProtoBuf.ProtoMember(1)] public bool OneStdDev { get; set; }
    [ProtoBuf.ProtoMember(2)] public bool TwoStdDev { get; set; }
    [ProtoBuf.ProtoMember(3)] public bool ThreeStdDev { get; set; }
    [ProtoBuf.ProtoMember(4)] public bool UseCustomInterval { get; set; }
    [ProtoBuf.ProtoMember(5)] public double CustomInterval { get; set; }
}

[ProtoBuf.ProtoContract]
public class SetEntityOptions
{
    [ProtoBuf.ProtoMember(1)] public PlaneOptions PlaneOptions { get; set; }
    [ProtoBuf.ProtoMember(2)] public bool ShowConfidenceCones { get; set; }
    [ProtoBuf.ProtoMember(3)] public Color ConfidenceConeColor { get; set; }
    [ProtoBuf.ProtoMember(4)] public bool ShowVariabilityCones { get; set; }
    [ProtoBuf.ProtoMember(5)] public Color VariabilityConeColor { get; set; }
}

/// <summary>
/// How one view shows the mean plane of one set.
/// </summary>
[ProtoBuf.ProtoContract]
public class SetEntityVisibility
{
    [ProtoBuf.ProtoMember(1)] public bool IsVisible { get; set; }
    [ProtoBuf.ProtoMember(2)] public SetEntityOptions Options { get; set; }
    [ProtoBuf.ProtoMember(3)] public ProtoReference<SetEntityInfo> SetEntityReference { get; set; }
}

/// <summary>
/// Whether one view shows the window of one set.
/// </summary>
[ProtoBuf.ProtoContract]
public class SetWindowEntityVisibility
{
    [ProtoBuf.ProtoMember(1)] public bool IsVisible { get; set; }
    [ProtoBuf.ProtoMember(2)] public ProtoReference<SetEntityInfo> SetEntityReference { get; set; }
}

#endregion

#region Traverses

[ProtoBuf.ProtoContract]
public class TraverseEntityOptions
{
    [ProtoBuf.ProtoMember(1)] public bool ShowAllPoints { get; set; }
    [ProtoBuf.ProtoMember(2)] public bool ShowLabel { get; set; }
    [ProtoBuf.ProtoMember(3)] public bool ShowBlindZone { get; set; }
}

/// <summary>
/// How one view shows one orientation data set (traverse).
/// </summary>
[ProtoBuf.ProtoContract]
public class TraverseEntityVisibility
{
    [ProtoBuf.ProtoMember(1)] public bool IsVisible { get; set; }
    [ProtoBuf.ProtoMember(2)] public TraverseEntityOptions Options { get; set; }
    [ProtoBuf.ProtoMember(3)] public ProtoReference<OrientationDataSet> TraverseEntityReference { get; set; }
}

#endregion

#region Data operations

/// <summary>
/// Rotation of the poles (and optionally of the sets and user planes) by CWRotationAngle,
/// clockwise, about RotationAxis.
/// </summary>
[ProtoBuf.ProtoContract]
public class RotateDataSettings
{
    [ProtoBuf.ProtoMember(1)] public TrendPlunge RotationAxis { get; set; }
    [ProtoBuf.ProtoMember(2)] public AngleData CWRotationAngle { get; set; }
    [ProtoBuf.ProtoMember(3)] public bool RotateSets { get; set; }
    [ProtoBuf.ProtoMember(4)] public bool RotateUserPlanes { get; set; }
}

/// <summary>
/// One synthetic joint set: JointQuantity poles around the mean plane, spread by a Fisher
/// distribution given by StandardDeviation or FisherK.
/// </summary>
[ProtoBuf.ProtoContract]
public class SyntheticJointSet
{
    [ProtoBuf.ProtoMember(1)] public AngleData MeanDip { get; set; }
    [ProtoBuf.ProtoMember(2)] public AngleData MeanDipDirection { get; set; }
    [ProtoBuf.ProtoMember(3)] public AngleData StandardDeviation { get; set; }
    [ProtoBuf.ProtoMember(4)] public double FisherK { get; set; }
    [ProtoBuf.ProtoMember(5)] public int JointQuantity { get; set; }
}

[ProtoBuf.ProtoContract]
public class SyntheticJointsSettings
{
    [ProtoBuf.ProtoMember(1)] public List<SyntheticJointSet> JointSets { get; set; } = new();
    [ProtoBuf.ProtoMember(2)] public bool ApplyRandomJoints { get; set; }
    [ProtoBuf.ProtoMember(3)] public int RandomJointQuantity { get; set; }
    [ProtoBuf.ProtoMember(4)] public bool ApplyError { get; set; }
    [ProtoBuf.ProtoMember(5)] public AngleData DipError { get; set; }
    [ProtoBuf.ProtoMember(6)] public AngleData DipDirectionError { get; set; }
    [ProtoBuf.ProtoMember(7)] public eSyntheticJointError ErrorType { get; set; }
    [ProtoBuf.ProtoMember(8)] public eFisherDistributionDefinition FisherDistributionDefinition { get; set; }
}

#endregion
