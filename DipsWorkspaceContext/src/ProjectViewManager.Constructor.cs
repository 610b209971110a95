/*
 * Connects a project to a workspace so that each kind of view the project holds gets undoable
 * settings accessors and is tracked as views are added and removed. The constructor first stores
 * the project and workspace. It then builds one SettableSubState per view setting, each from a
 * display label, a getter and setter lambda on the view, a cloning lambda and the project's
 * UndoRedoManager, which every substate shares. Only after every substate field is assigned does
 * it register create and remove callbacks on each of the project's view collections, between
 * StartSuppressedViewAction and EndSuppression on the workspace's document views.
 */
using AppAPI;
using LORRAVIA.CommonCode;
using DipsAPI;
using DipsProject;
using System.Drawing;

namespace DipsWorkspaceContext;

public partial class ProjectViewManager
{
    /// <summary>
    /// Maps an object key to the document view model built for it. The key is typed object so one
    /// dictionary can hold entries for every view type, and lookups use each key's own Equals and
    /// GetHashCode. The collection expression runs as a field initializer, so the map already
    /// exists and is empty before the constructor body starts.
    /// </summary>
    private readonly Dictionary<object, DipsDocumentViewModel> docMap = [];

	/// <summary>
	/// Takes the project whose views are tracked and the workspace that hosts them. Neither is
	/// checked for null: a null project throws a NullReferenceException at the first member access
	/// below, and a null workspace throws when the suppression call is reached after all the
	/// substates are built.
	/// </summary>
	public ProjectViewManager(Project toTrack, Workspace ws)
	{
		this.toTrack = toTrack;
		this.ws = ws;
		// Reads the project's reporting orientation convention once, while the manager is being
		// constructed; this line does not subscribe to later changes of that property.
		reportingConvention = toTrack.ReportingOrientationConvention;

        // Each active-filter substate binds one view type's ActiveFilter, a ProtoReference to a
        // DataFilter. The cloner goes through protobuf-net's Serializer.DeepClone, which
        // serializes the value and deserializes it into a new object, so the clone is a separate
        // instance holding whatever the type's protobuf contract round-trips. The generic view
        // type argument, not the label, decides which view class the getter and setter accept.
        activeFilterSubState_Stereonet2D = SettableSubState<
                    Stereonet2DView,
                    ProtoReference<DataFilter>
                >.Build(
                    "Stereonet2D Active Filter",
                    (x) => x.ActiveFilter,
                    (x, v) => x.ActiveFilter = v,
                    (v) => ProtoBuf.Serializer.DeepClone(v),
                    toTrack.UndoRedoManager
                );
        // The 3D stereonet needs its own substate rather than sharing the 2D one, because each
        // getter and setter lambda is typed to exactly one view class.
        activeFilterSubState_Stereonet3D = SettableSubState<
                    Stereonet3DView,
                    ProtoReference<DataFilter>
                >.Build(
                    "Stereonet3D Active Filter",
                    (x) => x.ActiveFilter,
                    (x, v) => x.ActiveFilter = v,
                    (v) => ProtoBuf.Serializer.DeepClone(v),
                    toTrack.UndoRedoManager
                );
        // Rosette views keep their own active filter. Eleven active-filter substates are built in
        // a row here, and apart from the field name, the view type and the label they are
        // identical; a twelfth for RockMass views comes after all the other substates.
        activeFilterSubState_Rosette = SettableSubState<
                    RosetteView,
                    ProtoReference<DataFilter>
                >.Build(
                    "Rosette Active Filter",
                    (x) => x.ActiveFilter,
                    (x, v) => x.ActiveFilter = v,
                    (v) => ProtoBuf.Serializer.DeepClone(v),
                    toTrack.UndoRedoManager
                );
        // The qualitative/quantitative chart view stores its filter as the same ProtoReference
        // type, so a chart's filter is cloned exactly the way a stereonet's is.
        activeFilterSubState_QualitativeQuantitative = SettableSubState<
                    QualitativeQuantitativeChartView,
                    ProtoReference<DataFilter>
                >.Build(
                    "QualitativeQuantitative Active Filter",
                    (x) => x.ActiveFilter,
                    (x, v) => x.ActiveFilter = v,
                    (v) => ProtoBuf.Serializer.DeepClone(v),
                    toTrack.UndoRedoManager
                );
        // Histogram, cumulative and scatter chart views each get a filter substate here and a
        // matching settings substate further down.
        activeFilterSubState_Histogram = SettableSubState<
                    HistogramChartView,
                    ProtoReference<DataFilter>
                >.Build(
                    "Histogram Active Filter",
                    (x) => x.ActiveFilter,
                    (x, v) => x.ActiveFilter = v,
                    (v) => ProtoBuf.Serializer.DeepClone(v),
                    toTrack.UndoRedoManager
                );
        activeFilterSubState_Cumulative = SettableSubState<
                    CumulativeChartView,
                    ProtoReference<DataFilter>
                >.Build(
                    "Cumulative Active Filter",
                    (x) => x.ActiveFilter,
                    (x, v) => x.ActiveFilter = v,
                    (v) => ProtoBuf.Serializer.DeepClone(v),
                    toTrack.UndoRedoManager
                );
        activeFilterSubState_Scatter = SettableSubState<
                    ScatterChartView,
                    ProtoReference<DataFilter>
                >.Build(
                    "Scatter Active Filter",
                    (x) => x.ActiveFilter,
                    (x, v) => x.ActiveFilter = v,
                    (v) => ProtoBuf.Serializer.DeepClone(v),
                    toTrack.UndoRedoManager
                );
        // Joint spacing and joint frequency are separate chart view types, so a filter chosen on
        // one is stored separately from the filter on the other.
        activeFilterSubState_JointSpacing = SettableSubState<
                    JointSpacingChartView,
                    ProtoReference<DataFilter>
                >.Build(
                    "JointSpacing Active Filter",
                    (x) => x.ActiveFilter,
                    (x, v) => x.ActiveFilter = v,
                    (v) => ProtoBuf.Serializer.DeepClone(v),
                    toTrack.UndoRedoManager
                );
        activeFilterSubState_JointFrequency = SettableSubState<
                    JointFrequencyChartView,
                    ProtoReference<DataFilter>
                >.Build(
                    "JointFrequency Active Filter",
                    (x) => x.ActiveFilter,
                    (x, v) => x.ActiveFilter = v,
                    (v) => ProtoBuf.Serializer.DeepClone(v),
                    toTrack.UndoRedoManager
                );
        // The DeepClone lambda body runs only when something invokes the cloner, so a value
        // protobuf-net cannot serialize surfaces as an exception at that point rather than while
        // this line executes.
        activeFilterSubState_RQDAnalysis = SettableSubState<
                    RQDAnalysisChartView,
                    ProtoReference<DataFilter>
                >.Build(
                    "RQDAnalysis Active Filter",
                    (x) => x.ActiveFilter,
                    (x, v) => x.ActiveFilter = v,
                    (v) => ProtoBuf.Serializer.DeepClone(v),
                    toTrack.UndoRedoManager
                );
        activeFilterSubState_KinematicSensitivity = SettableSubState<
                    KinematicSensitivityChartView,
                    ProtoReference<DataFilter>
                >.Build(
                    "KinematicSensitivity Active Filter",
                    (x) => x.ActiveFilter,
                    (x, v) => x.ActiveFilter = v,
                    (v) => ProtoBuf.Serializer.DeepClone(v),
                    toTrack.UndoRedoManager
                );
        // Visibility toggles for the 2D stereonet start here. Getter and setter walk
        // PresetOptions.PoleEntityVisibility before touching IsVisible, so when either lambda
        // runs, a null PresetOptions or PoleEntityVisibility throws a NullReferenceException. The
        // identity cloner is enough for a bool, since a value type is copied every time it is
        // passed.
        poleIsVisibleSubState = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Poles Visible",
            (x) => x.PresetOptions.PoleEntityVisibility.IsVisible,
            (x, y) => x.PresetOptions.PoleEntityVisibility.IsVisible = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // The intersection visibility flag lives on the same IntersectionEntityVisibility object
        // whose IntersectionOptions carries the intersection type and set-versus-set substates
        // further down; this setter assigns only IsVisible and leaves those untouched.
        intersectionIsVisibleSubState = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Intersections Visible",
            (x) => x.PresetOptions.IntersectionEntityVisibility.IsVisible,
            (x, y) => x.PresetOptions.IntersectionEntityVisibility.IsVisible = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // ContourEntityVisibility also carries ContourType and three ContourOptions objects bound
        // later; this setter assigns only IsVisible, so hiding contours keeps their type and
        // options intact.
        contourIsVisibleSubState = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Contours Visible",
            (x) => x.PresetOptions.ContourEntityVisibility.IsVisible,
            (x, y) => x.PresetOptions.ContourEntityVisibility.IsVisible = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Kinematic analysis visibility and the critical-vector highlight on the next substate
        // live on the same KinematicAnalysisEntityVisibility object but are bound by separate
        // substates with separate labels.
        kinematicAnalysisIsVisibleSubState = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Kinematic Analysis Visible",
            (x) => x.PresetOptions.KinematicAnalysisEntityVisibility.IsVisible,
            (x, y) => x.PresetOptions.KinematicAnalysisEntityVisibility.IsVisible = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Turning kinematic analysis off through the previous substate does not change this flag;
        // the two bools are stored independently, so the highlight setting persists while the
        // analysis is hidden.
        highlightCriticalVectorsSubState = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Highlight Critical Vectors",
            (x) => x.PresetOptions.KinematicAnalysisEntityVisibility.HighlightCriticalVectors,
            (x, y) => x.PresetOptions.KinematicAnalysisEntityVisibility.HighlightCriticalVectors = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // The overlay's visibility flag sits on StereonetOverlayEntityVisibility next to the
        // StereonetOverlaySettings object bound further down; this setter touches only the flag.
        stereonetOverlayIsVisibleSubState = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Stereonet Overlay Visible",
            (x) => x.PresetOptions.StereonetOverlayEntityVisibility.IsVisible,
            (x, y) => x.PresetOptions.StereonetOverlayEntityVisibility.IsVisible = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // From here the group flags are plain bools stored directly on PresetOptions, one level
        // shallower than the entity visibility objects above, so only a null PresetOptions can
        // make these lambdas throw.
        userPlanesIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "User Planes Visible",
            (x) => x.PresetOptions.UserPlaneEntityGroupVisibility,
            (x, y) => x.PresetOptions.UserPlaneEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Set windows, mean set planes and traverses each have a 2D and a 3D substate; the 3D ones
        // near the end read the same property names on Stereonet3DView's PresetOptions.
        setWindowIsVisibleSubState = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Set Windows Visible",
            (x) => x.PresetOptions.SetWindowEntityGroupVisibility,
            (x, y) => x.PresetOptions.SetWindowEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        meanSetPlaneIsVisibleSubState = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Mean Set Planes Visible",
            (x) => x.PresetOptions.MeanSetPlaneEntityGroupVisibility,
            (x, y) => x.PresetOptions.MeanSetPlaneEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Traverse visibility is also bound for RockMass views, but there the property is read
        // from the view itself instead of from PresetOptions.
        traverseIsVisibleSubState = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Traverses Visible",
            (x) => x.PresetOptions.TraverseEntityGroupVisibility,
            (x, y) => x.PresetOptions.TraverseEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Tools Visible reads ToolsEntityGroupVisibility, a group flag separate from the per-tool
        // flags that follow; this constructor builds each as its own substate and does not link
        // the group flag to the individual tool flags.
        toolsIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Tools Visible",
            (x) => x.PresetOptions.ToolsEntityGroupVisibility,
            (x, y) => x.PresetOptions.ToolsEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Each annotation tool kind (text, arrow, line, polyline, polygon, rectangle, ellipse) has
        // its own flag and substate, and the Rosette view repeats the same seven, with the same
        // labels, further down.
        textToolIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Text Tools Visible",
            (x) => x.PresetOptions.TextToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.TextToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        arrowToolIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Arrow Tools Visible",
            (x) => x.PresetOptions.ArrowToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.ArrowToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        lineToolIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Line Tools Visible",
            (x) => x.PresetOptions.LineToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.LineToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Polyline and polygon tools are distinct flags, so hiding one kind of shape leaves the
        // other kind visible.
        polylineToolIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Polyline Tools Visible",
            (x) => x.PresetOptions.PolylineToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.PolylineToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        polygonToolIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Polygon Tools Visible",
            (x) => x.PresetOptions.PolygonToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.PolygonToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        rectangleToolIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Rectangle Tools Visible",
            (x) => x.PresetOptions.RectangleToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.RectangleToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        ellipseToolIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Ellipse Tools Visible",
            (x) => x.PresetOptions.EllipseToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.EllipseToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Fold windows and the fold analysis entities below are separate group flags and can be
        // shown or hidden independently.
        foldWindowIsVisibleSubState = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Fold Windows Visible",
            (x) => x.PresetOptions.FoldWindowEntityGroupVisibility,
            (x, y) => x.PresetOptions.FoldWindowEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // The label reads "Fold Analysis Visible" while the property is FoldEntityGroupVisibility;
        // the field name and the label do not match word for word, and the property is what the
        // lambdas actually read and write.
        bestFitFoldPlaneIsVisibleSubState = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Fold Analysis Visible",
            (x) => x.PresetOptions.FoldEntityGroupVisibility,
            (x, y) => x.PresetOptions.FoldEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Global mean plane visibility is a whole GlobalPlaneEntityVisibility object rather than a
        // bool. The setter replaces the object on PresetOptions, and the cloner makes a
        // protobuf-net deep copy, so a copy made through the cloner does not change when fields of
        // the live object are later mutated.
        globalMeanPlaneEntityVisibilitySubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            GlobalPlaneEntityVisibility
        >.Build(
            "Global Mean Plane Visible",
            (x) => x.PresetOptions.GlobalMeanPlaneEntityVisibility,
            (x, y) => x.PresetOptions.GlobalMeanPlaneEntityVisibility = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // The best-fit plane uses the same type and cloner as the mean plane but a different
        // property, so the two objects can hold different visibility settings.
        globalBestFitPlaneEntityVisibilitySubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            GlobalPlaneEntityVisibility
        >.Build(
            "Global Best Fit Plane Visible",
            (x) => x.PresetOptions.GlobalBestFitPlaneEntityVisibility,
            (x, y) => x.PresetOptions.GlobalBestFitPlaneEntityVisibility = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // Of the tools from here to the calculators, only trend line also has a Rosette substate;
        // cone, pitch grid, measure angle and the two intersection calculators are bound for the
        // 2D stereonet alone.
        trendLineToolIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Trend Line Tools Visible",
            (x) => x.PresetOptions.TrendLineToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.TrendLineToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        coneToolIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Cone Tools Visible",
            (x) => x.PresetOptions.ConeToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.ConeToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Pitch grid tools follow the same direct-bool pattern on PresetOptions as the other tool
        // groups.
        pitchGridToolIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Pitch Grid Tools Visible",
            (x) => x.PresetOptions.PitchGridToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.PitchGridToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        measureAngleToolIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Measure Angle Tools Visible",
            (x) => x.PresetOptions.MeasureAngleToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.MeasureAngleToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Plane and line intersection calculator tools get separate flags, so hiding one kind of
        // calculator leaves the other visible.
        planeIntersectionCalculatorToolIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Plane Intersection Calculator Tools Visible",
            (x) => x.PresetOptions.PlaneIntersectionCalculatorToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.PlaneIntersectionCalculatorToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        lineIntersectionCalculatorToolIsVisibleSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Line Intersection Calculator Tools Visible",
            (x) => x.PresetOptions.LineIntersectionCalculatorToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.LineIntersectionCalculatorToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Show Legend is built four times, for the 2D stereonet, Rosette, 3D stereonet and
        // RockMass views, each reading PresetOptions.ShowLegend on its own view type under the
        // same label.
        showLegendSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Show Legend",
            (x) => x.PresetOptions.ShowLegend,
            (x, y) => x.PresetOptions.ShowLegend = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Vector mode is a property of the view itself rather than of PresetOptions. Its cloner
        // runs the value through protobuf-net DeepClone, so the value's type must be one
        // protobuf-net can serialize for the cloner to succeed.
        vectorModeSubState = SettableSubState<
            Stereonet2DView,
            eVectorMode
        >.Build(
            "Vector Mode",
            (x) => x.VectorMode,
            (x, y) => x.VectorMode = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // IsWeighted also sits directly on the view; the 2D and 3D stereonets each keep their own
        // flag under the same label.
        isWeightedSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            bool
        >.Build(
            "Weighted",
            (x) => x.IsWeighted,
            (x, y) => x.IsWeighted = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Projection mode is bound here for Stereonet2DView and later for RosetteView, with the
        // same label, type and DeepClone cloner; no projection-mode substate is built for the 3D
        // view.
        projectionModeSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            StereonetProjectionMode
        >.Build(
            "Projection Mode",
            (x) => x.ProjectionMode,
            (x, y) => x.ProjectionMode = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // Pole options are a PoleEntityOptions object nested under PoleEntityVisibility, the same
        // parent as the pole visibility flag; replacing Options through this setter leaves
        // IsVisible as it was.
        poleOptionsSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            PoleEntityOptions
        >.Build(
            "Pole Options",
            (x) => x.PresetOptions.PoleEntityVisibility.Options,
            (x, y) => x.PresetOptions.PoleEntityVisibility.Options = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // Symbolic settings hang off the view, not PresetOptions, and are deep-copied with
        // protobuf-net like the other settings objects.
        symbolicSettingsSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            SymbolicSettings
        >.Build(
            "Symbolic Settings",
            (x) => x.SymbolicSettings,
            (x, y) => x.SymbolicSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // Contour configuration has two layers. The Settings objects bound here and on the next
        // two substates live on the view, while the ContourOptions objects bound after ContourType
        // live under PresetOptions.ContourEntityVisibility. Pole and intersection density contours
        // each have one of each layer.
        poleVectorDensityContourSettingsSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            VectorDensityContourSettings
        >.Build(
            "Pole Vector Density Contour Settings",
            (x) => x.PoleVectorDensityContourSettings,
            (x, y) => x.PoleVectorDensityContourSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        intersectionVectorDensityContourSettingsSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            VectorDensityContourSettings
        >.Build(
            "Intersection Vector Density Contour Settings",
            (x) => x.IntersectionVectorDensityContourSettings,
            (x, y) => x.IntersectionVectorDensityContourSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // Quantitative contour settings use their own QuantitativeContourSettings type, unlike the
        // two vector density settings, which share VectorDensityContourSettings.
        quantitativeContourSettingsSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            QuantitativeContourSettings
        >.Build(
            "Quantitative Contour Settings",
            (x) => x.QuantitativeContourSettings,
            (x, y) => x.QuantitativeContourSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // Contour type is stored on ContourEntityVisibility and uses the identity cloner, so the
        // value the getter returns is handed on unchanged.
        contourTypeSubState = SettableSubState<
            Stereonet2DView,
            eContourType
        >.Build(
            "Contour Type",
            (x) => x.PresetOptions.ContourEntityVisibility.ContourType,
            (x, y) => x.PresetOptions.ContourEntityVisibility.ContourType = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // The three ContourOptions substates share one type and cloner and differ only in which
        // property of ContourEntityVisibility they read and write.
        poleVectorDensityContourOptionsSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            ContourOptions
        >.Build(
            "Pole Vector Density Contour Options",
            (x) => x.PresetOptions.ContourEntityVisibility.PoleVectorDensityContourOptions,
            (x, y) => x.PresetOptions.ContourEntityVisibility.PoleVectorDensityContourOptions = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        intersectionVectorDensityContourOptionsSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            ContourOptions
        >.Build(
            "Intersection Vector Density Contour Options",
            (x) => x.PresetOptions.ContourEntityVisibility.IntersectionVectorDensityContourOptions,
            (x, y) => x.PresetOptions.ContourEntityVisibility.IntersectionVectorDensityContourOptions = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        quantitativeContourOptionsSubState_Stereonet2D = SettableSubState<
            Stereonet2DView,
            ContourOptions
        >.Build(
            "Quantitative Contour Options",
            (x) => x.PresetOptions.ContourEntityVisibility.QuantitativeContourOptions,
            (x, y) => x.PresetOptions.ContourEntityVisibility.QuantitativeContourOptions = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // Intersection type sits two objects below the entity visibility, under
        // IntersectionOptions, so a null IntersectionOptions makes the getter and setter throw
        // when they are invoked.
        intersectionTypeSubState = SettableSubState<
            Stereonet2DView,
            eIntersectionType
        >.Build(
            "Intersection Type",
            (x) => x.PresetOptions.IntersectionEntityVisibility.IntersectionOptions.IntersectionType,
            (x, y) => x.PresetOptions.IntersectionEntityVisibility.IntersectionOptions.IntersectionType = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Set versus set lives beside IntersectionType on the same IntersectionOptions object, but
        // it is a SetVersusSet object, so it is deep-copied while IntersectionType passes through
        // the identity lambda.
        setVersusSetSubState = SettableSubState<
            Stereonet2DView,
            SetVersusSet
        >.Build(
            "Set vs. Set",
            (x) => x.PresetOptions.IntersectionEntityVisibility.IntersectionOptions.SetVersusSet,
            (x, y) => x.PresetOptions.IntersectionEntityVisibility.IntersectionOptions.SetVersusSet = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // Kinematic analysis settings are attached directly to the 2D view, apart from the
        // KinematicAnalysisEntityVisibility flags above; no kinematic substates are built for the
        // 3D view.
        kinematicAnalysisSettingsSubState = SettableSubState<
            Stereonet2DView,
            KinematicAnalysisSettings
        >.Build(
            "Kinematic Analysis Settings",
            (x) => x.KinematicAnalysisSettings,
            (x, y) => x.KinematicAnalysisSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // Overlay settings and the overlay visibility flag share StereonetOverlayEntityVisibility;
        // both the 2D and the 3D view have this pair.
        stereonetOverlaySettingsSubState = SettableSubState<
            Stereonet2DView,
            StereonetOverlaySettings
        >.Build(
            "Stereonet Overlay Settings",
            (x) => x.PresetOptions.StereonetOverlayEntityVisibility.StereonetOverlaySettings,
            (x, y) => x.PresetOptions.StereonetOverlayEntityVisibility.StereonetOverlaySettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // Rosette settings are a single object on RosetteView, deep-copied on clone like the other
        // settings objects.
        rosetteSettingsSubState = SettableSubState<
            RosetteView,
            RosetteSettings
        >.Build(
            "Rosette Settings",
            (x) => x.RosetteSettings,
            (x, y) => x.RosetteSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        projectionModeSubState_Rosette = SettableSubState<
            RosetteView,
            StereonetProjectionMode
        >.Build(
            "Projection Mode",
            (x) => x.ProjectionMode,
            (x, y) => x.ProjectionMode = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // The Rosette tool flags mirror the 2D stereonet ones property for property, but each
        // substate is typed to RosetteView, so the two sets read and write different view objects.
        toolsIsVisibleSubState_Rosette = SettableSubState<
            RosetteView,
            bool
        >.Build(
            "Tools Visible",
            (x) => x.PresetOptions.ToolsEntityGroupVisibility,
            (x, y) => x.PresetOptions.ToolsEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        textToolIsVisibleSubState_Rosette = SettableSubState<
            RosetteView,
            bool
        >.Build(
            "Text Tools Visible",
            (x) => x.PresetOptions.TextToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.TextToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        arrowToolIsVisibleSubState_Rosette = SettableSubState<
            RosetteView,
            bool
        >.Build(
            "Arrow Tools Visible",
            (x) => x.PresetOptions.ArrowToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.ArrowToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        lineToolIsVisibleSubState_Rosette = SettableSubState<
            RosetteView,
            bool
        >.Build(
            "Line Tools Visible",
            (x) => x.PresetOptions.LineToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.LineToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        polylineToolIsVisibleSubState_Rosette = SettableSubState<
            RosetteView,
            bool
        >.Build(
            "Polyline Tools Visible",
            (x) => x.PresetOptions.PolylineToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.PolylineToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        polygonToolIsVisibleSubState_Rosette = SettableSubState<
            RosetteView,
            bool
        >.Build(
            "Polygon Tools Visible",
            (x) => x.PresetOptions.PolygonToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.PolygonToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        rectangleToolIsVisibleSubState_Rosette = SettableSubState<
            RosetteView,
            bool
        >.Build(
            "Rectangle Tools Visible",
            (x) => x.PresetOptions.RectangleToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.RectangleToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        ellipseToolIsVisibleSubState_Rosette = SettableSubState<
            RosetteView,
            bool
        >.Build(
            "Ellipse Tools Visible",
            (x) => x.PresetOptions.EllipseToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.EllipseToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        trendLineToolIsVisibleSubState_Rosette = SettableSubState<
            RosetteView,
            bool
        >.Build(
            "Trend Line Tools Visible",
            (x) => x.PresetOptions.TrendLineToolEntityGroupVisibility,
            (x, y) => x.PresetOptions.TrendLineToolEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // The Rosette legend flag is independent of the 2D stereonet legend flag despite the
        // shared label and property name.
        showLegendSubState_Rosette = SettableSubState<
            RosetteView,
            bool
        >.Build(
            "Show Legend",
            (x) => x.PresetOptions.ShowLegend,
            (x, y) => x.PresetOptions.ShowLegend = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // From here each chart view gets one settings substate; the qualitative/quantitative view
        // also gets a chart-type substate on the next line, which uses the identity cloner.
        qualQuantSettingsSubState = SettableSubState<
            QualitativeQuantitativeChartView,
            QualitativeQuantitativeAnalysisSettings
        >.Build(
            "Qualitative/Quantitative Settings",
            (x) => x.QualitativeQuantitativeAnalysisSettings,
            (x, y) => x.QualitativeQuantitativeAnalysisSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        qualQuantChartTypeSubState = SettableSubState<
            QualitativeQuantitativeChartView,
            eQualitativeQuantitativeChartType
        >.Build(
            "Qualitative/Quantitative Chart Type",
            (x) => x.ChartType,
            (x, y) => x.ChartType = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Every chart settings object is replaced whole by its setter and copied through
        // protobuf-net by its cloner, so editing a clone never alters the settings object a view
        // holds.
        jointSpacingSettingsSubState = SettableSubState<
            JointSpacingChartView,
            JointSpacingAnalysisSettings
        >.Build(
            "Joint Spacing Settings",
            (x) => x.JointSpacingAnalysisSettings,
            (x, y) => x.JointSpacingAnalysisSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        jointFrequencySettingsSubState = SettableSubState<
            JointFrequencyChartView,
            JointFrequencyAnalysisSettings
        >.Build(
            "Joint Frequency Settings",
            (x) => x.JointFrequencyAnalysisSettings,
            (x, y) => x.JointFrequencyAnalysisSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // RQD analysis settings follow the same whole-object replace and deep-copy pattern as the
        // joint spacing and joint frequency settings.
        rqdSettingsSubState = SettableSubState<
            RQDAnalysisChartView,
            RQDAnalysisSettings
        >.Build(
            "RQD Analysis Settings",
            (x) => x.RQDAnalysisSettings,
            (x, y) => x.RQDAnalysisSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        histogramSettingsSubState = SettableSubState<
            HistogramChartView,
            HistogramPlotSettings
        >.Build(
            "Histogram Chart Settings",
            (x) => x.HistogramPlotSettings,
            (x, y) => x.HistogramPlotSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        cumulativeSettingsSubState = SettableSubState<
            CumulativeChartView,
            CumulativePlotSettings
        >.Build(
            "Cumulative Chart Settings",
            (x) => x.CumulativePlotSettings,
            (x, y) => x.CumulativePlotSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        scatterSettingsSubState = SettableSubState<
            ScatterChartView,
            ScatterPlotSettings
        >.Build(
            "Scatter Chart Settings",
            (x) => x.ScatterPlotSettings,
            (x, y) => x.ScatterPlotSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // Kinematic sensitivity is the last chart type with a settings substate; its filter
        // substate was built near the top.
        kinematicSensitivitySettingsSubState = SettableSubState<
            KinematicSensitivityChartView,
            KinematicSensitivitySettings
        >.Build(
            "Kinematic Sensitivity Settings",
            (x) => x.KinematicSensitivitySettings,
            (x, y) => x.KinematicSensitivitySettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // User planes visibility is bound for the 2D stereonet, Rosette and 3D stereonet views,
        // each typed to its own view class.
        userPlanesIsVisibleSubState_Rosette = SettableSubState<
            RosetteView,
            bool
        >.Build(
            "User Planes Visible",
            (x) => x.PresetOptions.UserPlaneEntityGroupVisibility,
            (x, y) => x.PresetOptions.UserPlaneEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        userPlanesIsVisibleSubState_3D = SettableSubState<
            Stereonet3DView,
            bool
        >.Build(
            "User Planes Visible",
            (x) => x.PresetOptions.UserPlaneEntityGroupVisibility,
            (x, y) => x.PresetOptions.UserPlaneEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // The 3D stereonet substates from here repeat the 2D getters and setters on
        // Stereonet3DView. Because the lambdas are typed, Stereonet3DView must expose the same
        // PresetOptions paths, and a mismatch fails to compile rather than at run time.
        poleIsVisibleSubState_3D = SettableSubState<
            Stereonet3DView,
            bool
        >.Build(
            "Poles Visible",
            (x) => x.PresetOptions.PoleEntityVisibility.IsVisible,
            (x, y) => x.PresetOptions.PoleEntityVisibility.IsVisible = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        isWeightedSubState_3D = SettableSubState<
            Stereonet3DView,
            bool
        >.Build(
            "Weighted",
            (x) => x.IsWeighted,
            (x, y) => x.IsWeighted = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        poleOptionsSubState_3D = SettableSubState<
            Stereonet3DView,
            PoleEntityOptions
        >.Build(
            "Pole Options",
            (x) => x.PresetOptions.PoleEntityVisibility.Options,
            (x, y) => x.PresetOptions.PoleEntityVisibility.Options = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        symbolicSettingsSubState_3D = SettableSubState<
            Stereonet3DView,
            SymbolicSettings
        >.Build(
            "Symbolic Settings",
            (x) => x.SymbolicSettings,
            (x, y) => x.SymbolicSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        setWindowIsVisibleSubState_3D = SettableSubState<
            Stereonet3DView,
            bool
        >.Build(
            "Set Windows Visible",
            (x) => x.PresetOptions.SetWindowEntityGroupVisibility,
            (x, y) => x.PresetOptions.SetWindowEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        meanSetPlaneIsVisibleSubState_3D = SettableSubState<
            Stereonet3DView,
            bool
        >.Build(
            "Mean Set Planes Visible",
            (x) => x.PresetOptions.MeanSetPlaneEntityGroupVisibility,
            (x, y) => x.PresetOptions.MeanSetPlaneEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        traverseIsVisibleSubState_3D = SettableSubState<
            Stereonet3DView,
            bool
        >.Build(
            "Traverses Visible",
            (x) => x.PresetOptions.TraverseEntityGroupVisibility,
            (x, y) => x.PresetOptions.TraverseEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        showLegendSubState_3D = SettableSubState<
            Stereonet3DView,
            bool
        >.Build(
            "Show Legend",
            (x) => x.PresetOptions.ShowLegend,
            (x, y) => x.PresetOptions.ShowLegend = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // The 3D vector mode is a separate property from the 2D one and uses the same DeepClone
        // cloner.
        vectorModeSubState_3D = SettableSubState<
            Stereonet3DView,
            eVectorMode
        >.Build(
            "Vector Mode",
            (x) => x.VectorMode,
            (x, y) => x.VectorMode = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        poleVectorDensityContourSettingsSubState_3D = SettableSubState<
            Stereonet3DView,
            VectorDensityContourSettings
        >.Build(
            "Pole Vector Density Contour Settings",
            (x) => x.PoleVectorDensityContourSettings,
            (x, y) => x.PoleVectorDensityContourSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        intersectionVectorDensityContourSettingsSubState_3D = SettableSubState<
            Stereonet3DView,
            VectorDensityContourSettings
        >.Build(
            "Intersection Vector Density Contour Settings",
            (x) => x.IntersectionVectorDensityContourSettings,
            (x, y) => x.IntersectionVectorDensityContourSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        quantitativeContourSettingsSubState_3D = SettableSubState<
            Stereonet3DView,
            QuantitativeContourSettings
        >.Build(
            "Quantitative Contour Settings",
            (x) => x.QuantitativeContourSettings,
            (x, y) => x.QuantitativeContourSettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        contourTypeSubState_3D = SettableSubState<
            Stereonet3DView,
            eContourType
        >.Build(
            "Contour Type",
            (x) => x.PresetOptions.ContourEntityVisibility.ContourType,
            (x, y) => x.PresetOptions.ContourEntityVisibility.ContourType = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // The 3D contour options mirror the 2D ones, reading pole, intersection and quantitative
        // ContourOptions from the 3D view's ContourEntityVisibility.
        poleVectorDensityContourOptionsSubState_3D = SettableSubState<
            Stereonet3DView,
            ContourOptions
        >.Build(
            "Pole Vector Density Contour Options",
            (x) => x.PresetOptions.ContourEntityVisibility.PoleVectorDensityContourOptions,
            (x, y) => x.PresetOptions.ContourEntityVisibility.PoleVectorDensityContourOptions = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        intersectionVectorDensityContourOptionsSubState_3D = SettableSubState<
            Stereonet3DView,
            ContourOptions
        >.Build(
            "Intersection Vector Density Contour Options",
            (x) => x.PresetOptions.ContourEntityVisibility.IntersectionVectorDensityContourOptions,
            (x, y) => x.PresetOptions.ContourEntityVisibility.IntersectionVectorDensityContourOptions = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        quantitativeContourOptionsSubState_3D = SettableSubState<
            Stereonet3DView,
            ContourOptions
        >.Build(
            "Quantitative Contour Options",
            (x) => x.PresetOptions.ContourEntityVisibility.QuantitativeContourOptions,
            (x, y) => x.PresetOptions.ContourEntityVisibility.QuantitativeContourOptions = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        contourIsVisibleSubState_3D = SettableSubState<
            Stereonet3DView,
            bool
        >.Build(
            "Contours Visible",
            (x) => x.PresetOptions.ContourEntityVisibility.IsVisible,
            (x, y) => x.PresetOptions.ContourEntityVisibility.IsVisible = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        intersectionIsVisibleSubState_3D = SettableSubState<
            Stereonet3DView,
            bool
        >.Build(
            "Intersections Visible",
            (x) => x.PresetOptions.IntersectionEntityVisibility.IsVisible,
            (x, y) => x.PresetOptions.IntersectionEntityVisibility.IsVisible = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        intersectionTypeSubState_3D = SettableSubState<
            Stereonet3DView,
            eIntersectionType
        >.Build(
            "Intersection Type",
            (x) => x.PresetOptions.IntersectionEntityVisibility.IntersectionOptions.IntersectionType,
            (x, y) => x.PresetOptions.IntersectionEntityVisibility.IntersectionOptions.IntersectionType = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // The 3D set-versus-set object is deep-copied just like its 2D counterpart and sits under
        // the same IntersectionOptions path.
        setVersusSetSubState_3D = SettableSubState<
            Stereonet3DView,
            SetVersusSet
        >.Build(
            "Set vs. Set",
            (x) => x.PresetOptions.IntersectionEntityVisibility.IntersectionOptions.SetVersusSet,
            (x, y) => x.PresetOptions.IntersectionEntityVisibility.IntersectionOptions.SetVersusSet = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        globalMeanPlaneEntityVisibilitySubState_3D = SettableSubState<
            Stereonet3DView,
            GlobalPlaneEntityVisibility
        >.Build(
            "Global Mean Plane Visible",
            (x) => x.PresetOptions.GlobalMeanPlaneEntityVisibility,
            (x, y) => x.PresetOptions.GlobalMeanPlaneEntityVisibility = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        globalBestFitPlaneEntityVisibilitySubState_3D = SettableSubState<
            Stereonet3DView,
            GlobalPlaneEntityVisibility
        >.Build(
            "Global Best Fit Plane Visible",
            (x) => x.PresetOptions.GlobalBestFitPlaneEntityVisibility,
            (x, y) => x.PresetOptions.GlobalBestFitPlaneEntityVisibility = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        foldWindowIsVisibleSubState_3D = SettableSubState<
            Stereonet3DView,
            bool
        >.Build(
            "Fold Windows Visible",
            (x) => x.PresetOptions.FoldWindowEntityGroupVisibility,
            (x, y) => x.PresetOptions.FoldWindowEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        bestFitFoldPlaneIsVisibleSubState_3D = SettableSubState<
            Stereonet3DView,
            bool
        >.Build(
            "Fold Analysis Visible",
            (x) => x.PresetOptions.FoldEntityGroupVisibility,
            (x, y) => x.PresetOptions.FoldEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        stereonetOverlaySettingsSubState_3D = SettableSubState<
            Stereonet3DView,
            StereonetOverlaySettings
        >.Build(
            "Stereonet Overlay Settings",
            (x) => x.PresetOptions.StereonetOverlayEntityVisibility.StereonetOverlaySettings,
            (x, y) => x.PresetOptions.StereonetOverlayEntityVisibility.StereonetOverlaySettings = y,
            (y) => ProtoBuf.Serializer.DeepClone(y),
            toTrack.UndoRedoManager
        );
        // Overlay visibility is the last 3D substate; no tool-visibility substates are built for
        // Stereonet3DView.
        stereonetOverlayIsVisibleSubState_3D = SettableSubState<
            Stereonet3DView,
            bool
        >.Build(
            "Stereonet Overlay Visible",
            (x) => x.PresetOptions.StereonetOverlayEntityVisibility.IsVisible,
            (x, y) => x.PresetOptions.StereonetOverlayEntityVisibility.IsVisible = y,
            (y) => y,
            toTrack.UndoRedoManager
        );

        // RockMass views get a small set of substates, built after all the stereonet and chart
        // ones; the active filter follows the same ProtoReference and DeepClone pattern.
        activeFilterSubState_RockMass = SettableSubState<
            RockMassView,
            ProtoReference<DataFilter>
        >.Build(
            "RockMass Active Filter",
            (x) => x.ActiveFilter,
            (x, v) => x.ActiveFilter = v,
            (v) => ProtoBuf.Serializer.DeepClone(v),
            toTrack.UndoRedoManager
        );
        // Traverse visibility on RockMassView is read directly from the view, not through
        // PresetOptions as on the stereonets, so these lambdas cannot fail on a null
        // PresetOptions.
        traverseIsVisibleSubState_RockMass = SettableSubState<
            RockMassView,
            bool
        >.Build(
            "Traverses Visible",
            (x) => x.TraverseEntityGroupVisibility,
            (x, y) => x.TraverseEntityGroupVisibility = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // The three pole-plane substates all reach through PolePlanesOptions, so a null
        // PolePlanesOptions makes each of their lambdas throw when run; they set IsVisible, Color
        // and Transparency independently.
        polePlanesVisibleSubState_RockMass = SettableSubState<
            RockMassView,
            bool
        >.Build(
            "Pole Planes Visible",
            (x) => x.PolePlanesOptions.IsVisible,
            (x, v) => x.PolePlanesOptions.IsVisible = v,
            (v) => v,
            toTrack.UndoRedoManager
        );
        // Color is System.Drawing.Color, a struct, so the identity cloner already yields a copy.
        polePlanesColorSubState_RockMass = SettableSubState<
            RockMassView,
            Color
        >.Build(
            "Pole Planes Color",
            (x) => x.PolePlanesOptions.Color,
            (x, v) => x.PolePlanesOptions.Color = v,
            (v) => v,
            toTrack.UndoRedoManager
        );
        // Transparency is a plain int passed through unchanged; this setter enforces no range, so
        // any int, negatives included, is stored as given.
        polePlanesTransparencySubState_RockMass = SettableSubState<
            RockMassView,
            int
        >.Build(
            "Pole Planes Transparency",
            (x) => x.PolePlanesOptions.Transparency,
            (x, v) => x.PolePlanesOptions.Transparency = v,
            (v) => v,
            toTrack.UndoRedoManager
        );
        // The DFN root group flag sits directly on the view, like the RockMass traverse flag.
        dfnRootGroupVisibilitySubState_RockMass = SettableSubState<
            RockMassView,
            bool
        >.Build(
            "DFN Root Group Visible",
            (x) => x.DFNRootGroupVisibility,
            (x, v) => x.DFNRootGroupVisibility = v,
            (v) => v,
            toTrack.UndoRedoManager
        );
        // Unlike the other RockMass flags, the legend goes through PresetOptions, matching the
        // Show Legend substates of the other view types.
        showLegendSubState_RockMass = SettableSubState<
            RockMassView,
            bool
        >.Build(
            "Show Legend",
            (x) => x.PresetOptions.ShowLegend,
            (x, y) => x.PresetOptions.ShowLegend = y,
            (y) => y,
            toTrack.UndoRedoManager
        );
        // Every substate field is assigned before this point, so if a TrackSet call invokes its
        // create callback for views already in a collection, that callback finds the substates
        // ready. All the tracking registrations that follow run inside this suppressed action,
        // which EndSuppression closes.
        ws.DocumentViews.StartSuppressedViewAction();

        // Each TrackSet call pairs one of the project's view collections with a create callback
        // and a remove callback on this class; twelve collections are registered, one for each
        // view type that has substates above.
        toTrack.Stereonet2DViews.TrackSet(
            CreateStereonet2DView,
            RemoveStereonet2DView
        );

        // 3D stereonet views are tracked through their own collection and callbacks, separate from
        // the 2D ones.
        toTrack.Stereonet3DViews.TrackSet(
            CreateStereonet3DView,
            RemoveStereonet3DView
        );

        toTrack.RosetteViews.TrackSet(
            CreateRosetteView,
            RemoveRosetteView
        );

        // The callback names here contain "Analysis" while the collection is
        // QualitativeQuantitativeChartViews; they are used as they stand.
        toTrack.QualitativeQuantitativeChartViews.TrackSet(
            CreateQualitativeQuantitativeAnalysisChartView,
            RemoveQualitativeQuantitativeAnalysisChartView
        );

        toTrack.JointSpacingChartViews.TrackSet(
            CreateJointSpacingAnalysisChartView,
            RemoveJointSpacingAnalysisChartView
        );

        toTrack.JointFrequencyChartViews.TrackSet(
            CreateJointFrequencyAnalysisChartView,
            RemoveJointFrequencyAnalysisChartView
        );
        
        // RQD, histogram, cumulative and scatter collections are registered in an order different
        // from the one in which their substates were built.
        toTrack.RQDAnalysisChartViews.TrackSet(
            CreateRQDAnalysisChartView,
            RemoveRQDAnalysisChartView
        );

        toTrack.HistogramChartViews.TrackSet(
            CreateHistogramChartView,
            RemoveHistogramChartView
        );

        toTrack.CumulativeChartViews.TrackSet(
            CreateCumulativeChartView,
            RemoveCumulativeChartView
        );

        toTrack.ScatterChartViews.TrackSet(
            CreateScatterChartView,
            RemoveScatterChartView
        );
        
        toTrack.KinematicSensitivityChartViews.TrackSet(
            CreateKinematicSensitivityChartView,
            RemoveKinematicSensitivityChartView
        );

        // RockMass views are registered last, just as their substates were built last.
        toTrack.RockMassViews.TrackSet(
            CreateRockMassView,
            RemoveRockMassView
        );
        // Closes the suppression opened before the first TrackSet, so it has to stay after the
        // final registration; a TrackSet moved below this line would run outside the suppressed
        // action.
        ws.DocumentViews.EndSuppression();
    }
}
