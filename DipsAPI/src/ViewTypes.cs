/*
 * Protobuf contracts for the program's views. The preset option classes say which entities, entity
 * groups, tools and legends a view shows. The view classes combine a name, the active filter,
 * their settings and, for some, a preset and per-entity visibility lists. Each ProtoMember number
 * is the field's tag in the written bytes, so renumbering or reusing a tag makes data written
 * earlier read into the wrong property. Tags belong to each class, so the same property name
 * carries different numbers in the 2D, 3D and rosette presets.
 */
using System.Collections.Generic;
using System.Drawing;
using AppAPI;

namespace DipsAPI;

#region Presets

/// <summary>
/// What a 2D stereonet view shows: the entity visibilities, the group switches and the legends.
/// A view template file holds one of these under a name.
/// </summary>
[ProtoBuf.ProtoContract]
public class Stereonet2DPresetOptions
{
    /// <summary>
    /// The entity visibilities have no initializer. One that is null is not written and reads back
    /// as null, so code using a preset may find any of them missing.
    /// </summary>
    [ProtoBuf.ProtoMember(1)] public PoleEntityVisibility PoleEntityVisibility { get; set; }
    [ProtoBuf.ProtoMember(2)] public IntersectionEntityVisibility IntersectionEntityVisibility { get; set; }
    [ProtoBuf.ProtoMember(3)] public ContourEntityVisibility ContourEntityVisibility { get; set; }
    [ProtoBuf.ProtoMember(4)] public KinematicAnalysisEntityVisibility KinematicAnalysisEntityVisibility { get; set; }
    /// <summary>
    /// These two fields share a type and are told apart only by tags 5 and 6. Swapping the numbers
    /// would swap the mean and best-fit planes in data already written.
    /// </summary>
    [ProtoBuf.ProtoMember(5)] public GlobalPlaneEntityVisibility GlobalMeanPlaneEntityVisibility { get; set; }
    [ProtoBuf.ProtoMember(6)] public GlobalPlaneEntityVisibility GlobalBestFitPlaneEntityVisibility { get; set; }
    [ProtoBuf.ProtoMember(7)] public StereonetOverlayEntityVisibility StereonetOverlayEntityVisibility { get; set; }
    /// <summary>
    /// The group switches start here. A false bool is protobuf-net's implicit default and is not
    /// written, so a switch absent from the data being read stays false.
    /// </summary>
    [ProtoBuf.ProtoMember(8)] public bool SetWindowEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(9)] public bool MeanSetPlaneEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(10)] public bool UserPlaneEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(11)] public bool TraverseEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(12)] public bool FoldWindowEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(13)] public bool FoldEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(14)] public bool ToolsEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(15)] public bool TextToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(16)] public bool ArrowToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(17)] public bool LineToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(18)] public bool PolylineToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(19)] public bool PolygonToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(20)] public bool RectangleToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(21)] public bool EllipseToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(22)] public bool ConeToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(23)] public bool TrendLineToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(24)] public bool PitchGridToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(25)] public bool MeasureAngleToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(26)] public bool LineIntersectionCalculatorToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(27)] public bool PlaneIntersectionCalculatorToolEntityGroupVisibility { get; set; }
    /// <summary>
    /// The legend switches take tags 28 to 34. Another member of this class needs a number not used
    /// above.
    /// </summary>
    [ProtoBuf.ProtoMember(28)] public bool ShowLegend { get; set; }
    [ProtoBuf.ProtoMember(29)] public bool ShowPropertiesLegend { get; set; }
    [ProtoBuf.ProtoMember(30)] public bool ShowSymbolsLegend { get; set; }
    [ProtoBuf.ProtoMember(31)] public bool ShowContoursLegend { get; set; }
    [ProtoBuf.ProtoMember(32)] public bool ShowMajorPlanesLegend { get; set; }
    [ProtoBuf.ProtoMember(33)] public bool ShowMajorIntersectionsLegend { get; set; }
    [ProtoBuf.ProtoMember(34)] public bool ShowKinematicAnalysisLegend { get; set; }
}

