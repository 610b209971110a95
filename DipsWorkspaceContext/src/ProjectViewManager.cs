/*
 * Holds the view-state slots a project view manager keeps for one tracked project and workspace.
 * Every slot is a readonly SettableSubState field whose first type argument names a view type and
 * whose second names the stored value type: filters, visibility flags, colours and analysis
 * settings. Fields are grouped by view, and some groups are mostly copies of others with different
 * generic arguments. Apart from the Project property, everything here is field declarations, so
 * these fields can only be assigned during construction, and the set of slots is fixed for the
 * manager's lifetime.
 */
using AppAPI;
using LORRAVIA.CommonCode;
using DipsAPI;


namespace DipsWorkspaceContext
{
    public partial class ProjectViewManager
    {
        /// <summary>
        /// Project at the end of the class returns this reference unchanged. Being readonly, the
        /// manager stays bound to one project once constructed.
        /// </summary>
        private readonly DipsProject.Project toTrack;
        /// <summary>
        /// Readonly as well, so the workspace this manager works against cannot be swapped after
        /// construction.
        /// </summary>
        private readonly Workspace ws;

        // Our shared reporting convention.
        readonly DynamicValue<eOrientationConvention> reportingConvention;

        // ------------------ Sub State Definition ------------------

        #region State Definition

        // Active Filter Sub States
        readonly SettableSubState<Stereonet2DView, ProtoReference<DataFilter>> activeFilterSubState_Stereonet2D;
        /// <summary>
        /// There are twelve active-filter fields, one per view type from Stereonet2D to RockMass,
        /// and all store a ProtoReference&lt;DataFilter&gt;. Each view type gets its own field
        /// rather than one shared filter field, so a filter value is addressed per view type.
        /// </summary>
        readonly SettableSubState<Stereonet3DView, ProtoReference<DataFilter>> activeFilterSubState_Stereonet3D;
        readonly SettableSubState<RosetteView, ProtoReference<DataFilter>> activeFilterSubState_Rosette;
        readonly SettableSubState<QualitativeQuantitativeChartView, ProtoReference<DataFilter>> activeFilterSubState_QualitativeQuantitative;
        readonly SettableSubState<HistogramChartView, ProtoReference<DataFilter>> activeFilterSubState_Histogram;
        readonly SettableSubState<CumulativeChartView, ProtoReference<DataFilter>> activeFilterSubState_Cumulative;
        readonly SettableSubState<ScatterChartView, ProtoReference<DataFilter>> activeFilterSubState_Scatter;
        readonly SettableSubState<JointSpacingChartView, ProtoReference<DataFilter>> activeFilterSubState_JointSpacing;
        readonly SettableSubState<JointFrequencyChartView, ProtoReference<DataFilter>> activeFilterSubState_JointFrequency;
        readonly SettableSubState<RQDAnalysisChartView, ProtoReference<DataFilter>> activeFilterSubState_RQDAnalysis;
        readonly SettableSubState<KinematicSensitivityChartView, ProtoReference<DataFilter>> activeFilterSubState_KinematicSensitivity;
        /// <summary>
        /// RockMassView uses the same filter value type as the stereonet and chart views, so filter
        /// handling written against ProtoReference&lt;DataFilter&gt; applies to it too.
        /// </summary>
        readonly SettableSubState<RockMassView, ProtoReference<DataFilter>> activeFilterSubState_RockMass;

        // Rock Mass Sub States
        readonly SettableSubState<RockMassView, bool> traverseIsVisibleSubState_RockMass;
        /// <summary>
        /// Plain boolean flag keyed to RockMassView; the name is kept as declared.
        /// </summary>
        readonly SettableSubState<RockMassView, bool> dfnRootGroupVisibilitySubState_RockMass;
        readonly SettableSubState<RockMassView, bool> polePlanesVisibleSubState_RockMass;
        /// <summary>
        /// System.Drawing.Color is stored directly rather than as a project-specific colour type.
        /// </summary>
        readonly SettableSubState<RockMassView, System.Drawing.Color> polePlanesColorSubState_RockMass;
        /// <summary>
        /// Plain int; the declaration puts no range on this value.
        /// </summary>
        readonly SettableSubState<RockMassView, int> polePlanesTransparencySubState_RockMass;
        readonly SettableSubState<RockMassView, bool> showLegendSubState_RockMass;

