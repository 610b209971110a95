/*
 * Defines a fixed catalogue of seventy-five command-to-icon pairs and exposes them as one sequence
 * through List. Each pair is held in a get-only static property built once by its initializer.
 * List reads those properties rather than building new objects, so enumerating it and reading a
 * property directly give the same instances. The yields in List and the property declarations run
 * in the same order, so a missing or extra entry shows up when the two lists are read side by
 * side. Nothing changes after static initialization, and no call order is needed, because all the
 * initializers have run before any property value is read.
 */
using System.Collections.Generic;
using LORRAVIA.IconLibrary;

namespace DipsProject;

/// <summary>
/// Static icon mappings for the toolbar and menu commands of this project, each one pairing a
/// command name with an icon resource name.
/// </summary>
public static class DipsIconLibraryMap
{
    /// <summary>
    /// Each enumeration walks the same fixed sequence of yields, and the property instances are
    /// created once, so every call returns the same objects. The sequence is built lazily, so
    /// nothing is collected until a caller enumerates it.
    /// </summary>
    public static IEnumerable<IconLibraryMap> List()
    {
        // A new mapping appears in List only if it gets its own yield here as well as its property
        // below. Apart from Randomize, which comes after RQDAnalysis, the entries run in
        // alphabetical order.
        yield return AutomaticClusterAnalysis;
        // The yields that follow keep the declaration order of the properties below, so a new
        // entry's yield belongs at the same position as its property to keep both lists in step.
        yield return BaecherDfnAdd;
        yield return BaecherDfnBase;
        yield return BaecherDfnEdit;
        yield return BaecherDfnExport;
        yield return BaecherDfnUpdate;
        yield return ChartQualitativeQuantitative;
        yield return CircularSetAdd;
        yield return ConeToolFixedAngle;
        yield return ConeToolFixedCenter;
        yield return ContourEdit;
        yield return Drag;
        yield return FoldAnalysis;
        yield return FoldAnalysisAdd;
        yield return FoldAnalysisDelete;
        yield return FoldAnalysisEdit;
        // Entries are ordered by property name, not resource name, so GeomCone sorts under G even
        // though its resource name begins with "3d-".
        yield return GeomCone;
        yield return IntersectLineFromTwoPlanes;
        yield return IntersectPlaneFromTwoVectors;
        yield return JointFrequency;
        yield return JointSpacing;
        yield return KinematicAnalysis;
        yield return KinematicSensitivity;
        yield return LaunchSyrotroEditor;
        yield return ManagePythonEnvironment;
        yield return ManageScriptingServer;
        yield return NewRosette;
        yield return NewStereonet2D;
        yield return NewStereonet3D;
        yield return OrthogonalDfnAdd;
        yield return OrthogonalDfnBase;
        yield return PitchGrid;
        // Preset3DStereonet comes before PresetContour because the digit 3 sorts ahead of letters
        // in both ordinal and case-insensitive comparison.
        yield return Preset3DStereonet;
        yield return PresetContour;
        yield return PresetPlane;
        yield return PresetPole;
        yield return PresetRosette;
        yield return PresetScatter;
        yield return PresetSymbolic;
        yield return PresetVector;
        // RosetteOptions is also yielded ahead of RockMass, although "Roc" sorts before "Ros"; the
        // property declarations use the same order, so List still matches declaration order here.
        yield return RosetteOptions;
        yield return RockMass;
        yield return RockMassAdd;
        yield return RotateData;
        // RQDAnalysis follows RotateData, which holds under case-insensitive ordering ("ro" before
        // "rq"), while an ordinal comparison would put the capital Q ahead of the lower-case o.
        yield return RQDAnalysis;
        yield return Randomize;
        yield return ScriptingReferenceManual;
        yield return SectionTool;
        yield return SelectPoles;
        yield return SetCurvedWindow;
        yield return SetCurvedWindowAdd;
        yield return SetDelete;
        yield return SetDeleteAll;
        yield return SetEdit;
        yield return SetFreehandWindow;
        yield return SetFreehandWindowAdd;
        yield return SetFromClusterAnalysisAdd;
        yield return StereonetOverlay;
        yield return SymbolEdit;
        yield return SymbolicOption;
        yield return TemplateBase;
        yield return TemplateLoad;
        yield return TemplateManage;
        yield return TemplateSave;
        yield return Traverses;
        yield return TrendLine;
        yield return UserPlaneAdd;
        yield return UserPlaneDelete;
        yield return UserPlaneDeleteAll;
        yield return UserPlaneEdit;
        yield return ValuePicker;
        yield return VectorModeDip;
        yield return VectorModePole;
        yield return WeightingApply;
        // WeightingOptions is the last yield, and the iterator ends after it, so counting the
        // sequence gives 75 entries, one for each property declared below.
        yield return WeightingOptions;
    }