/// <summary>
/// What a 3D stereonet view shows.
/// </summary>
[ProtoBuf.ProtoContract]
public class Stereonet3DPresetOptions
{
    [ProtoBuf.ProtoMember(1)] public PoleEntityVisibility PoleEntityVisibility { get; set; }
    [ProtoBuf.ProtoMember(2)] public IntersectionEntityVisibility IntersectionEntityVisibility { get; set; }
    [ProtoBuf.ProtoMember(3)] public ContourEntityVisibility ContourEntityVisibility { get; set; }
    /// <summary>
    /// The 3D preset has no kinematic analysis field, so its later fields sit one tag lower than in
    /// the 2D preset up to FoldEntityGroupVisibility. For example, GlobalMeanPlane is 5 there and 4
    /// here, and FoldEntityGroupVisibility is 13 there and 12 here.
    /// </summary>
    [ProtoBuf.ProtoMember(4)] public GlobalPlaneEntityVisibility GlobalMeanPlaneEntityVisibility { get; set; }
    [ProtoBuf.ProtoMember(5)] public GlobalPlaneEntityVisibility GlobalBestFitPlaneEntityVisibility { get; set; }
    [ProtoBuf.ProtoMember(6)] public StereonetOverlayEntityVisibility StereonetOverlayEntityVisibility { get; set; }
    [ProtoBuf.ProtoMember(7)] public bool SetWindowEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(8)] public bool MeanSetPlaneEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(9)] public bool UserPlaneEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(10)] public bool TraverseEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(11)] public bool FoldWindowEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(12)] public bool FoldEntityGroupVisibility { get; set; }
    /// <summary>
    /// No tool switches follow the fold groups, so the legends start at 13. The 2D preset's
    /// symbols, intersections and kinematic analysis legends have no field here.
    /// </summary>
    [ProtoBuf.ProtoMember(13)] public bool ShowLegend { get; set; }
    [ProtoBuf.ProtoMember(14)] public bool ShowPropertiesLegend { get; set; }
    [ProtoBuf.ProtoMember(15)] public bool ShowContoursLegend { get; set; }
    [ProtoBuf.ProtoMember(16)] public bool ShowMajorPlanesLegend { get; set; }
}

/// <summary>
/// What a rosette view shows: user planes and the drawing tools a rosette offers.
/// </summary>
[ProtoBuf.ProtoContract]
public class RosettePresetOptions
{
    /// <summary>
    /// The user plane group and the tool groups keep the order of the 2D preset's tags 10 and 14 to
    /// 27, renumbered 1 to 15.
    /// </summary>
    [ProtoBuf.ProtoMember(1)] public bool UserPlaneEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(2)] public bool ToolsEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(3)] public bool TextToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(4)] public bool ArrowToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(5)] public bool LineToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(6)] public bool PolylineToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(7)] public bool PolygonToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(8)] public bool RectangleToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(9)] public bool EllipseToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(10)] public bool ConeToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(11)] public bool TrendLineToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(12)] public bool PitchGridToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(13)] public bool MeasureAngleToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(14)] public bool LineIntersectionCalculatorToolEntityGroupVisibility { get; set; }
    [ProtoBuf.ProtoMember(15)] public bool PlaneIntersectionCalculatorToolEntityGroupVisibility { get; set; }
    /// <summary>
    /// ShowLegend is this preset's only legend switch.
    /// </summary>
    [ProtoBuf.ProtoMember(16)] public bool ShowLegend { get; set; }
}

/// <summary>
/// The legends of a rock mass view.
/// </summary>
[ProtoBuf.ProtoContract]
public class RockMassPresetOptions
{
    [ProtoBuf.ProtoMember(1)] public bool ShowLegend { get; set; }
    [ProtoBuf.ProtoMember(2)] public bool ShowPropertiesLegend { get; set; }
    [ProtoBuf.ProtoMember(3)] public bool ShowDfnLegend { get; set; }
}

#endregion

#region Stereonet overlay

/// <summary>
/// The overlay drawn over a stereonet, in Option's style, oriented at CustomOrientation when the
/// option asks for one.
/// </summary>
[ProtoBuf.ProtoContract]
public class StereonetOverlaySettings
{
    /// <summary>
    /// CustomOrientation is written whenever it is set, whatever Option says. Only code reading
    /// Option decides whether the orientation is used.
    /// </summary>
    [ProtoBuf.ProtoMember(1)] public eStereonetOverlayOption Option { get; set; }
    [ProtoBuf.ProtoMember(2)] public Color Color { get; set; }
    [ProtoBuf.ProtoMember(3)] public TrendPlunge CustomOrientation { get; set; }
}