        // Stereonet2D Sub States (including visibility toggles and tool visibility toggles)
        readonly SettableSubState<Stereonet2DView, bool> userPlanesIsVisibleSubState_Stereonet2D;
        /// <summary>
        /// Several fields in this group have no _Stereonet2D suffix but are still typed to
        /// Stereonet2DView. The generic view argument, not the name suffix, tells which view a
        /// field belongs to. Keep this in mind when matching them with the _3D fields below.
        /// </summary>
        readonly SettableSubState<Stereonet2DView, bool> poleIsVisibleSubState;
        readonly SettableSubState<Stereonet2DView, bool> intersectionIsVisibleSubState;
        readonly SettableSubState<Stereonet2DView, bool> contourIsVisibleSubState;
        readonly SettableSubState<Stereonet2DView, bool> kinematicAnalysisIsVisibleSubState;
        readonly SettableSubState<Stereonet2DView, bool> highlightCriticalVectorsSubState;
        readonly SettableSubState<Stereonet2DView, bool> stereonetOverlayIsVisibleSubState;
        readonly SettableSubState<Stereonet2DView, bool> setWindowIsVisibleSubState;
        readonly SettableSubState<Stereonet2DView, bool> meanSetPlaneIsVisibleSubState;
        readonly SettableSubState<Stereonet2DView, bool> traverseIsVisibleSubState;
        /// <summary>
        /// The overall tools flag and each per-tool flag below are separate booleans. Nothing in
        /// these declarations links the overall flag to the individual tool flags.
        /// </summary>
        readonly SettableSubState<Stereonet2DView, bool> toolsIsVisibleSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, bool> textToolIsVisibleSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, bool> arrowToolIsVisibleSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, bool> lineToolIsVisibleSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, bool> polylineToolIsVisibleSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, bool> polygonToolIsVisibleSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, bool> rectangleToolIsVisibleSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, bool> ellipseToolIsVisibleSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, bool> foldWindowIsVisibleSubState;
        readonly SettableSubState<Stereonet2DView, bool> bestFitFoldPlaneIsVisibleSubState;
        readonly SettableSubState<Stereonet2DView, bool> trendLineToolIsVisibleSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, bool> coneToolIsVisibleSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, bool> pitchGridToolIsVisibleSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, bool> measureAngleToolIsVisibleSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, bool> planeIntersectionCalculatorToolIsVisibleSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, bool> lineIntersectionCalculatorToolIsVisibleSubState_Stereonet2D;

        // Global Entity Visibility Sub States
        readonly SettableSubState<Stereonet2DView, DipsAPI.GlobalPlaneEntityVisibility> globalMeanPlaneEntityVisibilitySubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, DipsAPI.GlobalPlaneEntityVisibility> globalBestFitPlaneEntityVisibilitySubState_Stereonet2D;

        // Stereonet2D Setting Sub States
        readonly SettableSubState<Stereonet2DView, bool> showLegendSubState_Stereonet2D;
        /// <summary>
        /// Uses DipsAPI.eVectorMode; the 3D group has a field of the same value type,
        /// vectorModeSubState_3D.
        /// </summary>
        readonly SettableSubState<Stereonet2DView, DipsAPI.eVectorMode> vectorModeSubState;
        readonly SettableSubState<Stereonet2DView, bool> isWeightedSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, StereonetProjectionMode> projectionModeSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, PoleEntityOptions> poleOptionsSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, SymbolicSettings> symbolicSettingsSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, VectorDensityContourSettings> poleVectorDensityContourSettingsSubState_Stereonet2D;
        /// <summary>
        /// The pole-density, intersection-density and quantitative contour settings sit side by
        /// side instead of in one contour slot. Pole and intersection density share
        /// VectorDensityContourSettings, while quantitative uses its own type.
        /// </summary>
        readonly SettableSubState<Stereonet2DView, VectorDensityContourSettings> intersectionVectorDensityContourSettingsSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, QuantitativeContourSettings> quantitativeContourSettingsSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, eContourType> contourTypeSubState;
        /// <summary>
        /// Each of the three contour families has a ContourOptions slot to match its settings slot
        /// above, and contourTypeSubState sits between the two groups.
        /// </summary>
        readonly SettableSubState<Stereonet2DView, ContourOptions> poleVectorDensityContourOptionsSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, ContourOptions> intersectionVectorDensityContourOptionsSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, ContourOptions> quantitativeContourOptionsSubState_Stereonet2D;
        readonly SettableSubState<Stereonet2DView, eIntersectionType> intersectionTypeSubState;
        readonly SettableSubState<Stereonet2DView, SetVersusSet> setVersusSetSubState;
        readonly SettableSubState<Stereonet2DView, KinematicAnalysisSettings> kinematicAnalysisSettingsSubState;
        readonly SettableSubState<Stereonet2DView, StereonetOverlaySettings> stereonetOverlaySettingsSubState;