    /// <summary>
    /// The first argument repeats the property name. The second is the icon resource name, which is
    /// mostly snake_case but not always. For example, ContourEdit uses "contour-edit" and GeomCone
    /// uses "3d-geom_cone", so copy each name exactly instead of deriving it from the property
    /// name.
    /// </summary>
    public static IconLibraryMap AutomaticClusterAnalysis { get; } = new IconLibraryMap("AutomaticClusterAnalysis", "automatic_cluster_analysis");
    /// <summary>
    /// For most entries, the resource name is the property name split before each capital letter,
    /// lower-cased and joined with underscores; BaecherDfnAdd, for example, splits into baecher,
    /// dfn and add, giving "baecher_dfn_add".
    /// </summary>
    public static IconLibraryMap BaecherDfnAdd { get; } = new IconLibraryMap("BaecherDfnAdd", "baecher_dfn_add");
    public static IconLibraryMap BaecherDfnBase { get; } = new IconLibraryMap("BaecherDfnBase", "baecher_dfn_base");
    public static IconLibraryMap BaecherDfnEdit { get; } = new IconLibraryMap("BaecherDfnEdit", "baecher_dfn_edit");
    public static IconLibraryMap BaecherDfnExport { get; } = new IconLibraryMap("BaecherDfnExport", "baecher_dfn_export");
    public static IconLibraryMap BaecherDfnUpdate { get; } = new IconLibraryMap("BaecherDfnUpdate", "baecher_dfn_update");
    public static IconLibraryMap ChartQualitativeQuantitative { get; } = new IconLibraryMap("ChartQualitativeQuantitative", "chart_qualitative_quantitative");
    public static IconLibraryMap CircularSetAdd { get; } = new IconLibraryMap("CircularSetAdd", "circular_set_add");
    public static IconLibraryMap ConeToolFixedAngle { get; } = new IconLibraryMap("ConeToolFixedAngle", "cone_tool_fixed_angle");
    public static IconLibraryMap ConeToolFixedCenter { get; } = new IconLibraryMap("ConeToolFixedCenter", "cone_tool_fixed_center");
    /// <summary>
    /// This resource name uses a hyphen, not an underscore.
    /// </summary>
    public static IconLibraryMap ContourEdit { get; } = new IconLibraryMap("ContourEdit", "contour-edit");
    /// <summary>
    /// Drag is a single word, so its command name and resource name differ only in the case of the
    /// first letter.
    /// </summary>
    public static IconLibraryMap Drag { get; } = new IconLibraryMap("Drag", "drag");
    public static IconLibraryMap FoldAnalysis { get; } = new IconLibraryMap("FoldAnalysis", "fold_analysis");
    public static IconLibraryMap FoldAnalysisAdd { get; } = new IconLibraryMap("FoldAnalysisAdd", "fold_analysis_add");
    public static IconLibraryMap FoldAnalysisDelete { get; } = new IconLibraryMap("FoldAnalysisDelete", "fold_analysis_delete");
    public static IconLibraryMap FoldAnalysisEdit { get; } = new IconLibraryMap("FoldAnalysisEdit", "fold_analysis_edit");
    /// <summary>
    /// This resource name starts with a "3d-" prefix that does not appear in the property name.
    /// </summary>
    public static IconLibraryMap GeomCone { get; } = new IconLibraryMap("GeomCone", "3d-geom_cone");
    /// <summary>
    /// IntersectLineFromTwoPlanes splits into five words (intersect, line, from, two, planes),
    /// giving "intersect_line_from_two_planes"; long names are not shortened in either argument.
    /// </summary>
    public static IconLibraryMap IntersectLineFromTwoPlanes { get; } = new IconLibraryMap("IntersectLineFromTwoPlanes", "intersect_line_from_two_planes");
    public static IconLibraryMap IntersectPlaneFromTwoVectors { get; } = new IconLibraryMap("IntersectPlaneFromTwoVectors", "intersect_plane_from_two_vectors");
    public static IconLibraryMap JointFrequency { get; } = new IconLibraryMap("JointFrequency", "joint_frequency");
    public static IconLibraryMap JointSpacing { get; } = new IconLibraryMap("JointSpacing", "joint_spacing");
    public static IconLibraryMap KinematicAnalysis { get; } = new IconLibraryMap("KinematicAnalysis", "kinematic_analysis");
    public static IconLibraryMap KinematicSensitivity { get; } = new IconLibraryMap("KinematicSensitivity", "kinematic_sensitivity");
    public static IconLibraryMap LaunchSyrotroEditor { get; } = new IconLibraryMap("LaunchSyrotroEditor", "launch_syrotro_editor");
    public static IconLibraryMap ManagePythonEnvironment { get; } = new IconLibraryMap("ManagePythonEnvironment", "manage_python_environment");
    public static IconLibraryMap ManageScriptingServer { get; } = new IconLibraryMap("ManageScriptingServer", "manage_scripting_server");
    public static IconLibraryMap NewRosette { get; } = new IconLibraryMap("NewRosette", "new_rosette");
    /// <summary>
    /// The trailing "2D" becomes the separate lower-case word "_2d" here, while Preset3DStereonet
    /// keeps "3D" in capitals with no separator, so names containing digits have to be checked
    /// entry by entry.
    /// </summary>
    public static IconLibraryMap NewStereonet2D { get; } = new IconLibraryMap("NewStereonet2D", "new_stereonet_2d");
    public static IconLibraryMap NewStereonet3D { get; } = new IconLibraryMap("NewStereonet3D", "new_stereonet_3d");
    public static IconLibraryMap OrthogonalDfnAdd { get; } = new IconLibraryMap("OrthogonalDfnAdd", "orthogonal_dfn_add");
    public static IconLibraryMap OrthogonalDfnBase { get; } = new IconLibraryMap("OrthogonalDfnBase", "orthogonal_dfn_base");
    public static IconLibraryMap PitchGrid { get; } = new IconLibraryMap("PitchGrid", "pitch_grid");
    /// <summary>
    /// Here "3D" keeps its capitals and has no separator before "stereonet", unlike
    /// "new_stereonet_3d" above.
    /// </summary>
    public static IconLibraryMap Preset3DStereonet { get; } = new IconLibraryMap("Preset3DStereonet", "preset_3Dstereonet");
    /// <summary>
    /// The remaining Preset entries follow the plain snake_case pattern, so Preset3DStereonet is
    /// the only one in this group that breaks it.
    /// </summary>
    public static IconLibraryMap PresetContour { get; } = new IconLibraryMap("PresetContour", "preset_contour");
    public static IconLibraryMap PresetPlane { get; } = new IconLibraryMap("PresetPlane", "preset_plane");
    public static IconLibraryMap PresetPole { get; } = new IconLibraryMap("PresetPole", "preset_pole");
    public static IconLibraryMap PresetRosette { get; } = new IconLibraryMap("PresetRosette", "preset_rosette");
    public static IconLibraryMap PresetScatter { get; } = new IconLibraryMap("PresetScatter", "preset_scatter");
    public static IconLibraryMap PresetSymbolic { get; } = new IconLibraryMap("PresetSymbolic", "preset_symbolic");
    public static IconLibraryMap PresetVector { get; } = new IconLibraryMap("PresetVector", "preset_vector");
    /// <summary>
    /// RosetteOptions is declared ahead of RockMass, matching its yield in List; static
    /// initializers run in this textual order, though none of them depends on another.
    /// </summary>
    public static IconLibraryMap RosetteOptions { get; } = new IconLibraryMap("RosetteOptions", "rosette_options");
    public static IconLibraryMap RockMass { get; } = new IconLibraryMap("RockMass", "rock_mass");
    public static IconLibraryMap RockMassAdd { get; } = new IconLibraryMap("RockMassAdd", "rock_mass_add");
    public static IconLibraryMap RotateData { get; } = new IconLibraryMap("RotateData", "rotate_data");
    /// <summary>
    /// "RQD" stays in capitals in this resource name, while the rest of the names are lower case.
    /// </summary>
    public static IconLibraryMap RQDAnalysis { get; } = new IconLibraryMap("RQDAnalysis", "RQD_analysis");
    /// <summary>
    /// Randomize is declared after RQDAnalysis, the same place it holds in List.
    /// </summary>
    public static IconLibraryMap Randomize { get; } = new IconLibraryMap("Randomize", "randomize");
    public static IconLibraryMap ScriptingReferenceManual { get; } = new IconLibraryMap("ScriptingReferenceManual", "scripting_reference_manual");
    public static IconLibraryMap SectionTool { get; } = new IconLibraryMap("SectionTool", "section_tool");
    public static IconLibraryMap SelectPoles { get; } = new IconLibraryMap("SelectPoles", "select_poles");
    /// <summary>
    /// The Set entries come in pairs whose resource names differ only by a trailing "_add" or
    /// "_all", so an entry copied from its neighbour needs the suffix changed in both arguments.
    /// </summary>
    public static IconLibraryMap SetCurvedWindow { get; } = new IconLibraryMap("SetCurvedWindow", "set_curved_window");
    public static IconLibraryMap SetCurvedWindowAdd { get; } = new IconLibraryMap("SetCurvedWindowAdd", "set_curved_window_add");
    public static IconLibraryMap SetDelete { get; } = new IconLibraryMap("SetDelete", "set_delete");
    public static IconLibraryMap SetDeleteAll { get; } = new IconLibraryMap("SetDeleteAll", "set_delete_all");
    public static IconLibraryMap SetEdit { get; } = new IconLibraryMap("SetEdit", "set_edit");
    public static IconLibraryMap SetFreehandWindow { get; } = new IconLibraryMap("SetFreehandWindow", "set_freehand_window");
    public static IconLibraryMap SetFreehandWindowAdd { get; } = new IconLibraryMap("SetFreehandWindowAdd", "set_freehand_window_add");
    public static IconLibraryMap SetFromClusterAnalysisAdd { get; } = new IconLibraryMap("SetFromClusterAnalysisAdd", "set_from_cluster_analysis_add");
    public static IconLibraryMap StereonetOverlay { get; } = new IconLibraryMap("StereonetOverlay", "stereonet_overlay");
    public static IconLibraryMap SymbolEdit { get; } = new IconLibraryMap("SymbolEdit", "symbol_edit");
    public static IconLibraryMap SymbolicOption { get; } = new IconLibraryMap("SymbolicOption", "symbolic_option");
    /// <summary>
    /// TemplateBase, like BaecherDfnBase and OrthogonalDfnBase, has its own resource name, separate
    /// from the Load, Manage and Save entries that follow.
    /// </summary>
    public static IconLibraryMap TemplateBase { get; } = new IconLibraryMap("TemplateBase", "template_base");
    public static IconLibraryMap TemplateLoad { get; } = new IconLibraryMap("TemplateLoad", "template_load");
    public static IconLibraryMap TemplateManage { get; } = new IconLibraryMap("TemplateManage", "template_manage");
    public static IconLibraryMap TemplateSave { get; } = new IconLibraryMap("TemplateSave", "template_save");
    public static IconLibraryMap Traverses { get; } = new IconLibraryMap("Traverses", "traverses");
    public static IconLibraryMap TrendLine { get; } = new IconLibraryMap("TrendLine", "trend_line");
    /// <summary>
    /// The UserPlane group mirrors the Set group's Delete and DeleteAll pairing, and the second of
    /// the two ends in "_delete_all".
    /// </summary>
    public static IconLibraryMap UserPlaneAdd { get; } = new IconLibraryMap("UserPlaneAdd", "user_plane_add");
    public static IconLibraryMap UserPlaneDelete { get; } = new IconLibraryMap("UserPlaneDelete", "user_plane_delete");
    public static IconLibraryMap UserPlaneDeleteAll { get; } = new IconLibraryMap("UserPlaneDeleteAll", "user_plane_delete_all");
    public static IconLibraryMap UserPlaneEdit { get; } = new IconLibraryMap("UserPlaneEdit", "user_plane_edit");
    public static IconLibraryMap ValuePicker { get; } = new IconLibraryMap("ValuePicker", "value_picker");
    public static IconLibraryMap VectorModeDip { get; } = new IconLibraryMap("VectorModeDip", "vector_mode_dip");
    public static IconLibraryMap VectorModePole { get; } = new IconLibraryMap("VectorModePole", "vector_mode_pole");
    public static IconLibraryMap WeightingApply { get; } = new IconLibraryMap("WeightingApply", "weighting_apply");
    /// <summary>
    /// WeightingOptions is the last property and matches the last yield in List; a property added
    /// after it still needs its own yield there before List will return it.
    /// </summary>
    public static IconLibraryMap WeightingOptions { get; } = new IconLibraryMap("WeightingOptions", "weighting_options");
}