/// <summary>
/// This class pairs the overlay's on/off state with its settings. Both the 2D and the 3D preset
/// hold one of these.
/// </summary>
[ProtoBuf.ProtoContract]
public class StereonetOverlayEntityVisibility
{
    [ProtoBuf.ProtoMember(1)] public bool IsVisible { get; set; }
    [ProtoBuf.ProtoMember(2)] public StereonetOverlaySettings StereonetOverlaySettings { get; set; }
}

#endregion

#region Views

[ProtoBuf.ProtoContract]
public class RosetteView
{
    /// <summary>
    /// ViewName has no initializer, so a view written without a name reads back with null, not an
    /// empty string.
    /// </summary>
    [ProtoBuf.ProtoMember(1)] public string ViewName { get; set; }
    [ProtoBuf.ProtoMember(2)] public RosetteSettings RosetteSettings { get; set; }
    [ProtoBuf.ProtoMember(3)] public StereonetProjectionMode ProjectionMode { get; set; }
    [ProtoBuf.ProtoMember(4)] public RosettePresetOptions PresetOptions { get; set; }
    [ProtoBuf.ProtoMember(5)] public ProtoReference<DataFilter> ActiveFilter { get; set; }
    /// <summary>
    /// protobuf-net adds the elements it reads to the list already present. The initializer
    /// therefore leaves an empty list, not null, when no user plane entries were written.
    /// </summary>
    [ProtoBuf.ProtoMember(6)] public List<PlaneEntityVisibility> UserPlaneEntityVisibilities { get; set; } = new();
    /// <summary>
    /// For the same reason, a view read without field 7 still holds a newly constructed
    /// AnnotativeTools2D.
    /// </summary>
    [ProtoBuf.ProtoMember(7)] public AnnotativeTools2D AnnotativeTools { get; set; } = new();
}

/// <summary>
/// How the pole planes are drawn in the rock mass view. Transparency is a percentage.
/// </summary>
[ProtoBuf.ProtoContract]
public class PolePlanesOptions
{
    [ProtoBuf.ProtoMember(1)] public bool IsVisible { get; set; }
    [ProtoBuf.ProtoMember(2)] public Color Color { get; set; }
    [ProtoBuf.ProtoMember(3)] public int Transparency { get; set; }
}

/// <summary>
/// The 3D view of the traverses, the pole planes and the fracture networks.
/// </summary>
[ProtoBuf.ProtoContract]
public class RockMassView
{
    [ProtoBuf.ProtoMember(1)] public string ViewName { get; set; }
    [ProtoBuf.ProtoMember(2)] public RockMassPresetOptions PresetOptions { get; set; }
    [ProtoBuf.ProtoMember(3)] public ProtoReference<DataFilter> ActiveFilter { get; set; }
    /// <summary>
    /// DefaultValue(true) and the initializer must agree. protobuf-net omits a value equal to
    /// DefaultValue, so true is not written and the constructor's true stands after reading, while
    /// false is written and read back. Without the attribute, false would become the omitted
    /// default, and a saved false would come back as true from the initializer.
    /// </summary>
    [ProtoBuf.ProtoMember(4), System.ComponentModel.DefaultValue(true)] public bool TraverseEntityGroupVisibility { get; set; } = true;
    [ProtoBuf.ProtoMember(5), System.ComponentModel.DefaultValue(true)] public bool DFNRootGroupVisibility { get; set; } = true;
    /// <summary>
    /// PolePlanesOptions is non-null after construction. Data without field 6 leaves these
    /// constructed defaults in place.
    /// </summary>
    [ProtoBuf.ProtoMember(6)] public PolePlanesOptions PolePlanesOptions { get; set; } = new();
    /// <summary>
    /// Each entry shows or hides one traverse and names it through its own reference. The list is
    /// initialized, so it is empty rather than null when none were written.
    /// </summary>
    [ProtoBuf.ProtoMember(7)] public List<TraverseEntityVisibility> TraverseEntityVisibilities { get; set; } = new();
    [ProtoBuf.ProtoMember(8)] public List<DFNRealizationTemplateEntityVisibility> DFNRealizationTemplateEntityVisibilities { get; set; } = new();
}

[ProtoBuf.ProtoContract]
public class ScatterPlotSettings
{
    /// <summary>
    /// Both columns are nullable. An unset column is not written and reads back as null, so code
    /// using these settings cannot assume either axis has a column.
    /// </summary>
    [ProtoBuf.ProtoMember(1)] public DataDescriptor? SelectedColumnX { get; set; }
    [ProtoBuf.ProtoMember(2)] public DataDescriptor? SelectedColumnY { get; set; }
    [ProtoBuf.ProtoMember(3)] public bool ShowRegressionLine { get; set; }
    [ProtoBuf.ProtoMember(4)] public bool IsWeighted { get; set; }
}