        // Stereonet3D Sub States
        readonly SettableSubState<Stereonet3DView, bool> userPlanesIsVisibleSubState_3D;
        /// <summary>
        /// This group repeats much of the Stereonet2D group with a _3D suffix. It has no
        /// projection-mode, kinematic-analysis, critical-vector-highlight or drawing-tool fields,
        /// so code written for Stereonet2D cannot assume a 3D counterpart exists for every field.
        /// </summary>
        readonly SettableSubState<Stereonet3DView, bool> poleIsVisibleSubState_3D;
        readonly SettableSubState<Stereonet3DView, bool> setWindowIsVisibleSubState_3D;
        readonly SettableSubState<Stereonet3DView, bool> meanSetPlaneIsVisibleSubState_3D;
        readonly SettableSubState<Stereonet3DView, bool> traverseIsVisibleSubState_3D;
        readonly SettableSubState<Stereonet3DView, bool> intersectionIsVisibleSubState_3D;
        /// <summary>
        /// The 3D group has its own pair of GlobalPlaneEntityVisibility fields, separate from the
        /// Stereonet2D pair.
        /// </summary>
        readonly SettableSubState<Stereonet3DView, DipsAPI.GlobalPlaneEntityVisibility> globalMeanPlaneEntityVisibilitySubState_3D;
        readonly SettableSubState<Stereonet3DView, DipsAPI.GlobalPlaneEntityVisibility> globalBestFitPlaneEntityVisibilitySubState_3D;
        readonly SettableSubState<Stereonet3DView, bool> foldWindowIsVisibleSubState_3D;
        readonly SettableSubState<Stereonet3DView, bool> bestFitFoldPlaneIsVisibleSubState_3D;
        readonly SettableSubState<Stereonet3DView, bool> showLegendSubState_3D;
        readonly SettableSubState<Stereonet3DView, bool> isWeightedSubState_3D;
        readonly SettableSubState<Stereonet3DView, PoleEntityOptions> poleOptionsSubState_3D;
        readonly SettableSubState<Stereonet3DView, DipsAPI.eVectorMode> vectorModeSubState_3D;
        /// <summary>
        /// The same three-family contour layout as in Stereonet2D: two VectorDensityContourSettings
        /// slots plus a QuantitativeContourSettings slot, with matching ContourOptions slots below.
        /// </summary>
        readonly SettableSubState<Stereonet3DView, VectorDensityContourSettings> poleVectorDensityContourSettingsSubState_3D;
        readonly SettableSubState<Stereonet3DView, VectorDensityContourSettings> intersectionVectorDensityContourSettingsSubState_3D;
        readonly SettableSubState<Stereonet3DView, QuantitativeContourSettings> quantitativeContourSettingsSubState_3D;
        readonly SettableSubState<Stereonet3DView, eContourType> contourTypeSubState_3D;
        readonly SettableSubState<Stereonet3DView, ContourOptions> poleVectorDensityContourOptionsSubState_3D;
        readonly SettableSubState<Stereonet3DView, ContourOptions> intersectionVectorDensityContourOptionsSubState_3D;
        readonly SettableSubState<Stereonet3DView, ContourOptions> quantitativeContourOptionsSubState_3D;
        readonly SettableSubState<Stereonet3DView, bool> contourIsVisibleSubState_3D;
        readonly SettableSubState<Stereonet3DView, SymbolicSettings> symbolicSettingsSubState_3D;
        readonly SettableSubState<Stereonet3DView, eIntersectionType> intersectionTypeSubState_3D;
        readonly SettableSubState<Stereonet3DView, SetVersusSet> setVersusSetSubState_3D;
        readonly SettableSubState<Stereonet3DView, StereonetOverlaySettings> stereonetOverlaySettingsSubState_3D;
        readonly SettableSubState<Stereonet3DView, bool> stereonetOverlayIsVisibleSubState_3D;

