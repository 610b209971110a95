/*
 * Defines protobuf-net data contracts for the DipsAPI namespace: calculator tools, joint spacing,
 * frequency and RQD analyses, kinematic and sensitivity settings, cluster analysis, orientation
 * data sets, planes, poles, project data and chart settings. Each member's ProtoMember number is
 * its identity when serialized, so changing or reusing a number breaks reading data written with
 * the old layout, while renaming or reordering members does not. Links between entities are held
 * as AppAPI.ProtoReference<T> values. ModelDataConversion is the only type with logic: it copies
 * mesh arrays out of an LDViewport.Model into serializable MeshData and rebuilds a viewport model
 * from them.
 */
namespace DipsAPI;

#region Calculators Tools

/// <summary>
/// Two poles plus display state; the line and plane intersection calculator classes below use the
/// same five tags and types, but they are separate classes, so a change here does not carry over to
/// them.
/// </summary>
[ProtoBuf.ProtoContract]
public class MeasureAngleToolEntityInfo
{
    [ProtoBuf.ProtoMember(1)]
    public bool IsVisible { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public string? Name { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public System.Drawing.Color Color { get; set; }

    [ProtoBuf.ProtoMember(4)]
    public TrendPlunge Pole1 { get; set; }

    [ProtoBuf.ProtoMember(5)]
    public TrendPlunge Pole2 { get; set; }
}

[ProtoBuf.ProtoContract]
public class IntersectionEntityVisibility
{
    [ProtoBuf.ProtoMember(1)]
    public bool IsVisible { get; set; }

    /// <summary>
    /// Nullable; protobuf-net writes nothing for a null reference, so it reads back as null rather
    /// than as an empty options object.
    /// </summary>
    [ProtoBuf.ProtoMember(2)]
    public IntersectionOptions? IntersectionOptions { get; set; }
}

[ProtoBuf.ProtoContract]
public class IntersectionOptions
{
    [ProtoBuf.ProtoMember(1)]
    public eIntersectionType IntersectionType { get; set; }

    /// <summary>
    /// Explicitly null by default, so intersection types that do not compare two sets simply leave
    /// this unset and it is omitted on the wire.
    /// </summary>
    [ProtoBuf.ProtoMember(2)]
    public SetVersusSet? SetVersusSet { get; set; } = null;
}

[ProtoBuf.ProtoContract]
public class SetVersusSet
{
    /// <summary>
    /// SetA and SetB form the pair of sets that IntersectionOptions can carry for a set-against-set
    /// intersection.
    /// </summary>
    [ProtoBuf.ProtoMember(1)]
    public AppAPI.ProtoReference<SetEntityInfo> SetA { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public AppAPI.ProtoReference<SetEntityInfo> SetB { get; set; }
}

#endregion Calculators Tools

#region Analyses

[ProtoBuf.ProtoContract]
public class JointSpacingAnalysisSettings
{
    [ProtoBuf.ProtoMember(1)]
    public eSpacingOption SpacingOption { get; set; }

    /// <summary>
    /// Nullable reference to a single set, unlike Traverses, which is a list of data sets.
    /// </summary>
    [ProtoBuf.ProtoMember(2)]
    public AppAPI.ProtoReference<SetEntityInfo>? Set { get; set; }

    /// <summary>
    /// Starts as an empty list; protobuf-net adds deserialized items into the existing list, so any
    /// items placed here by default would be merged with incoming ones.
    /// </summary>
    [ProtoBuf.ProtoMember(3)]
    public List<AppAPI.ProtoReference<OrientationDataSet>> Traverses { get; set; } = [];

    [ProtoBuf.ProtoMember(4)]
    public int NumIntervals { get; set; }

    [ProtoBuf.ProtoMember(5)]
    public bool ShowBestFitDistribution { get; set; } = false;

    [ProtoBuf.ProtoMember(6)]
    public CustomHistogramOptions? CustomOptions { get; set; }
}

[ProtoBuf.ProtoContract]
public class JointFrequencyAnalysisSettings
{
    [ProtoBuf.ProtoMember(1)]
    public Interval? Interval { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public List<AppAPI.ProtoReference<OrientationDataSet>> Traverses { get; set; } = [];

    /// <summary>
    /// Tags need not be consecutive: this member is tag 4 with no tag 3 in the class, and only the
    /// number identifies it when serialized.
    /// </summary>
    [ProtoBuf.ProtoMember(4)]
    public bool IsWeighted { get; set; } = false;
}

[ProtoBuf.ProtoContract]
public class RQDAnalysisSettings
{
    [ProtoBuf.ProtoMember(1)]
    public Interval? Interval { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public CoreTypes.LengthData IntactCoreCutoffLength { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public List<AppAPI.ProtoReference<OrientationDataSet>> Traverses { get; set; } = [];
}

/// <summary>
/// Shared by the joint frequency and RQD settings above, which both hold it as a nullable member.
/// </summary>
[ProtoBuf.ProtoContract]
public class Interval
{
    [ProtoBuf.ProtoMember(1)]
    public eIntervalOption IntervalOption { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public CoreTypes.LengthData DistanceInterval { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public CoreTypes.LengthData DistanceMoveIncrement { get; set; }
}

#endregion Analyses

#region Kinematic

[ProtoBuf.ProtoContract]
public class KinematicAnalysisEntityVisibility
{
    [ProtoBuf.ProtoMember(1)]
    public bool IsVisible { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public bool HighlightCriticalVectors { get; set; }
}

[ProtoBuf.ProtoContract]
public class KinematicAnalysisSettings
{
    /// <summary>
    /// The same failure mode enum appears in KinematicSensitivitySettings, which replaces these
    /// single angles with ranges.
    /// </summary>
    [ProtoBuf.ProtoMember(1)]
    public eFailureModeOption FailureModeOption { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public CoreTypes.AngleData SlopeDip { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public CoreTypes.AngleData SlopeDipDirection { get; set; }

    [ProtoBuf.ProtoMember(4)]
    public CoreTypes.AngleData FrictionAngle { get; set; }

    [ProtoBuf.ProtoMember(5)]
    public CoreTypes.AngleData LateralLimits { get; set; }
}

/// <summary>
/// Uses public fields rather than properties; protobuf-net serializes fields marked with
/// ProtoMember the same way.
/// </summary>
[ProtoBuf.ProtoContract]
public class AngleSensitivityRange
{
    [ProtoBuf.ProtoMember(1)]
    public bool Apply;          // Whether to compute range for this setting

    [ProtoBuf.ProtoMember(2)]
    public CoreTypes.AngleData Current;

    [ProtoBuf.ProtoMember(3)]
    public CoreTypes.AngleData RangeFrom;

    [ProtoBuf.ProtoMember(4)]
    public CoreTypes.AngleData RangeTo;

    [ProtoBuf.ProtoMember(5)]
    public CoreTypes.AngleData Interval;
}

[ProtoBuf.ProtoContract]
public class KinematicSensitivitySettings
{
    [ProtoBuf.ProtoMember(1)]
    public eFailureModeOption FailureModeOption { get; set; }

    /// <summary>
    /// Each of the four angle ranges is nullable and independently omitted when null, so readers
    /// must check each one.
    /// </summary>
    [ProtoBuf.ProtoMember(2)]
    public AngleSensitivityRange? SlopeDip { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public AngleSensitivityRange? SlopeDipDirection { get; set; }

    [ProtoBuf.ProtoMember(4)]
    public AngleSensitivityRange? FrictionAngle { get; set; }

    [ProtoBuf.ProtoMember(5)]
    public AngleSensitivityRange? LateralLimits { get; set; }

    [ProtoBuf.ProtoMember(6)]
    public bool IsWeighted { get; set; } = false;

    [ProtoBuf.ProtoMember(7)]
    public eKinematicSensitivityChartType ChartType { get; set; }

    [ProtoBuf.ProtoMember(8)]
    public eCriticalType Critical { get; set; }

    /// <summary>
    /// Reuses the same IntersectionOptions type as IntersectionEntityVisibility.
    /// </summary>
    [ProtoBuf.ProtoMember(9)]
    public IntersectionOptions? IntersectionOptions { get; set; }
}

#endregion Kinematic

/// <summary>
/// Declared as a record, so two Lineation instances compare equal when their Angle and Direction
/// match, not by reference.
/// </summary>
[ProtoBuf.ProtoContract]
public record Lineation
{
    [ProtoBuf.ProtoMember(1)]
    public CoreTypes.AngleData Angle { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public eLineationDirection Direction { get; set; }
}

#region Cluster Analysis

[ProtoBuf.ProtoContract]
public class ManualClusterAnalysisSettings
{
    [ProtoBuf.ProtoMember(1)]
    public CoreTypes.AngleData MaximumClusterSize { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public System.Drawing.Color EntityColor { get; set; }

    /// <summary>
    /// Null by default, unlike the empty lists elsewhere; an empty list is also written as nothing,
    /// so both cases come back null after a round trip.
    /// </summary>
    [ProtoBuf.ProtoMember(3)]
    public List<TrendPlunge>? InitialGuesses { get; set; } = null;

    [ProtoBuf.ProtoMember(4)]
    public SetStatisticsSettings? SetStatisticsSettings { get; set; }
}

#endregion Cluster Analysis

#region Calculator Tools

/// <summary>
/// Same five tags and types as MeasureAngleToolEntityInfo and the plane calculator class below.
/// </summary>
[ProtoBuf.ProtoContract]
public class LineIntersectionCalculatorToolEntityInfo
{
    [ProtoBuf.ProtoMember(1)]
    public bool IsVisible { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public string? Name { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public System.Drawing.Color Color { get; set; }

    [ProtoBuf.ProtoMember(4)]
    public TrendPlunge Pole1 { get; set; }

    [ProtoBuf.ProtoMember(5)]
    public TrendPlunge Pole2 { get; set; }
}

[ProtoBuf.ProtoContract]
public class PlaneIntersectionCalculatorToolEntityInfo
{
    [ProtoBuf.ProtoMember(1)]
    public bool IsVisible { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public string? Name { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public System.Drawing.Color Color { get; set; }

    [ProtoBuf.ProtoMember(4)]
    public TrendPlunge Pole1 { get; set; }

    [ProtoBuf.ProtoMember(5)]
    public TrendPlunge Pole2 { get; set; }
}

#endregion Calculator Tools

/// <summary>
/// Holds flat arrays: three floats per vertex in Vertices. Indices are ushort, so an index can only
/// reach vertices 0 to 65535 in one mesh.
/// </summary>
[ProtoBuf.ProtoContract]
public class MeshData
{
    // Vertices: (x,y,z) per vertex.
    [ProtoBuf.ProtoMember(1)]
    public float[] Vertices { get; set; } = [];

    // Optional normals (nx,ny,nz per vertex).
    [ProtoBuf.ProtoMember(2)]
    public float[] Normals { get; set; } = [];

    // Optional texcoords (u,v per vertex).
    [ProtoBuf.ProtoMember(3)]
    public float[] Texcoords { get; set; } = [];

    // Optional vertex colors.
    [ProtoBuf.ProtoMember(4)]
    public byte[] Colors { get; set; } = [];

    // Indices
    [ProtoBuf.ProtoMember(5)]
    public ushort[] Indices { get; set; } = [];
}

/// <summary>
/// Serializable container of meshes, filled and read by ModelDataConversion.
/// </summary>
[ProtoBuf.ProtoContract]
public class ModelData
{
    [ProtoBuf.ProtoMember(1)]
    public List<MeshData> Meshes { get; set; } = [];
}

/// <summary>
/// Converts between the viewport's mesh model and the serializable ModelData, in both directions.
/// </summary>
public static class ModelDataConversion
{
    // Build ModelData from LDViewport.Model
    public static ModelData FromModel(LDViewport.Model model)
    {
        // A null model or a null Meshes collection yields an empty ModelData rather than null.
        var result = new ModelData();
        if (model?.Meshes is null)
            return result;

        foreach (var mesh in model.Meshes)
        {
            // Null meshes are skipped, so result.Meshes can be shorter than the source and its
            // indexes need not match.
            if (mesh is null) continue;

            // Each array is cloned; since the elements are value types, the ModelData owns
            // separate copies and later edits to the viewport mesh do not reach it. Null arrays
            // become empty arrays.
            result.Meshes.Add(new MeshData
            {
                Vertices = mesh.Vertices  != null ? (float[])mesh.Vertices.Clone()  : [],
                Normals = mesh.Normals   != null ? (float[])mesh.Normals.Clone()   : [],
                Texcoords = mesh.Texcoords != null ? (float[])mesh.Texcoords.Clone() : [],
                Colors = mesh.Colors    != null ? (byte[])mesh.Colors.Clone()     : [],
                Indices = mesh.Indices   != null ? (ushort[])mesh.Indices.Clone()   : []
            });
        }

        // Returned list follows the source mesh order, minus skipped nulls.
        return result;
    }

    // Rebuild LDViewport.Model from ModelData
    public static LDViewport.Model ToModel(ModelData data)
    {
        // For null or empty input, the returned model has an empty Meshes array only: no Transform
        // is assigned and ComputeAABB is not run on this path.
        if (data?.Meshes is null || data.Meshes.Count == 0)
            return new LDViewport.Model { Meshes = [] };

        // Sized to the input count, with one viewport mesh per MeshData at the same index.
        var meshes = new LDViewport.Mesh[data.Meshes.Count];

        for (var i = 0; i < data.Meshes.Count; i++)
        {
            MeshData md = data.Meshes[i];
            // VertexCount is derived by integer division of the vertex array length by 3: 9 floats
            // give 3 vertices, and 10 floats also give 3. Unlike FromModel, the arrays are not
            // cloned here, so the viewport mesh shares them with the MeshData.
            meshes[i] = new LDViewport.Mesh
            {
                VertexCount = md.Vertices is { Length: > 0 } ? md.Vertices.Length / 3 : 0,
                Vertices = md.Vertices ?? [],
                Normals = md.Normals ?? [],
                Texcoords = md.Texcoords ?? [],
                Colors = md.Colors ?? [],
                Indices = md.Indices ?? []
            };
        }

        // The transform is reset to identity, since MeshData carries no transform of its own.
        var model = new LDViewport.Model
        {
            Meshes = meshes,
            Transform = LDViewport.Utils.MatrixIdentity(),
        };

        // Runs last, once Meshes and Transform are set, because it is passed the finished model.
        LDViewport.Geometry.ComputeAABB(model);

        return model;
    }
}

#region Orientation Dataset

/// <summary>
/// Public fields with 24 consecutive tags. Nullable members such as the lists and column
/// collections may be null after deserialization and must be checked.
/// </summary>
[ProtoBuf.ProtoContract]
public class OrientationDataSet
{
    [ProtoBuf.ProtoMember(1)]
    public string? Name;                                             // Name given to this data set.

    /// <summary>
    /// Selects which of the two lists below the set is expected to hold.
    /// </summary>
    [ProtoBuf.ProtoMember(2)]
    public eOrientationDataType OrientationDataType;                 // Discontinuity or survey data.
    [ProtoBuf.ProtoMember(3)]
    public eOrientationConvention OrientationConvention;            // Convention used for defining orientations in this data set.

    [ProtoBuf.ProtoMember(4)]
    public eOrientationConvention DiscontinuityOrientationConvention;// Convention used for defining normals of discontinuity.

    [ProtoBuf.ProtoMember(5)]
    public CoreTypes.LatLong GlobalPosition;                         // Global latitude and longitude position for the start of survey.
    [ProtoBuf.ProtoMember(6)]
    public CoreTypes.Vector3 LocalPosition;                          // Local-XYZ position.

    [ProtoBuf.ProtoMember(7)]
    public CoreTypes.AngleData Orient1;
    [ProtoBuf.ProtoMember(8)]
    public CoreTypes.AngleData Orient2;
    [ProtoBuf.ProtoMember(9)]
    public CoreTypes.AngleData Orient3;

    /// <summary>
    /// Declaration and DeSurveyOption sit alongside the Orient angles as further per-set
    /// orientation inputs.
    /// </summary>
    [ProtoBuf.ProtoMember(10)]
    public CoreTypes.AngleData Declination;
    [ProtoBuf.ProtoMember(11)]
    public eDeSurveryOption DeSurveyOption;

    // Formatters for display in grid.
    [ProtoBuf.ProtoMember(12)]
    public DataFormatter TraverseElevationUnit;
    /// <summary>
    /// Each formatter controls how one kind of value is displayed in the grid, separately for
    /// traverse, survey and discontinuity columns.
    /// </summary>
    [ProtoBuf.ProtoMember(13)]
    public DataFormatter TraverseXYZUnit;
    [ProtoBuf.ProtoMember(14)]
    public DataFormatter TraverseDepthUnit;
    [ProtoBuf.ProtoMember(15)]
    public DataFormatter SurveyDistanceUnit;
    [ProtoBuf.ProtoMember(16)]
    public DataFormatter DiscontinuityDistanceUnit;
    [ProtoBuf.ProtoMember(17)]
    public DataFormatter DiscontinuityXYZUnit;
    [ProtoBuf.ProtoMember(18)]
    public DataFormatter DiscontinuityPersistenceUnit;

    [ProtoBuf.ProtoMember(19)]
    public CustomColumnCollection? DiscontinuityExtraColumns;         // User configured properties for discontinuity types.
    /// <summary>
    /// Null is kept distinct from an empty list in code, but an empty list is written as nothing
    /// and also reads back as null.
    /// </summary>
    [ProtoBuf.ProtoMember(20)]
    public List<DiscontinuityData>? DiscontinuityList;
    [ProtoBuf.ProtoMember(21)]
    public CustomColumnCollection? SurveyExtraColumns;                // User configured properties for survey station.
    [ProtoBuf.ProtoMember(22)]
    public List<SurveyData>? SurveyList;

    /// <summary>
    /// Plain double with no unit field of its own.
    /// </summary>
    [ProtoBuf.ProtoMember(23)]
    public double Depth;

    [ProtoBuf.ProtoMember(24)]
    public string? Comments;
}

/// <summary>
/// One row of a discontinuity data set; its Orientation1 and Orientation2 are read according to the
/// owning set's orientation convention.
/// </summary>
[ProtoBuf.ProtoContract]
public class DiscontinuityData
{
    [ProtoBuf.ProtoMember(1)]
    public CoreTypes.AngleData Orientation1;             // First Orientation dimension - Trend or Dip direction.

    [ProtoBuf.ProtoMember(2)]
    public CoreTypes.AngleData Orientation2;             // Second Orientation dimension - Plunge or Dip.

    /// <summary>
    /// A double, so a row can carry a fractional count.
    /// </summary>
    [ProtoBuf.ProtoMember(3)]
    public double Quantity;    // How many of this type of discontinuity in this row.

    /// <summary>
    /// Nullable so a missing value stays null instead of reading back as 0.
    /// </summary>
    [ProtoBuf.ProtoMember(4)]
    public double? Persistence;       // Persistence of this type of discontinuity (NULLABLE).

    [ProtoBuf.ProtoMember(5)]
    public double? Distance;           // (NULLABLE).

    [ProtoBuf.ProtoMember(6)]
    public CoreTypes.Vector3 Position;  // XYZ position of this discontinuity.

    [ProtoBuf.ProtoMember(7)]
    public CustomRowRawData? ExtraData;
}

/// <summary>
/// One survey row: a distance paired with an orientation and optional extra columns.
/// </summary>
[ProtoBuf.ProtoContract]
public class SurveyData
{
    [ProtoBuf.ProtoMember(1)]
    public double Distance;
    [ProtoBuf.ProtoMember(2)]
    public TrendPlunge Orientation;            // Orientation at this distance.
    [ProtoBuf.ProtoMember(3)]
    public CustomRowRawData? ExtraData;
}

#endregion Orientation Dataset

#region Pitch Grids


/// <summary>
/// Holds one pole, unlike the two-pole calculator tools.
/// </summary>
[ProtoBuf.ProtoContract]
public class PitchGridToolEntityInfo
{
    [ProtoBuf.ProtoMember(1)]
    public bool IsVisible { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public string? Name { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public System.Drawing.Color Color { get; set; }

    [ProtoBuf.ProtoMember(4)]
    public TrendPlunge Pole { get; set; }
}

#endregion Pitch Grids

#region Planes

[ProtoBuf.ProtoContract]
public class PlaneEntityVisibility
{
    [ProtoBuf.ProtoMember(1)]
    public bool IsVisible { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public UserPlaneEntityOptions? Options { get; set; }

    /// <summary>
    /// Nullable link to the PlaneEntityInfo this visibility entry belongs to.
    /// </summary>
    [ProtoBuf.ProtoMember(3)]
    public AppAPI.ProtoReference<PlaneEntityInfo>? PlaneEntityReference { get; set; }
}

[ProtoBuf.ProtoContract]
public class PlaneEntityInfo
{
    [ProtoBuf.ProtoMember(1)]
    public System.Drawing.Color Color { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public Plane? Plane { get; set; }
}

/// <summary>
/// Each plane is a pole with a quantity and a weight, both stored as doubles.
/// </summary>
[ProtoBuf.ProtoContract]
public class Plane
{
    [ProtoBuf.ProtoMember(1)]
    public string? ID { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public TrendPlunge Pole { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public double Quantity { get; set; }

    [ProtoBuf.ProtoMember(4)]
    public double Weight { get; set; }
}

[ProtoBuf.ProtoContract]
public class GlobalPlaneEntityVisibility
{
    [ProtoBuf.ProtoMember(1)]
    public bool IsVisible { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public System.Drawing.Color Color { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public PlaneOptions? PlaneOptions { get; set; }
}

/// <summary>
/// Six independent display switches; GlobalPlaneEntityVisibility and UserPlaneEntityOptions both
/// hold an instance of it.
/// </summary>
[ProtoBuf.ProtoContract]
public class PlaneOptions
{
    [ProtoBuf.ProtoMember(1)]
    public bool ShowPlane { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public bool ShowMarkerTicks { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public bool ShowPole { get; set; }

    [ProtoBuf.ProtoMember(4)]
    public bool ShowDaylightEnvelope { get; set; }

    [ProtoBuf.ProtoMember(5)]
    public bool ShowPoleLabel { get; set; }

    [ProtoBuf.ProtoMember(6)]
    public bool ShowPlaneLabel { get; set; }
}

/// <summary>
/// Wraps the shared PlaneOptions and adds lineations, which only user planes carry.
/// </summary>
[ProtoBuf.ProtoContract]
public class UserPlaneEntityOptions
{
    [ProtoBuf.ProtoMember(1)]
    public PlaneOptions? PlaneOptions { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public bool ShowLineations { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public List<Lineation> Lineations { get; set; } = [];
}

#endregion Planes

#region Poles

[ProtoBuf.ProtoContract]
public class PoleEntityVisibility
{
    [ProtoBuf.ProtoMember(1)]
    public bool IsVisible { get; set; }

    /// <summary>
    /// Initialized with new(), so Options is non-null unless a caller assigns null; protobuf-net
    /// fills the existing instance when reading.
    /// </summary>
    [ProtoBuf.ProtoMember(2)]
    public PoleEntityOptions Options { get; set; } = new();
}

[ProtoBuf.ProtoContract]
public class PoleEntityOptions
{
    [ProtoBuf.ProtoMember(1)]
    public ePoleMode PoleMode { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public bool ShowPolePlanes { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public bool ShowPoleVectorLines { get; set; }
}

#endregion Poles

#region Project

[ProtoBuf.ProtoContract]
public class ProjectSettings
{
    [ProtoBuf.ProtoMember(1)]
    public eOrientationConvention ReportingOrientationConvention { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public eUnitSystem ReportingUnitConvention { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public bool UseAutomaticClusterAnalysis { get; set; } = false;
}

/// <summary>
/// Tags 5 and 9 are not used; the remaining numbers must stay as they are to read existing data.
/// All members are nullable strings, DateCreated included.
/// </summary>
[ProtoBuf.ProtoContract]
public class ProjectSummary
{
    [ProtoBuf.ProtoMember(1)]
    public string? ProjectTitle { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public string? Analysis { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public string? Author { get; set; }

    [ProtoBuf.ProtoMember(4)]
    public string? Company { get; set; }

    [ProtoBuf.ProtoMember(6)]
    public string? DateCreated { get; set; }

    [ProtoBuf.ProtoMember(7)]
    public string? Comment1 { get; set; }

    [ProtoBuf.ProtoMember(8)]
    public string? Comment2 { get; set; }

    [ProtoBuf.ProtoMember(10)]
    public string? Comment3 { get; set; }

    [ProtoBuf.ProtoMember(11)]
    public string? Comment4 { get; set; }

    [ProtoBuf.ProtoMember(12)]
    public string? Comment5 { get; set; }
}

#endregion Project

#region Settings

/// <summary>
/// Generic pair of a name and a value; T must be a type protobuf-net can serialize for this
/// contract to work.
/// </summary>
[ProtoBuf.ProtoContract]
public class ProtoWithName<T>
{
    [ProtoBuf.ProtoMember(1)]
    public string? Name { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public T? Member { get; set; }
}

#region Analyses

/// <summary>
/// Shared by SymbolicSettings; both the item list and the selected column may be null.
/// </summary>
[ProtoBuf.ProtoContract]
public class QualitativeQuantitativeAnalysisSettings
{
    [ProtoBuf.ProtoMember(1)]
    public eAnalysisType AnalysisType { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public List<string>? AllocatedItems { get; set; }

    /// <summary>
    /// Nullable, so code must handle the case where no custom range is set.
    /// </summary>
    [ProtoBuf.ProtoMember(3)]
    public CoreTypes.CustomRange? CustomRange { get; set; }

    [ProtoBuf.ProtoMember(4)]
    public int NumBins { get; set; }

    [ProtoBuf.ProtoMember(5)]
    public bool Logarithmic { get; set; } = false;
    
    [ProtoBuf.ProtoMember(6)]
    public DataDescriptor? SelectedColumn { get; set; } = null;

    [ProtoBuf.ProtoMember(7)]
    public bool IsWeighted { get; set; } = false;

}

#endregion Analyses

/// <summary>
/// Combines the analysis settings with a list of legend symbols; the list starts empty rather than
/// null.
/// </summary>
[ProtoBuf.ProtoContract]
public class SymbolicSettings
{
    [ProtoBuf.ProtoMember(1)]
    public QualitativeQuantitativeAnalysisSettings? QualitativeQuantitativeAnalysisSettings { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public List<SymbolDisplaySetting> LegendSymbols { get; set; } = [];
}

/// <summary>
/// Angles are CoreTypes.AngleData values, while NumBins and NumPlanesPerCircleIncrement are plain
/// ints with no range checks in this class.
/// </summary>
[ProtoBuf.ProtoContract]
public class RosetteSettings
{
    [ProtoBuf.ProtoMember(1)]
    public TrendPlunge SightLineOrientation { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public CoreTypes.AngleData MinAngle { get; set; }

    [ProtoBuf.ProtoMember(3)]
    public CoreTypes.AngleData MaxAngle { get; set; }

    [ProtoBuf.ProtoMember(4)]
    public CoreTypes.AngleData StartBinStrike { get; set; }

    [ProtoBuf.ProtoMember(5)]
    public int NumBins { get; set; }

    [ProtoBuf.ProtoMember(6)]
    public bool CustomScaling { get; set; }

    [ProtoBuf.ProtoMember(7)]
    public int NumPlanesPerCircleIncrement { get; set; }

    [ProtoBuf.ProtoMember(8)]
    public bool IsWeighted { get; set; }
}

#endregion Settings