/// <summary>
/// The chart views from here down share one shape: ViewName at 1, ActiveFilter at 2 and their own
/// settings object at 3. Only QualitativeQuantitativeChartView adds a fourth field.
/// </summary>
[ProtoBuf.ProtoContract]
public class HistogramChartView
{
    [ProtoBuf.ProtoMember(1)] public string ViewName { get; set; }
    [ProtoBuf.ProtoMember(2)] public ProtoReference<DataFilter> ActiveFilter { get; set; }
    /// <summary>
    /// The settings object has no initializer, so it is null when field 3 was not written.
    /// </summary>
    [ProtoBuf.ProtoMember(3)] public HistogramPlotSettings HistogramPlotSettings { get; set; }
}

[ProtoBuf.ProtoContract]
public class ScatterChartView
{
    [ProtoBuf.ProtoMember(1)] public string ViewName { get; set; }
    [ProtoBuf.ProtoMember(2)] public ProtoReference<DataFilter> ActiveFilter { get; set; }
    [ProtoBuf.ProtoMember(3)] public ScatterPlotSettings ScatterPlotSettings { get; set; }
}

[ProtoBuf.ProtoContract]
public class CumulativeChartView
{
    [ProtoBuf.ProtoMember(1)] public string ViewName { get; set; }
    [ProtoBuf.ProtoMember(2)] public ProtoReference<DataFilter> ActiveFilter { get; set; }
    [ProtoBuf.ProtoMember(3)] public CumulativePlotSettings CumulativePlotSettings { get; set; }
}

[ProtoBuf.ProtoContract]
public class JointFrequencyChartView
{
    [ProtoBuf.ProtoMember(1)] public string ViewName { get; set; }
    [ProtoBuf.ProtoMember(2)] public ProtoReference<DataFilter> ActiveFilter { get; set; }
    /// <summary>
    /// Like the other chart views, this one keeps its filter reference apart from its analysis
    /// settings, so changing the filter leaves the settings as they are.
    /// </summary>
    [ProtoBuf.ProtoMember(3)] public JointFrequencyAnalysisSettings JointFrequencyAnalysisSettings { get; set; }
}

[ProtoBuf.ProtoContract]
public class JointSpacingChartView
{
    [ProtoBuf.ProtoMember(1)] public string ViewName { get; set; }
    [ProtoBuf.ProtoMember(2)] public ProtoReference<DataFilter> ActiveFilter { get; set; }
    [ProtoBuf.ProtoMember(3)] public JointSpacingAnalysisSettings JointSpacingAnalysisSettings { get; set; }
}

[ProtoBuf.ProtoContract]
public class RQDAnalysisChartView
{
    [ProtoBuf.ProtoMember(1)] public string ViewName { get; set; }
    [ProtoBuf.ProtoMember(2)] public ProtoReference<DataFilter> ActiveFilter { get; set; }
    [ProtoBuf.ProtoMember(3)] public RQDAnalysisSettings RQDAnalysisSettings { get; set; }
}

[ProtoBuf.ProtoContract]
public class KinematicSensitivityChartView
{
    [ProtoBuf.ProtoMember(1)] public string ViewName { get; set; }
    [ProtoBuf.ProtoMember(2)] public ProtoReference<DataFilter> ActiveFilter { get; set; }
    [ProtoBuf.ProtoMember(3)] public KinematicSensitivitySettings KinematicSensitivitySettings { get; set; }
}

/// <summary>
/// A qualitative or quantitative chart, as ChartType says, of the column its settings name.
/// </summary>
[ProtoBuf.ProtoContract]
public class QualitativeQuantitativeChartView
{
    [ProtoBuf.ProtoMember(1)] public string ViewName { get; set; }
    [ProtoBuf.ProtoMember(2)] public ProtoReference<DataFilter> ActiveFilter { get; set; }
    [ProtoBuf.ProtoMember(3)] public QualitativeQuantitativeAnalysisSettings QualitativeQuantitativeAnalysisSettings { get; set; }
    /// <summary>
    /// ChartType is an enum field. Its zero value is protobuf-net's default and is not written, so
    /// data without field 4 reads as the enum's zero member.
    /// </summary>
    [ProtoBuf.ProtoMember(4)] public eQualitativeQuantitativeChartType ChartType { get; set; }
}

#endregion
