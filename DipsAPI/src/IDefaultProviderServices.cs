using System.Threading.Tasks;
using AppAPI;
using ProtoBuf.Grpc.Configuration;

namespace DipsAPI;

/// <summary>
/// The DefaultProviderServices service lets the frontend retrieve structures containing only default values.  
/// This is useful for frontends that need to provide a brand new default structure for the user to begin editing.<p/>
/// 
/// Disclosed methods will include a Default prefix.
/// </summary>
[Service]
public interface IDefaultProviderServices
{
    /// <summary>
    /// Returns the default <see cref="StereonetProjectionMode"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<StereonetProjectionMode> GetDefaultStereonetProjectionMode(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="SetStatisticsSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<SetStatisticsSettings> GetDefaultSetStatisticsSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="SetEntityOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<SetEntityOptions> GetDefaultSetEntityOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="FoldEntityOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<FoldEntityOptions> GetDefaultFoldEntityOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="UserPlaneEntityOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<UserPlaneEntityOptions> GetDefaultUserPlaneEntityOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="KinematicAnalysisDisplayOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<KinematicAnalysisDisplayOptions> GetDefaultKinematicAnalysisDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="Stereonet2DDisplayOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<Stereonet2DDisplayOptions> GetDefaultStereonet2DDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="Stereonet3DDisplayOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<Stereonet3DDisplayOptions> GetDefaultStereonet3DDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="RockMassDisplayOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<RockMassDisplayOptions> GetDefaultRockMassDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="GeneralSymbolDisplayOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<GeneralSymbolDisplayOptions> GetDefaultGeneralSymbolDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="EntityColorOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<EntityColorOptions> GetDefaultEntityColorOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="RosettePlotDisplayOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<RosettePlotDisplayOptions> GetDefaultRosettePlotDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="JointSpacingAnalysisSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<JointSpacingAnalysisSettings> GetDefaultJointSpacingAnalysisSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="JointFrequencyAnalysisSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<JointFrequencyAnalysisSettings> GetDefaultJointFrequencyAnalysisSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="RQDAnalysisSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<RQDAnalysisSettings> GetDefaultRQDAnalysisSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="CumulativePlotSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<CumulativePlotSettings> GetDefaultCumulativePlotSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="HistogramPlotSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<HistogramPlotSettings> GetDefaultHistogramPlotSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="ScatterPlotSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<ScatterPlotSettings> GetDefaultScatterPlotSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="ContourOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<ContourOptions> GetDefaultContourOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="VectorDensityContourSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<VectorDensityContourSettings> GetDefaultVectorDensityContourSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="QuantitativeContourSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<QuantitativeContourSettings> GetDefaultQuantitativeContourSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="IntersectionOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<IntersectionOptions> GetDefaultIntersectionOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="KinematicAnalysisSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<KinematicAnalysisSettings> GetDefaultKinematicAnalysisSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="QualitativeQuantitativeAnalysisSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<QualitativeQuantitativeAnalysisSettings> GetDefaultQualitativeQuantitativeAnalysisSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="SymbolicSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<SymbolicSettings> GetDefaultSymbolicSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="RosetteSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<RosetteSettings> GetDefaultRosetteSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="FontOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<FontOptions> GetDefaultFontOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="OrientationDataSet"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<OrientationDataSet> GetDefaultOrientationDataSet(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="TextToolEntityInfo"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<TextToolEntityInfo> GetDefaultTextToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="LineToolEntityInfo"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<LineToolEntityInfo> GetDefaultLineToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="ArrowToolEntityInfo"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<ArrowToolEntityInfo> GetDefaultArrowToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="PolylineToolEntityInfo"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<PolylineToolEntityInfo> GetDefaultPolylineToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="PolygonToolEntityInfo"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<PolygonToolEntityInfo> GetDefaultPolygonToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="RectangleToolEntityInfo"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<RectangleToolEntityInfo> GetDefaultRectangleToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="EllipseToolEntityInfo"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<EllipseToolEntityInfo> GetDefaultEllipseToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="ConeToolEntityInfo"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<ConeToolEntityInfo> GetDefaultConeToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="TrendLineToolEntityInfo"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<TrendLineToolEntityInfo> GetDefaultTrendLineToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="PitchGridToolEntityInfo"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<PitchGridToolEntityInfo> GetDefaultPitchGridToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="MeasureAngleToolEntityInfo"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<MeasureAngleToolEntityInfo> GetDefaultMeasureAngleToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="LineIntersectionCalculatorToolEntityInfo"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<LineIntersectionCalculatorToolEntityInfo> GetDefaultLineIntersectionCalculatorToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="PlaneIntersectionCalculatorToolEntityInfo"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<PlaneIntersectionCalculatorToolEntityInfo> GetDefaultPlaneIntersectionCalculatorToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="TraverseEntityOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<TraverseEntityOptions> GetDefaultTraverseEntityOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="SyntheticJointsSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<SyntheticJointsSettings> GetDefaultSyntheticJointsSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="ProjectSummary"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<ProjectSummary> GetDefaultProjectSummary(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="Stereonet2DView"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<Stereonet2DView> GetDefaultStereonet2DView(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="Stereonet3DView"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<Stereonet3DView> GetDefaultStereonet3DView(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="RosetteView"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<RosetteView> GetDefaultRosetteView(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="RotateDataSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<RotateDataSettings> GetDefaultRotateDataSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="ProjectSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<ProjectSettings> GetDefaultProjectSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="WeightingSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<WeightingSettings> GetDefaultWeightingSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="ManualClusterAnalysisSettings"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<ManualClusterAnalysisSettings> GetDefaultManualClusterAnalysisSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="Stereonet2DPresetOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<Stereonet2DPresetOptions> GetDefaultStereonet2DPresetOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="Stereonet3DPresetOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<Stereonet3DPresetOptions> GetDefaultStereonet3DPresetOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="RosettePresetOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<RosettePresetOptions> GetDefaultRosettePresetOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="DisplayOptions"/>.
    /// </summary>
    /// <param name="input">The project the default is needed for.</param>
    Task<DisplayOptions> GetDefaultDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

    /// <summary>
    /// Returns the default <see cref="KinematicSensitivitySettings"/> for the given kinematic analysis settings.
    /// </summary>
    /// <param name="input">The project the default is needed for and the <see cref="KinematicAnalysisSettings"/>
    /// to base the sensitivity settings on.</param>
    Task<ValidatableResult<KinematicSensitivitySettings>> GetDefaultKinematicSensitivitySettings(
        ProtoMemberFunction<ProtoReference<ProjStub>, KinematicAnalysisSettings> input);
}