        // Rosette Sub States
        readonly SettableSubState<RosetteView, bool> userPlanesIsVisibleSubState_Rosette;
        /// <summary>
        /// Rosette keeps its own StereonetProjectionMode slot and a subset of the Stereonet2D
        /// drawing tools: text, arrow, line, polyline, polygon, rectangle, ellipse and trend line.
        /// It has no cone, pitch-grid, measure-angle or intersection-calculator tool flags.
        /// </summary>
        readonly SettableSubState<RosetteView, RosetteSettings> rosetteSettingsSubState;
        readonly SettableSubState<RosetteView, StereonetProjectionMode> projectionModeSubState_Rosette;
        readonly SettableSubState<RosetteView, bool> toolsIsVisibleSubState_Rosette;
        readonly SettableSubState<RosetteView, bool> textToolIsVisibleSubState_Rosette;
        readonly SettableSubState<RosetteView, bool> arrowToolIsVisibleSubState_Rosette;
        readonly SettableSubState<RosetteView, bool> lineToolIsVisibleSubState_Rosette;
        readonly SettableSubState<RosetteView, bool> polylineToolIsVisibleSubState_Rosette;
        readonly SettableSubState<RosetteView, bool> polygonToolIsVisibleSubState_Rosette;
        readonly SettableSubState<RosetteView, bool> rectangleToolIsVisibleSubState_Rosette;
        readonly SettableSubState<RosetteView, bool> ellipseToolIsVisibleSubState_Rosette;
        readonly SettableSubState<RosetteView, bool> trendLineToolIsVisibleSubState_Rosette;
        readonly SettableSubState<RosetteView, bool> showLegendSubState_Rosette;

        // QualitativeQuantitative Sub States
        readonly SettableSubState<QualitativeQuantitativeChartView, QualitativeQuantitativeAnalysisSettings> qualQuantSettingsSubState;
        readonly SettableSubState<QualitativeQuantitativeChartView, eQualitativeQuantitativeChartType> qualQuantChartTypeSubState;

        // JointSpacing Sub States
        readonly SettableSubState<JointSpacingChartView, JointSpacingAnalysisSettings> jointSpacingSettingsSubState;

        // JointFrequency Sub States
        readonly SettableSubState<JointFrequencyChartView, JointFrequencyAnalysisSettings> jointFrequencySettingsSubState;

        // RQDAnalysis Sub States
        readonly SettableSubState<RQDAnalysisChartView, RQDAnalysisSettings> rqdSettingsSubState;

        // Histogram Sub States
        readonly SettableSubState<HistogramChartView, HistogramPlotSettings> histogramSettingsSubState;

        // Cumulative Sub States
        readonly SettableSubState<CumulativeChartView, CumulativePlotSettings> cumulativeSettingsSubState;

        // Scatter Sub States
        readonly SettableSubState<ScatterChartView, ScatterPlotSettings> scatterSettingsSubState;

        // KinematicSensitivity Sub States
        readonly SettableSubState<KinematicSensitivityChartView, KinematicSensitivitySettings> kinematicSensitivitySettingsSubState;

        #endregion
        /// <summary>
        /// This is the only accessor declared here. It is get-only and returns the same readonly
        /// toTrack reference on every call, so callers can read the tracked project but cannot
        /// replace it through this property.
        /// </summary>
        public DipsProject.Project Project => toTrack;
    }
}
