/*
 * Answers scripting requests for default settings objects by reading them from the active
 * project's default data factory, with one typed request per settings kind. Each request method
 * funnels into one generic helper. That helper runs the factory read on the captured
 * synchronization context through a blocking Send, and the caller then wraps the value in an
 * already completed task. The active project is looked up afresh through the workspace on every
 * call, so results follow whichever project is open when the request arrives. The kinematic
 * sensitivity request is different: it validates caller-supplied analysis settings and derives its
 * result from them, without touching the project or the captured context.
 */
using System.Threading;
using System.Threading.Tasks;
using AppAPI;
using DipsAPI;
using DipsProject.Validators;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Keeps no per-request state beyond the two constructor arguments, and every read of project
    /// data goes through GetDefault and therefore through the captured context.
    /// </summary>
    public class DefaultProviderService : IDefaultProviderServices
    {
        /// <summary>
        /// The workspace is asked for its active project on each request, and this reference does
        /// not change after construction.
        /// </summary>
        private readonly LORRAVIA.CommonCode.Workspace ws;
        /// <summary>
        /// Context of the thread that owns the project objects; GetDefault sends every factory read
        /// here. It is assigned only in the constructor.
        /// </summary>
        private SynchronizationContext _mainSyncContext;

        /// <summary>
        /// Both arguments are stored as given. The context should be the one captured on the thread
        /// that owns the workspace, so that Send later runs factory reads there.
        /// </summary>
        public DefaultProviderService(LORRAVIA.CommonCode.Workspace ws, SynchronizationContext mainSyncContext)
        {
            this.ws = ws;
            _mainSyncContext = mainSyncContext;
        }

        /// <summary>
        /// Evaluated on each access rather than cached, so a project switch in the workspace shows
        /// up on the next request. The as-cast yields null when the active project is not a
        /// Project.
        /// </summary>
        private Project? p => ws.ActiveProject as Project;

        /// <summary>
        /// Shared body of every typed request: it reads one default of type T on the main context
        /// and hands it back to the calling thread.
        /// </summary>
        private T? GetDefault<T>()
        {
            // Starts at default(T) and is overwritten inside the delegate; the closure is how the
            // value crosses from the context's thread back to this one.
            T? result = default; 
            // Send is synchronous, so the caller blocks until the delegate has run on the main
            // context, and result is already set when the next statement reads it. With Post the
            // method could return before the assignment and hand back default(T). The null state
            // argument pairs with the discarded lambda parameter.
            _mainSyncContext.Send(_ =>
            {
                // p is read inside the delegate, so the active project is resolved on the main
                // context thread at the same moment its factory is used.
                result = p.DefaultDataFactory.GetDefault<T>();
            }, null);

            // Returns the value as the factory produced it; this method adds no fallback of its
            // own.
            return result;
        }

        /// <summary>
        /// Every GetDefault request below has this shape, and the type argument given to GetDefault
        /// alone selects which default the factory returns. Adding a new settings kind means adding
        /// one more method like this.
        /// </summary>
        public Task<StereonetProjectionMode> GetDefaultStereonetProjectionMode(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            // Task.FromResult returns an already completed task, so the blocking Send happens
            // before this method returns, not when the task is awaited.
            return Task.FromResult(GetDefault<StereonetProjectionMode>());
        }

        public Task<SetStatisticsSettings> GetDefaultSetStatisticsSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<SetStatisticsSettings>());
        }

        public Task<SetEntityOptions> GetDefaultSetEntityOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<SetEntityOptions>());
        }

        public Task<FoldEntityOptions> GetDefaultFoldEntityOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<FoldEntityOptions>());
        }

        public Task<UserPlaneEntityOptions> GetDefaultUserPlaneEntityOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<UserPlaneEntityOptions>());
        }

        public Task<KinematicAnalysisDisplayOptions> GetDefaultKinematicAnalysisDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<KinematicAnalysisDisplayOptions>());
        }

        public Task<Stereonet2DDisplayOptions> GetDefaultStereonet2DDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<Stereonet2DDisplayOptions>());
        }

        public Task<Stereonet3DDisplayOptions> GetDefaultStereonet3DDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<Stereonet3DDisplayOptions>());
        }

        public Task<RockMassDisplayOptions> GetDefaultRockMassDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<RockMassDisplayOptions>());
        }

        public Task<GeneralSymbolDisplayOptions> GetDefaultGeneralSymbolDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<GeneralSymbolDisplayOptions>());
        }

        public Task<EntityColorOptions> GetDefaultEntityColorOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<EntityColorOptions>());
        }

        public Task<RosettePlotDisplayOptions> GetDefaultRosettePlotDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<RosettePlotDisplayOptions>());
        }

        public Task<JointSpacingAnalysisSettings> GetDefaultJointSpacingAnalysisSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<JointSpacingAnalysisSettings>());
        }

        public Task<JointFrequencyAnalysisSettings> GetDefaultJointFrequencyAnalysisSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<JointFrequencyAnalysisSettings>());
        }

        public Task<RQDAnalysisSettings> GetDefaultRQDAnalysisSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<RQDAnalysisSettings>());
        }

        public Task<CumulativePlotSettings> GetDefaultCumulativePlotSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<CumulativePlotSettings>());
        }

        public Task<HistogramPlotSettings> GetDefaultHistogramPlotSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<HistogramPlotSettings>());
        }

        public Task<ScatterPlotSettings> GetDefaultScatterPlotSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<ScatterPlotSettings>());
        }

        public Task<ContourOptions> GetDefaultContourOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<ContourOptions>());
        }

        public Task<VectorDensityContourSettings> GetDefaultVectorDensityContourSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<VectorDensityContourSettings>());
        }

        public Task<QuantitativeContourSettings> GetDefaultQuantitativeContourSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<QuantitativeContourSettings>());
        }

        public Task<IntersectionOptions> GetDefaultIntersectionOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<IntersectionOptions>());
        }

        public Task<KinematicAnalysisSettings> GetDefaultKinematicAnalysisSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<KinematicAnalysisSettings>());
        }

        public Task<QualitativeQuantitativeAnalysisSettings> GetDefaultQualitativeQuantitativeAnalysisSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<QualitativeQuantitativeAnalysisSettings>());
        }

        public Task<SymbolicSettings> GetDefaultSymbolicSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<SymbolicSettings>());
        }

        public Task<RosetteSettings> GetDefaultRosetteSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<RosetteSettings>());
        }

        public Task<FontOptions> GetDefaultFontOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<FontOptions>());
        }

        public Task<OrientationDataSet> GetDefaultOrientationDataSet(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<OrientationDataSet>());
        }

        /// <summary>
        /// The tool entity requests from here on differ only in the entity info type they ask the
        /// factory for. Each one is a separate blocking round trip to the main context.
        /// </summary>
        public Task<TextToolEntityInfo> GetDefaultTextToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<TextToolEntityInfo>());
        }

        public Task<LineToolEntityInfo> GetDefaultLineToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<LineToolEntityInfo>());
        }

        public Task<ArrowToolEntityInfo> GetDefaultArrowToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<ArrowToolEntityInfo>());
        }

        public Task<PolylineToolEntityInfo> GetDefaultPolylineToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<PolylineToolEntityInfo>());
        }

        public Task<PolygonToolEntityInfo> GetDefaultPolygonToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<PolygonToolEntityInfo>());
        }

        public Task<RectangleToolEntityInfo> GetDefaultRectangleToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<RectangleToolEntityInfo>());
        }

        public Task<EllipseToolEntityInfo> GetDefaultEllipseToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<EllipseToolEntityInfo>());
        }

        public Task<ConeToolEntityInfo> GetDefaultConeToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<ConeToolEntityInfo>());
        }

        public Task<TrendLineToolEntityInfo> GetDefaultTrendLineToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<TrendLineToolEntityInfo>());
        }

        public Task<PitchGridToolEntityInfo> GetDefaultPitchGridToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<PitchGridToolEntityInfo>());
        }

        public Task<MeasureAngleToolEntityInfo> GetDefaultMeasureAngleToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<MeasureAngleToolEntityInfo>());
        }

        public Task<LineIntersectionCalculatorToolEntityInfo> GetDefaultLineIntersectionCalculatorToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<LineIntersectionCalculatorToolEntityInfo>());
        }

        public Task<PlaneIntersectionCalculatorToolEntityInfo> GetDefaultPlaneIntersectionCalculatorToolEntityInfo(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<PlaneIntersectionCalculatorToolEntityInfo>());
        }

        public Task<TraverseEntityOptions> GetDefaultTraverseEntityOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<TraverseEntityOptions>());
        }

        public Task<SyntheticJointsSettings> GetDefaultSyntheticJointsSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<SyntheticJointsSettings>());
        }

        /// <summary>
        /// The summary, view and project settings requests use the same factory path as the option
        /// types, so they also come from the project that is active at call time.
        /// </summary>
        public Task<ProjectSummary> GetDefaultProjectSummary(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<ProjectSummary>());
        }

        public Task<Stereonet2DView> GetDefaultStereonet2DView(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<Stereonet2DView>());
        }

        public Task<Stereonet3DView> GetDefaultStereonet3DView(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<Stereonet3DView>());
        }

        public Task<RosetteView> GetDefaultRosetteView(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<RosetteView>());
        }

        public Task<RotateDataSettings> GetDefaultRotateDataSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<RotateDataSettings>());
        }

        public Task<ProjectSettings> GetDefaultProjectSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<ProjectSettings>());
        }

        public Task<WeightingSettings> GetDefaultWeightingSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<WeightingSettings>());
        }

        public Task<ManualClusterAnalysisSettings> GetDefaultManualClusterAnalysisSettings(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<ManualClusterAnalysisSettings>());
        }

        public Task<Stereonet2DPresetOptions> GetDefaultStereonet2DPresetOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<Stereonet2DPresetOptions>());
        }

        public Task<Stereonet3DPresetOptions> GetDefaultStereonet3DPresetOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<Stereonet3DPresetOptions>());
        }

        public Task<RosettePresetOptions> GetDefaultRosettePresetOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<RosettePresetOptions>());
        }

        public Task<DisplayOptions> GetDefaultDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(GetDefault<DisplayOptions>());
        }

        /// <summary>
        /// Unlike the requests above, this builds its result from the caller's
        /// KinematicAnalysisSettings in Input1 and never reads the project. It therefore runs
        /// entirely on the calling thread and does not go through the main context.
        /// </summary>
        public Task<ValidatableResult<KinematicSensitivitySettings>> GetDefaultKinematicSensitivitySettings(ProtoMemberFunction<ProtoReference<ProjStub>, KinematicAnalysisSettings> input)
        {
            // Validation runs first, so the helper only ever receives settings that passed
            // KinematicAnalysisSettingsValidator; the shared Instance is reused across calls.
            var validationResult = KinematicAnalysisSettingsValidator.Instance.Validate(input.Input1);
            if (!validationResult.IsValid)
            {
                // On failure, the validator's result is converted to a ValidatableResult of the
                // requested type and returned as a completed task, and no sensitivity settings are
                // computed.
                return Task.FromResult(validationResult.ToValidatableResult<KinematicSensitivitySettings>());
            }

            // Valid input goes to the helper with fixed arguments: all pole intersections as the
            // intersection type, a freshly constructed SetVersusSet, and 5.0. The outcome is
            // wrapped with ValidResult, so callers read success and failure through the same
            // result type.
            return Task.FromResult(ValidatableResult<KinematicSensitivitySettings>.ValidResult(KinematicSensitivityHelper.GetKinematicSensitivitySettingsFromKinematicAnalysisSettings(input.Input1, eIntersectionType.AllPoleIntersections, new SetVersusSet(), 5.0)));
        }
    }
}
