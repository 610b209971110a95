/*
 * Routes scripting calls for 2D stereonet views through a few private helpers, so that each kind
 * of edit follows one path. Flags and enum settings go through SetFlag or SetOnMain into
 * SetViewValue, which records one undoable step on the view. Settings objects go through
 * SetValidated, which validates before taking that same step. Per-entity records and drawing tools
 * go through SetEntity and the tool helpers, which find items by comparing references with Equals.
 * Each write blocks on the main context's Send and passes its outcome out through a local captured
 * by the delegate, so the returned Task is already complete; the project and its managers are
 * looked up again on every call.
 */
using AppAPI;
using DipsAPI;
using DipsProject.ViewModels.EntityViewModels;
using DipsProject.Validators;
using FluentValidation;
using LORRAVIA.CommonCode;
using ValidationError = DipsAPI.ValidationError;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Scripting service for the 2D stereonet views of the active project. A view is created and
    /// closed through the project's Stereonet2DViews set, as the New Stereonet 2D View command and
    /// the document's close do; its settings are written with the same getters, setters and undo
    /// labels as the view manager's sub-states, and its entity visibilities and tools through the
    /// project's Stereonet2DEntityViewManager. Writes run on the main context; lists are read on the
    /// calling thread.
    /// </summary>
    public class Stereonet2DService : IStereonet2DServices
    {
        /// <summary>
        /// Only the workspace is kept; the project is read from it each time through p.
        /// </summary>
        private readonly Workspace ws;
        /// <summary>
        /// Every write in this class is posted through this context with Send, which runs the
        /// delegate and waits for it to finish before the method goes on.
        /// </summary>
        private SynchronizationContext _mainSyncContext;

        public Stereonet2DService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            this.ws = ws;
            _mainSyncContext = mainSyncContext;
        }

        /// <summary>
        /// Resolved on every call, so each request acts on whichever project is active at that
        /// moment.
        /// </summary>
        private Project p => (this.ws.ActiveProject as Project)!;

        #region Views

        /// <summary>
        /// Runs on the calling thread without the main context. The ProjStub input is not read, and
        /// a project with no views gives an empty list.
        /// </summary>
        public Task<List<ProtoReference<Stereonet2DView>>> GetStereonet2DViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(p.Stereonet2DViews.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList());
        }

        public Task<ProtoReference<Stereonet2DView>> CreateStereonet2DView(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            // Assigned inside the delegate; Send returns only after the delegate has run, so the
            // value is in place before Task.FromResult reads it.
            ProtoReference<Stereonet2DView>? ret = null;

            // The view is built from the project's defaults, as the New Stereonet 2D View command
            // builds it; appending it opens its document through the project's view manager.
            _mainSyncContext.Send(_ =>
            {
                // The reference is created around the default view, and that same reference is
                // appended and returned, so the caller can use it for later calls on the new view.
                ret = ProtoReference<Stereonet2DView>.Create(p.DefaultDataFactory.GetDefault<Stereonet2DView>());
                p.Stereonet2DViews.Append(ret).Do();
            }, null);

            return Task.FromResult(ret!);
        }

        /// <summary>
        /// Removing the view from the project's set closes its document, as closing its tab does.
        /// An unknown or already closed view does nothing.
        /// </summary>
        public Task CloseStereonet2DView(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input)
        {
            _mainSyncContext.Send(_ =>
            {
                // FindView returns null for an unknown reference, and the null-conditional
                // operator then skips both RemoveSelf and Do.
                FindView(input.This)?.RemoveSelf().Do();
            }, null);

            return Task.CompletedTask;
        }

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input)
        {
            // Read on the calling thread. An unknown view gives a completed task whose result is
            // null, the same as a view with no filter set.
            return Task.FromResult(FindView(input.This)?.GetValueRaw().ActiveFilter!);
        }

        /// <summary>
        /// Only a filter of the project is set; a reference that names none of its filters
        /// leaves the view unchanged.
        /// </summary>
        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<Stereonet2DView>, ProtoReference<DataFilter>> input)
        {
            _mainSyncContext.Send(_ =>
            {
                // The caller's reference is checked against the project's filter list, and the
                // project's own reference is stored, not the caller's object. A reference equal to
                // no filter leaves filter null, and nothing is written.
                var filter = p.dataFilterManager.DataFilters.GetAllTrackedStates.FirstOrDefault(x => x.GetProtoReference().Equals(input.Input1));
                if (filter != null)
                {
                    // The false that SetViewValue returns for an unknown view is dropped, so a
                    // missing view is not reported back to the caller.
                    SetViewValue(input.This, "Stereonet2D Active Filter", x => x.ActiveFilter, (x, v) => x.ActiveFilter = v, filter.GetProtoReference());
                }
            }, null);

            return Task.CompletedTask;
        }

        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input)
        {
            _mainSyncContext.Send(_ =>
            {
                // Uses the same undo label as SetActiveDataFilter, so setting and clearing the
                // filter appear under one name in the undo history; null is the value that means
                // no filter.
                SetViewValue<ProtoReference<DataFilter>>(input.This, "Stereonet2D Active Filter", x => x.ActiveFilter, (x, v) => x.ActiveFilter = v, null!);
            }, null);

            return Task.CompletedTask;
        }

        #endregion

        #region Visibility of entities and groups

        /// <summary>
        /// Each flag setter hands SetFlag an undo label, a getter and a setter for one boolean. For
        /// example, SetPoleEntityVisibility with false goes SetFlag, then SetOnMain, then
        /// SetViewValue, and records one step named "Poles Visible". An unknown view changes
        /// nothing and returns no error.
        /// </summary>
        public Task SetPoleEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Poles Visible", x => x.PresetOptions.PoleEntityVisibility.IsVisible, (x, v) => x.PresetOptions.PoleEntityVisibility.IsVisible = v);
        public Task SetIntersectionEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Intersections Visible", x => x.PresetOptions.IntersectionEntityVisibility.IsVisible, (x, v) => x.PresetOptions.IntersectionEntityVisibility.IsVisible = v);
        public Task SetContourEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Contours Visible", x => x.PresetOptions.ContourEntityVisibility.IsVisible, (x, v) => x.PresetOptions.ContourEntityVisibility.IsVisible = v);
        public Task SetKinematicAnalysisEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Kinematic Analysis Visible", x => x.PresetOptions.KinematicAnalysisEntityVisibility.IsVisible, (x, v) => x.PresetOptions.KinematicAnalysisEntityVisibility.IsVisible = v);
        public Task SetGlobalMeanPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Global Mean Plane Visible", x => x.PresetOptions.GlobalMeanPlaneEntityVisibility.IsVisible, (x, v) => x.PresetOptions.GlobalMeanPlaneEntityVisibility.IsVisible = v);
        public Task SetGlobalBestFitPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Global Best Fit Plane Visible", x => x.PresetOptions.GlobalBestFitPlaneEntityVisibility.IsVisible, (x, v) => x.PresetOptions.GlobalBestFitPlaneEntityVisibility.IsVisible = v);
        public Task SetStereonetOverlayEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Stereonet Overlay Visible", x => x.PresetOptions.StereonetOverlayEntityVisibility.IsVisible, (x, v) => x.PresetOptions.StereonetOverlayEntityVisibility.IsVisible = v);
        /// <summary>
        /// From here, the group flags are booleans held directly on PresetOptions, whereas the
        /// entity flags above are the IsVisible of an entity visibility object.
        /// </summary>
        public Task SetSetWindowEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Set Windows Visible", x => x.PresetOptions.SetWindowEntityGroupVisibility, (x, v) => x.PresetOptions.SetWindowEntityGroupVisibility = v);
        public Task SetMeanSetPlaneEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Mean Set Planes Visible", x => x.PresetOptions.MeanSetPlaneEntityGroupVisibility, (x, v) => x.PresetOptions.MeanSetPlaneEntityGroupVisibility = v);
        public Task SetUserPlaneEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "User Planes Visible", x => x.PresetOptions.UserPlaneEntityGroupVisibility, (x, v) => x.PresetOptions.UserPlaneEntityGroupVisibility = v);
        public Task SetTraverseEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Traverses Visible", x => x.PresetOptions.TraverseEntityGroupVisibility, (x, v) => x.PresetOptions.TraverseEntityGroupVisibility = v);
        public Task SetFoldWindowEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Fold Windows Visible", x => x.PresetOptions.FoldWindowEntityGroupVisibility, (x, v) => x.PresetOptions.FoldWindowEntityGroupVisibility = v);
        /// <summary>
        /// This setter writes FoldEntityGroupVisibility under the undo label "Fold Analysis
        /// Visible", not under a label taken from its method name.
        /// </summary>
        public Task SetBestFitFoldPlaneEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Fold Analysis Visible", x => x.PresetOptions.FoldEntityGroupVisibility, (x, v) => x.PresetOptions.FoldEntityGroupVisibility = v);
        public Task SetToolsEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Tools Visible", x => x.PresetOptions.ToolsEntityGroupVisibility, (x, v) => x.PresetOptions.ToolsEntityGroupVisibility = v);
        public Task SetTextToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Text Tools Visible", x => x.PresetOptions.TextToolEntityGroupVisibility, (x, v) => x.PresetOptions.TextToolEntityGroupVisibility = v);
        public Task SetArrowToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Arrow Tools Visible", x => x.PresetOptions.ArrowToolEntityGroupVisibility, (x, v) => x.PresetOptions.ArrowToolEntityGroupVisibility = v);
        public Task SetLineToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Line Tools Visible", x => x.PresetOptions.LineToolEntityGroupVisibility, (x, v) => x.PresetOptions.LineToolEntityGroupVisibility = v);
        public Task SetPolylineToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Polyline Tools Visible", x => x.PresetOptions.PolylineToolEntityGroupVisibility, (x, v) => x.PresetOptions.PolylineToolEntityGroupVisibility = v);
        public Task SetPolygonToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Polygon Tools Visible", x => x.PresetOptions.PolygonToolEntityGroupVisibility, (x, v) => x.PresetOptions.PolygonToolEntityGroupVisibility = v);
        public Task SetRectangleToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Rectangle Tools Visible", x => x.PresetOptions.RectangleToolEntityGroupVisibility, (x, v) => x.PresetOptions.RectangleToolEntityGroupVisibility = v);
        public Task SetEllipseToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Ellipse Tools Visible", x => x.PresetOptions.EllipseToolEntityGroupVisibility, (x, v) => x.PresetOptions.EllipseToolEntityGroupVisibility = v);
        public Task SetConeToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Cone Tools Visible", x => x.PresetOptions.ConeToolEntityGroupVisibility, (x, v) => x.PresetOptions.ConeToolEntityGroupVisibility = v);
        public Task SetTrendLineToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Trend Line Tools Visible", x => x.PresetOptions.TrendLineToolEntityGroupVisibility, (x, v) => x.PresetOptions.TrendLineToolEntityGroupVisibility = v);
        public Task SetPitchGridToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Pitch Grid Tools Visible", x => x.PresetOptions.PitchGridToolEntityGroupVisibility, (x, v) => x.PresetOptions.PitchGridToolEntityGroupVisibility = v);
        public Task SetMeasureAngleToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Measure Angle Tools Visible", x => x.PresetOptions.MeasureAngleToolEntityGroupVisibility, (x, v) => x.PresetOptions.MeasureAngleToolEntityGroupVisibility = v);
        public Task SetLineIntersectionCalculatorToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Line Intersection Calculator Tools Visible", x => x.PresetOptions.LineIntersectionCalculatorToolEntityGroupVisibility, (x, v) => x.PresetOptions.LineIntersectionCalculatorToolEntityGroupVisibility = v);
        public Task SetPlaneIntersectionCalculatorToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Plane Intersection Calculator Tools Visible", x => x.PresetOptions.PlaneIntersectionCalculatorToolEntityGroupVisibility, (x, v) => x.PresetOptions.PlaneIntersectionCalculatorToolEntityGroupVisibility = v);
        /// <summary>
        /// The legend flag also lives on PresetOptions and is written through the same SetFlag path
        /// as the visibilities.
        /// </summary>
        public Task SetLegendVisibility(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Show Legend", x => x.PresetOptions.ShowLegend, (x, v) => x.PresetOptions.ShowLegend = v);
        /// <summary>
        /// IsWeighted is a property of the view itself, not of PresetOptions, but it follows the
        /// same undoable single-step path.
        /// </summary>
        public Task SetIsWeighted(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input) => SetFlag(input, "Weighted", x => x.IsWeighted, (x, v) => x.IsWeighted = v);

        #endregion

        #region Settings and options

        /// <summary>
        /// A null validator skips validation, so any PoleEntityOptions value replaces the stored
        /// one, and only a missing view can make the result invalid.
        /// </summary>
        public Task<ValidatableResult> SetPoleEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, PoleEntityOptions> input) =>
            SetValidated(input, null, "Pole Options", x => x.PresetOptions.PoleEntityVisibility.Options, (x, v) => x.PresetOptions.PoleEntityVisibility.Options = v);

        public Task<ValidatableResult> SetSymbolicSettings(ProtoMemberFunction<ProtoReference<Stereonet2DView>, SymbolicSettings> input) =>
            SetValidated(input, SymbolicSettingsValidator.Instance, "Symbolic Settings", x => x.SymbolicSettings, (x, v) => x.SymbolicSettings = v);

        /// <summary>
        /// The getter and setter reach through IntersectionOptions with the null-forgiving
        /// operator, so they assume the view already holds an IntersectionOptions object.
        /// </summary>
        public Task<ValidatableResult> SetIntersectionEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, IntersectionOptions> input) =>
            SetValidated(input, IntersectionOptionsValidator.Instance, "Intersection Options", x => x.PresetOptions.IntersectionEntityVisibility.IntersectionOptions!, (x, v) => x.PresetOptions.IntersectionEntityVisibility.IntersectionOptions = v);

        /// <summary>
        /// Changes a single field inside IntersectionOptions, with no validation. It returns a
        /// plain Task, so an unknown view gives the caller no error.
        /// </summary>
        public Task SetIntersectionType(ProtoMemberFunction<ProtoReference<Stereonet2DView>, eIntersectionType> input) =>
            SetOnMain(input.This, "Intersection Type", x => x.PresetOptions.IntersectionEntityVisibility.IntersectionOptions!.IntersectionType, (x, v) => x.PresetOptions.IntersectionEntityVisibility.IntersectionOptions!.IntersectionType = v, input.Input1);

        /// <summary>
        /// Replaces only the SetVersusSet part of IntersectionOptions, without validation; the
        /// other intersection options stay as they are.
        /// </summary>
        public Task<ValidatableResult> SetSetVersusSet(ProtoMemberFunction<ProtoReference<Stereonet2DView>, SetVersusSet> input) =>
            SetValidated(input, null, "Set vs. Set", x => x.PresetOptions.IntersectionEntityVisibility.IntersectionOptions!.SetVersusSet!, (x, v) => x.PresetOptions.IntersectionEntityVisibility.IntersectionOptions!.SetVersusSet = v);

        /// <summary>
        /// Replaces the whole ContourEntityVisibility object. That includes its IsVisible,
        /// ContourType and all three contour option sets, which are the same values that the
        /// narrower setters in this region write one at a time.
        /// </summary>
        public Task<ValidatableResult> SetContourEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, ContourEntityVisibility> input) =>
            SetValidated(input, null, "Contour Options", x => x.PresetOptions.ContourEntityVisibility, (x, v) => x.PresetOptions.ContourEntityVisibility = v);

        /// <summary>
        /// Density contour settings sit on the view itself, while the matching contour options
        /// further down sit inside PresetOptions.ContourEntityVisibility.
        /// </summary>
        public Task<ValidatableResult> SetPoleVectorDensityContourSettings(ProtoMemberFunction<ProtoReference<Stereonet2DView>, VectorDensityContourSettings> input) =>
            SetValidated(input, VectorDensityContourSettingsValidator.Instance, "Pole Vector Density Contour Settings", x => x.PoleVectorDensityContourSettings, (x, v) => x.PoleVectorDensityContourSettings = v);

        public Task<ValidatableResult> SetIntersectionVectorDensityContourSettings(ProtoMemberFunction<ProtoReference<Stereonet2DView>, VectorDensityContourSettings> input) =>
            SetValidated(input, VectorDensityContourSettingsValidator.Instance, "Intersection Vector Density Contour Settings", x => x.IntersectionVectorDensityContourSettings, (x, v) => x.IntersectionVectorDensityContourSettings = v);

        public Task<ValidatableResult> SetQuantitativeContourSettings(ProtoMemberFunction<ProtoReference<Stereonet2DView>, QuantitativeContourSettings> input) =>
            SetValidated(input, QuantitativeContourSettingsValidator.Instance, "Quantitative Contour Settings", x => x.QuantitativeContourSettings, (x, v) => x.QuantitativeContourSettings = v);

        /// <summary>
        /// An enum value written straight to the view, with no validation and no error for an
        /// unknown view.
        /// </summary>
        public Task SetContourType(ProtoMemberFunction<ProtoReference<Stereonet2DView>, eContourType> input) =>
            SetOnMain(input.This, "Contour Type", x => x.PresetOptions.ContourEntityVisibility.ContourType, (x, v) => x.PresetOptions.ContourEntityVisibility.ContourType = v, input.Input1);

        /// <summary>
        /// Each of the three contour option setters checks its input with ContourOptionsValidator
        /// and then replaces one options object inside ContourEntityVisibility.
        /// </summary>
        public Task<ValidatableResult> SetPoleVectorContourOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, ContourOptions> input) =>
            SetValidated(input, ContourOptionsValidator.Instance, "Pole Vector Density Contour Options", x => x.PresetOptions.ContourEntityVisibility.PoleVectorDensityContourOptions, (x, v) => x.PresetOptions.ContourEntityVisibility.PoleVectorDensityContourOptions = v);

        public Task<ValidatableResult> SetIntersectionVectorContourOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, ContourOptions> input) =>
            SetValidated(input, ContourOptionsValidator.Instance, "Intersection Vector Density Contour Options", x => x.PresetOptions.ContourEntityVisibility.IntersectionVectorDensityContourOptions, (x, v) => x.PresetOptions.ContourEntityVisibility.IntersectionVectorDensityContourOptions = v);

        public Task<ValidatableResult> SetQuantitativeContourOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, ContourOptions> input) =>
            SetValidated(input, ContourOptionsValidator.Instance, "Quantitative Contour Options", x => x.PresetOptions.ContourEntityVisibility.QuantitativeContourOptions, (x, v) => x.PresetOptions.ContourEntityVisibility.QuantitativeContourOptions = v);

        /// <summary>
        /// Replaces the whole kinematic analysis visibility object, its IsVisible flag included,
        /// without validation.
        /// </summary>
        public Task<ValidatableResult> SetKinematicAnalysisEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, KinematicAnalysisEntityVisibility> input) =>
            SetValidated(input, null, "Kinematic Analysis Options", x => x.PresetOptions.KinematicAnalysisEntityVisibility, (x, v) => x.PresetOptions.KinematicAnalysisEntityVisibility = v);

        public Task<ValidatableResult> SetKinematicAnalysisSettings(ProtoMemberFunction<ProtoReference<Stereonet2DView>, KinematicAnalysisSettings> input) =>
            SetValidated(input, KinematicAnalysisSettingsValidator.Instance, "Kinematic Analysis Settings", x => x.KinematicAnalysisSettings, (x, v) => x.KinematicAnalysisSettings = v);

        /// <summary>
        /// The undo label is the same one the matching visibility flag uses, so both kinds of
        /// change show under "Global Mean Plane Visible".
        /// </summary>
        public Task<ValidatableResult> SetGlobalMeanPlaneEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, GlobalPlaneEntityVisibility> input) =>
            SetValidated(input, null, "Global Mean Plane Visible", x => x.PresetOptions.GlobalMeanPlaneEntityVisibility, (x, v) => x.PresetOptions.GlobalMeanPlaneEntityVisibility = v);

        /// <summary>
        /// As with the mean plane, the options and the visibility flag share the undo label "Global
        /// Best Fit Plane Visible".
        /// </summary>
        public Task<ValidatableResult> SetGlobalBestFitPlaneEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, GlobalPlaneEntityVisibility> input) =>
            SetValidated(input, null, "Global Best Fit Plane Visible", x => x.PresetOptions.GlobalBestFitPlaneEntityVisibility, (x, v) => x.PresetOptions.GlobalBestFitPlaneEntityVisibility = v);

        public Task<ValidatableResult> SetStereonetOverlayEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet2DView>, StereonetOverlayEntityVisibility> input) =>
            SetValidated(input, null, "Stereonet Overlay Options", x => x.PresetOptions.StereonetOverlayEntityVisibility, (x, v) => x.PresetOptions.StereonetOverlayEntityVisibility = v);

        /// <summary>
        /// Vector mode and projection mode are enums on the view itself, written without validation
        /// through SetOnMain.
        /// </summary>
        public Task SetVectorMode(ProtoMemberFunction<ProtoReference<Stereonet2DView>, eVectorMode> input) =>
            SetOnMain(input.This, "Vector Mode", x => x.VectorMode, (x, v) => x.VectorMode = v, input.Input1);

        public Task SetProjectionMode(ProtoMemberFunction<ProtoReference<Stereonet2DView>, StereonetProjectionMode> input) =>
            SetOnMain(input.This, "Projection Mode", x => x.ProjectionMode, (x, v) => x.ProjectionMode = v, input.Input1);

        #endregion

        #region Entities of the view

        /// <summary>
        /// Resolved through p on each access, so it follows the active project in the same way p
        /// does.
        /// </summary>
        private Stereonet2DEntityViewManager evm => p.stereonet2DEntityViewManager;

        /// <summary>
        /// The entity lists are read on the calling thread; the helper's GetAllTrackedStatesForView
        /// picks out the records for the given view, and each record is returned as its reference.
        /// </summary>
        public Task<List<ProtoReference<SetWindowEntityVisibility>>> GetSetWindowEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => EntityList(evm.Stereonet2DViewSetWindowEntityVisibilities, input.This);
        public Task<List<ProtoReference<SetEntityVisibility>>> GetMeanSetPlaneEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => EntityList(evm.Stereonet2DViewMeanSetPlaneEntityVisibilities, input.This);
        public Task<List<ProtoReference<PlaneEntityVisibility>>> GetUserPlaneEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => EntityList(evm.Stereonet2DViewUserPlaneEntityVisibilities, input.This);
        public Task<List<ProtoReference<TraverseEntityVisibility>>> GetTraverseEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => EntityList(evm.Stereonet2DViewTraversesEntityVisibilities, input.This);
        public Task<List<ProtoReference<FoldWindowEntityVisibility>>> GetFoldWindowEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => EntityList(evm.Stereonet2DViewFoldWindowEntityVisibilities, input.This);
        public Task<List<ProtoReference<FoldEntityVisibility>>> GetBestFitFoldPlaneEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => EntityList(evm.Stereonet2DViewFoldEntityVisibilities, input.This);

        /// <summary>
        /// Plain visibility setters pass a null validator, so validation is skipped and only a
        /// missing entity can make the returned result invalid, and these methods return that
        /// result only as a plain Task.
        /// </summary>
        public Task SetStereonet2DSetWindowEntityVisibility(ProtoMemberFunction<ProtoReference<SetWindowEntityVisibility>, bool> input) =>
            SetEntity(evm.Stereonet2DViewSetWindowEntityVisibilities, input.This, null, input.Input1, (x, v) => x.IsVisible = v);
        public Task SetStereonet2DMeanSetPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<SetEntityVisibility>, bool> input) =>
            SetEntity(evm.Stereonet2DViewMeanSetPlaneEntityVisibilities, input.This, null, input.Input1, (x, v) => x.IsVisible = v);
        public Task<ValidatableResult> SetStereonet2DMeanSetPlaneEntityOptions(ProtoMemberFunction<ProtoReference<SetEntityVisibility>, SetEntityOptions> input) =>
            SetEntity(evm.Stereonet2DViewMeanSetPlaneEntityVisibilities, input.This, null, input.Input1, (x, v) => x.Options = v);
        public Task SetStereonet2DUserPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<PlaneEntityVisibility>, bool> input) =>
            SetEntity(evm.Stereonet2DViewUserPlaneEntityVisibilities, input.This, null, input.Input1, (x, v) => x.IsVisible = v);
        /// <summary>
        /// Of the entity option setters, only the user plane options are checked by a validator
        /// before they are written.
        /// </summary>
        public Task<ValidatableResult> SetStereonet2DUserPlaneEntityOptions(ProtoMemberFunction<ProtoReference<PlaneEntityVisibility>, UserPlaneEntityOptions> input) =>
            SetEntity(evm.Stereonet2DViewUserPlaneEntityVisibilities, input.This, UserPlaneEntityOptionsValidator.Instance, input.Input1, (x, v) => x.Options = v);
        public Task SetStereonet2DTraverseEntityVisibility(ProtoMemberFunction<ProtoReference<TraverseEntityVisibility>, bool> input) =>
            SetEntity(evm.Stereonet2DViewTraversesEntityVisibilities, input.This, null, input.Input1, (x, v) => x.IsVisible = v);
        public Task<ValidatableResult> SetStereonet2DTraverseEntityOptions(ProtoMemberFunction<ProtoReference<TraverseEntityVisibility>, TraverseEntityOptions> input) =>
            SetEntity(evm.Stereonet2DViewTraversesEntityVisibilities, input.This, null, input.Input1, (x, v) => x.Options = v);
        public Task SetStereonet2DFoldWindowEntityVisibility(ProtoMemberFunction<ProtoReference<FoldWindowEntityVisibility>, bool> input) =>
            SetEntity(evm.Stereonet2DViewFoldWindowEntityVisibilities, input.This, null, input.Input1, (x, v) => x.IsVisible = v);
        public Task SetStereonet2DFoldEntityVisibility(ProtoMemberFunction<ProtoReference<FoldEntityVisibility>, bool> input) =>
            SetEntity(evm.Stereonet2DViewFoldEntityVisibilities, input.This, null, input.Input1, (x, v) => x.IsVisible = v);
        public Task<ValidatableResult> SetStereonet2DFoldEntityOptions(ProtoMemberFunction<ProtoReference<FoldEntityVisibility>, FoldEntityOptions> input) =>
            SetEntity(evm.Stereonet2DViewFoldEntityVisibilities, input.This, null, input.Input1, (x, v) => x.Options = v);

        #endregion

        #region Tools

        /// <summary>
        /// Each tool kind has five calls built the same way. Add validates, then appends to the
        /// chosen view's set for that kind. Delete, update and visibility search every view for the
        /// tool. The list call reads a single view's set.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<TextToolEntityInfo>>> AddStereonet2DTextTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, TextToolEntityInfo> input) => AddTool(p.stereonet2DEntityViewManager.Stereonet2DViewTextTools, TextToolEntityValidator.Instance, input);
        public Task DeleteStereonet2DTextTool(ProtoMemberFunction<ProtoReference<TextToolEntityInfo>> input) => DeleteTool(p.stereonet2DEntityViewManager.Stereonet2DViewTextTools, input.This);
        public Task<ValidatableResult> UpdateStereonet2DTextTool(ProtoMemberFunction<ProtoReference<TextToolEntityInfo>, TextToolEntityInfo> input) => UpdateTool(p.stereonet2DEntityViewManager.Stereonet2DViewTextTools, TextToolEntityValidator.Instance, input);
        public Task<List<ProtoReference<TextToolEntityInfo>>> GetStereonet2DTextToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => GetToolList(p.stereonet2DEntityViewManager.Stereonet2DViewTextTools, input.This);
        /// <summary>
        /// Visibility changes skip validation and report nothing back; SetToolVisibility changes
        /// IsVisible on the value read from the tool's entry and then stores it.
        /// </summary>
        public Task SetStereonet2DTextToolVisibility(ProtoMemberFunction<ProtoReference<TextToolEntityInfo>, bool> input) => SetToolVisibility(p.stereonet2DEntityViewManager.Stereonet2DViewTextTools, input.This, (x, v) => x.IsVisible = v, input.Input1);
        public Task<ValidatableResult<ProtoReference<ArrowToolEntityInfo>>> AddStereonet2DArrowTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, ArrowToolEntityInfo> input) => AddTool(p.stereonet2DEntityViewManager.Stereonet2DViewArrowTools, ArrowToolEntityValidator.Instance, input);
        public Task DeleteStereonet2DArrowTool(ProtoMemberFunction<ProtoReference<ArrowToolEntityInfo>> input) => DeleteTool(p.stereonet2DEntityViewManager.Stereonet2DViewArrowTools, input.This);
        public Task<ValidatableResult> UpdateStereonet2DArrowTool(ProtoMemberFunction<ProtoReference<ArrowToolEntityInfo>, ArrowToolEntityInfo> input) => UpdateTool(p.stereonet2DEntityViewManager.Stereonet2DViewArrowTools, ArrowToolEntityValidator.Instance, input);
        public Task<List<ProtoReference<ArrowToolEntityInfo>>> GetStereonet2DArrowToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => GetToolList(p.stereonet2DEntityViewManager.Stereonet2DViewArrowTools, input.This);
        public Task SetStereonet2DArrowToolVisibility(ProtoMemberFunction<ProtoReference<ArrowToolEntityInfo>, bool> input) => SetToolVisibility(p.stereonet2DEntityViewManager.Stereonet2DViewArrowTools, input.This, (x, v) => x.IsVisible = v, input.Input1);
        public Task<ValidatableResult<ProtoReference<LineToolEntityInfo>>> AddStereonet2DLineTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, LineToolEntityInfo> input) => AddTool(p.stereonet2DEntityViewManager.Stereonet2DViewLineTools, LineToolEntityValidator.Instance, input);
        public Task DeleteStereonet2DLineTool(ProtoMemberFunction<ProtoReference<LineToolEntityInfo>> input) => DeleteTool(p.stereonet2DEntityViewManager.Stereonet2DViewLineTools, input.This);
        public Task<ValidatableResult> UpdateStereonet2DLineTool(ProtoMemberFunction<ProtoReference<LineToolEntityInfo>, LineToolEntityInfo> input) => UpdateTool(p.stereonet2DEntityViewManager.Stereonet2DViewLineTools, LineToolEntityValidator.Instance, input);
        public Task<List<ProtoReference<LineToolEntityInfo>>> GetStereonet2DLineToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => GetToolList(p.stereonet2DEntityViewManager.Stereonet2DViewLineTools, input.This);
        public Task SetStereonet2DLineToolVisibility(ProtoMemberFunction<ProtoReference<LineToolEntityInfo>, bool> input) => SetToolVisibility(p.stereonet2DEntityViewManager.Stereonet2DViewLineTools, input.This, (x, v) => x.IsVisible = v, input.Input1);
        public Task<ValidatableResult<ProtoReference<PolylineToolEntityInfo>>> AddStereonet2DPolylineTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, PolylineToolEntityInfo> input) => AddTool(p.stereonet2DEntityViewManager.Stereonet2DViewPolylineTools, PolylineToolEntityValidator.Instance, input);
        public Task DeleteStereonet2DPolylineTool(ProtoMemberFunction<ProtoReference<PolylineToolEntityInfo>> input) => DeleteTool(p.stereonet2DEntityViewManager.Stereonet2DViewPolylineTools, input.This);
        public Task<ValidatableResult> UpdateStereonet2DPolylineTool(ProtoMemberFunction<ProtoReference<PolylineToolEntityInfo>, PolylineToolEntityInfo> input) => UpdateTool(p.stereonet2DEntityViewManager.Stereonet2DViewPolylineTools, PolylineToolEntityValidator.Instance, input);
        public Task<List<ProtoReference<PolylineToolEntityInfo>>> GetStereonet2DPolylineToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => GetToolList(p.stereonet2DEntityViewManager.Stereonet2DViewPolylineTools, input.This);
        public Task SetStereonet2DPolylineToolVisibility(ProtoMemberFunction<ProtoReference<PolylineToolEntityInfo>, bool> input) => SetToolVisibility(p.stereonet2DEntityViewManager.Stereonet2DViewPolylineTools, input.This, (x, v) => x.IsVisible = v, input.Input1);
        public Task<ValidatableResult<ProtoReference<PolygonToolEntityInfo>>> AddStereonet2DPolygonTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, PolygonToolEntityInfo> input) => AddTool(p.stereonet2DEntityViewManager.Stereonet2DViewPolygonTools, PolygonToolEntityValidator.Instance, input);
        public Task DeleteStereonet2DPolygonTool(ProtoMemberFunction<ProtoReference<PolygonToolEntityInfo>> input) => DeleteTool(p.stereonet2DEntityViewManager.Stereonet2DViewPolygonTools, input.This);
        public Task<ValidatableResult> UpdateStereonet2DPolygonTool(ProtoMemberFunction<ProtoReference<PolygonToolEntityInfo>, PolygonToolEntityInfo> input) => UpdateTool(p.stereonet2DEntityViewManager.Stereonet2DViewPolygonTools, PolygonToolEntityValidator.Instance, input);
        public Task<List<ProtoReference<PolygonToolEntityInfo>>> GetStereonet2DPolygonToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => GetToolList(p.stereonet2DEntityViewManager.Stereonet2DViewPolygonTools, input.This);
        public Task SetStereonet2DPolygonToolVisibility(ProtoMemberFunction<ProtoReference<PolygonToolEntityInfo>, bool> input) => SetToolVisibility(p.stereonet2DEntityViewManager.Stereonet2DViewPolygonTools, input.This, (x, v) => x.IsVisible = v, input.Input1);
        public Task<ValidatableResult<ProtoReference<RectangleToolEntityInfo>>> AddStereonet2DRectangleTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, RectangleToolEntityInfo> input) => AddTool(p.stereonet2DEntityViewManager.Stereonet2DViewRectangleTools, RectangleToolEntityValidator.Instance, input);
        public Task DeleteStereonet2DRectangleTool(ProtoMemberFunction<ProtoReference<RectangleToolEntityInfo>> input) => DeleteTool(p.stereonet2DEntityViewManager.Stereonet2DViewRectangleTools, input.This);
        public Task<ValidatableResult> UpdateStereonet2DRectangleTool(ProtoMemberFunction<ProtoReference<RectangleToolEntityInfo>, RectangleToolEntityInfo> input) => UpdateTool(p.stereonet2DEntityViewManager.Stereonet2DViewRectangleTools, RectangleToolEntityValidator.Instance, input);
        public Task<List<ProtoReference<RectangleToolEntityInfo>>> GetStereonet2DRectangleToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => GetToolList(p.stereonet2DEntityViewManager.Stereonet2DViewRectangleTools, input.This);
        public Task SetStereonet2DRectangleToolVisibility(ProtoMemberFunction<ProtoReference<RectangleToolEntityInfo>, bool> input) => SetToolVisibility(p.stereonet2DEntityViewManager.Stereonet2DViewRectangleTools, input.This, (x, v) => x.IsVisible = v, input.Input1);
        public Task<ValidatableResult<ProtoReference<EllipseToolEntityInfo>>> AddStereonet2DEllipseTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, EllipseToolEntityInfo> input) => AddTool(p.stereonet2DEntityViewManager.Stereonet2DViewEllipseTools, EllipseToolEntityValidator.Instance, input);
        public Task DeleteStereonet2DEllipseTool(ProtoMemberFunction<ProtoReference<EllipseToolEntityInfo>> input) => DeleteTool(p.stereonet2DEntityViewManager.Stereonet2DViewEllipseTools, input.This);
        public Task<ValidatableResult> UpdateStereonet2DEllipseTool(ProtoMemberFunction<ProtoReference<EllipseToolEntityInfo>, EllipseToolEntityInfo> input) => UpdateTool(p.stereonet2DEntityViewManager.Stereonet2DViewEllipseTools, EllipseToolEntityValidator.Instance, input);
        public Task<List<ProtoReference<EllipseToolEntityInfo>>> GetStereonet2DEllipseToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => GetToolList(p.stereonet2DEntityViewManager.Stereonet2DViewEllipseTools, input.This);
        public Task SetStereonet2DEllipseToolVisibility(ProtoMemberFunction<ProtoReference<EllipseToolEntityInfo>, bool> input) => SetToolVisibility(p.stereonet2DEntityViewManager.Stereonet2DViewEllipseTools, input.This, (x, v) => x.IsVisible = v, input.Input1);
        public Task<ValidatableResult<ProtoReference<ConeToolEntityInfo>>> AddStereonet2DConeTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, ConeToolEntityInfo> input) => AddTool(p.stereonet2DEntityViewManager.Stereonet2DViewConeTools, ConeToolEntityValidator.Instance, input);
        public Task DeleteStereonet2DConeTool(ProtoMemberFunction<ProtoReference<ConeToolEntityInfo>> input) => DeleteTool(p.stereonet2DEntityViewManager.Stereonet2DViewConeTools, input.This);
        public Task<ValidatableResult> UpdateStereonet2DConeTool(ProtoMemberFunction<ProtoReference<ConeToolEntityInfo>, ConeToolEntityInfo> input) => UpdateTool(p.stereonet2DEntityViewManager.Stereonet2DViewConeTools, ConeToolEntityValidator.Instance, input);
        public Task<List<ProtoReference<ConeToolEntityInfo>>> GetStereonet2DConeToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => GetToolList(p.stereonet2DEntityViewManager.Stereonet2DViewConeTools, input.This);
        public Task SetStereonet2DConeToolVisibility(ProtoMemberFunction<ProtoReference<ConeToolEntityInfo>, bool> input) => SetToolVisibility(p.stereonet2DEntityViewManager.Stereonet2DViewConeTools, input.This, (x, v) => x.IsVisible = v, input.Input1);
        public Task<ValidatableResult<ProtoReference<TrendLineToolEntityInfo>>> AddStereonet2DTrendLineTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, TrendLineToolEntityInfo> input) => AddTool(p.stereonet2DEntityViewManager.Stereonet2DViewTrendLineTools, TrendLineToolEntityValidator.Instance, input);
        public Task DeleteStereonet2DTrendLineTool(ProtoMemberFunction<ProtoReference<TrendLineToolEntityInfo>> input) => DeleteTool(p.stereonet2DEntityViewManager.Stereonet2DViewTrendLineTools, input.This);
        public Task<ValidatableResult> UpdateStereonet2DTrendLineTool(ProtoMemberFunction<ProtoReference<TrendLineToolEntityInfo>, TrendLineToolEntityInfo> input) => UpdateTool(p.stereonet2DEntityViewManager.Stereonet2DViewTrendLineTools, TrendLineToolEntityValidator.Instance, input);
        public Task<List<ProtoReference<TrendLineToolEntityInfo>>> GetStereonet2DTrendLineToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => GetToolList(p.stereonet2DEntityViewManager.Stereonet2DViewTrendLineTools, input.This);
        public Task SetStereonet2DTrendLineToolVisibility(ProtoMemberFunction<ProtoReference<TrendLineToolEntityInfo>, bool> input) => SetToolVisibility(p.stereonet2DEntityViewManager.Stereonet2DViewTrendLineTools, input.This, (x, v) => x.IsVisible = v, input.Input1);
        public Task<ValidatableResult<ProtoReference<PitchGridToolEntityInfo>>> AddStereonet2DPitchGridTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, PitchGridToolEntityInfo> input) => AddTool(p.stereonet2DEntityViewManager.Stereonet2DViewPitchGridTools, PitchGridToolEntityValidator.Instance, input);
        public Task DeleteStereonet2DPitchGridTool(ProtoMemberFunction<ProtoReference<PitchGridToolEntityInfo>> input) => DeleteTool(p.stereonet2DEntityViewManager.Stereonet2DViewPitchGridTools, input.This);
        public Task<ValidatableResult> UpdateStereonet2DPitchGridTool(ProtoMemberFunction<ProtoReference<PitchGridToolEntityInfo>, PitchGridToolEntityInfo> input) => UpdateTool(p.stereonet2DEntityViewManager.Stereonet2DViewPitchGridTools, PitchGridToolEntityValidator.Instance, input);
        public Task<List<ProtoReference<PitchGridToolEntityInfo>>> GetStereonet2DPitchGridToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => GetToolList(p.stereonet2DEntityViewManager.Stereonet2DViewPitchGridTools, input.This);
        public Task SetStereonet2DPitchGridToolVisibility(ProtoMemberFunction<ProtoReference<PitchGridToolEntityInfo>, bool> input) => SetToolVisibility(p.stereonet2DEntityViewManager.Stereonet2DViewPitchGridTools, input.This, (x, v) => x.IsVisible = v, input.Input1);
        public Task<ValidatableResult<ProtoReference<MeasureAngleToolEntityInfo>>> AddStereonet2DMeasureAngleTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, MeasureAngleToolEntityInfo> input) => AddTool(p.stereonet2DEntityViewManager.Stereonet2DViewMeasureAngleTools, MeasureAngleToolEntityValidator.Instance, input);
        public Task DeleteStereonet2DMeasureAngleTool(ProtoMemberFunction<ProtoReference<MeasureAngleToolEntityInfo>> input) => DeleteTool(p.stereonet2DEntityViewManager.Stereonet2DViewMeasureAngleTools, input.This);
        public Task<ValidatableResult> UpdateStereonet2DMeasureAngleTool(ProtoMemberFunction<ProtoReference<MeasureAngleToolEntityInfo>, MeasureAngleToolEntityInfo> input) => UpdateTool(p.stereonet2DEntityViewManager.Stereonet2DViewMeasureAngleTools, MeasureAngleToolEntityValidator.Instance, input);
        public Task<List<ProtoReference<MeasureAngleToolEntityInfo>>> GetStereonet2DMeasureAngleToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => GetToolList(p.stereonet2DEntityViewManager.Stereonet2DViewMeasureAngleTools, input.This);
        public Task SetStereonet2DMeasureAngleToolVisibility(ProtoMemberFunction<ProtoReference<MeasureAngleToolEntityInfo>, bool> input) => SetToolVisibility(p.stereonet2DEntityViewManager.Stereonet2DViewMeasureAngleTools, input.This, (x, v) => x.IsVisible = v, input.Input1);
        /// <summary>
        /// The two intersection calculator kinds follow the same five-call pattern, each with its
        /// own validator and its own set in the entity view manager.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<LineIntersectionCalculatorToolEntityInfo>>> AddStereonet2DLineIntersectionCalculatorTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, LineIntersectionCalculatorToolEntityInfo> input) => AddTool(p.stereonet2DEntityViewManager.Stereonet2DViewLineIntersectionCalculatorTools, LineIntersectionCalculatorToolEntityValidator.Instance, input);
        public Task DeleteStereonet2DLineIntersectionCalculatorTool(ProtoMemberFunction<ProtoReference<LineIntersectionCalculatorToolEntityInfo>> input) => DeleteTool(p.stereonet2DEntityViewManager.Stereonet2DViewLineIntersectionCalculatorTools, input.This);
        public Task<ValidatableResult> UpdateStereonet2DLineIntersectionCalculatorTool(ProtoMemberFunction<ProtoReference<LineIntersectionCalculatorToolEntityInfo>, LineIntersectionCalculatorToolEntityInfo> input) => UpdateTool(p.stereonet2DEntityViewManager.Stereonet2DViewLineIntersectionCalculatorTools, LineIntersectionCalculatorToolEntityValidator.Instance, input);
        public Task<List<ProtoReference<LineIntersectionCalculatorToolEntityInfo>>> GetStereonet2DLineIntersectionCalculatorToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => GetToolList(p.stereonet2DEntityViewManager.Stereonet2DViewLineIntersectionCalculatorTools, input.This);
        public Task SetStereonet2DLineIntersectionCalculatorToolVisibility(ProtoMemberFunction<ProtoReference<LineIntersectionCalculatorToolEntityInfo>, bool> input) => SetToolVisibility(p.stereonet2DEntityViewManager.Stereonet2DViewLineIntersectionCalculatorTools, input.This, (x, v) => x.IsVisible = v, input.Input1);
        public Task<ValidatableResult<ProtoReference<PlaneIntersectionCalculatorToolEntityInfo>>> AddStereonet2DPlaneIntersectionCalculatorTool(ProtoMemberFunction<ProtoReference<Stereonet2DView>, PlaneIntersectionCalculatorToolEntityInfo> input) => AddTool(p.stereonet2DEntityViewManager.Stereonet2DViewPlaneIntersectionCalculatorTools, PlaneIntersectionCalculatorToolEntityValidator.Instance, input);
        public Task DeleteStereonet2DPlaneIntersectionCalculatorTool(ProtoMemberFunction<ProtoReference<PlaneIntersectionCalculatorToolEntityInfo>> input) => DeleteTool(p.stereonet2DEntityViewManager.Stereonet2DViewPlaneIntersectionCalculatorTools, input.This);
        public Task<ValidatableResult> UpdateStereonet2DPlaneIntersectionCalculatorTool(ProtoMemberFunction<ProtoReference<PlaneIntersectionCalculatorToolEntityInfo>, PlaneIntersectionCalculatorToolEntityInfo> input) => UpdateTool(p.stereonet2DEntityViewManager.Stereonet2DViewPlaneIntersectionCalculatorTools, PlaneIntersectionCalculatorToolEntityValidator.Instance, input);
        public Task<List<ProtoReference<PlaneIntersectionCalculatorToolEntityInfo>>> GetStereonet2DPlaneIntersectionCalculatorToolList(ProtoMemberFunction<ProtoReference<Stereonet2DView>> input) => GetToolList(p.stereonet2DEntityViewManager.Stereonet2DViewPlaneIntersectionCalculatorTools, input.This);
        public Task SetStereonet2DPlaneIntersectionCalculatorToolVisibility(ProtoMemberFunction<ProtoReference<PlaneIntersectionCalculatorToolEntityInfo>, bool> input) => SetToolVisibility(p.stereonet2DEntityViewManager.Stereonet2DViewPlaneIntersectionCalculatorTools, input.This, (x, v) => x.IsVisible = v, input.Input1);

        #endregion

        #region Helpers

        /// <summary>
        /// Matches by the reference's ID; null when no view of the project has it.
        /// </summary>
        private ITrackableSetItem<Stereonet2DView>? FindView(ProtoReference<Stereonet2DView> viewRef)
        {
            // A linear scan of the project's views that compares references with Equals, so it
            // costs one comparison per open view.
            return p.Stereonet2DViews.GetAllTrackedStates.FirstOrDefault(x => x.GetProtoReference().Equals(viewRef));
        }

        /// <summary>
        /// Builds a result with a single error such as "Tool not found". PropertyName is "This"
        /// because the missing item is always the one the request names in its This field.
        /// </summary>
        private static ValidatableResult NotFound(string what)
        {
            return new ValidatableResult
            {
                Errors = new List<ValidationError> { new ValidationError { ErrorMessage = $"{what} not found", PropertyName = "This" } }
            };
        }

        /// <summary>
        /// Passed to StateTrackedModelHelper as its copy function. Null and value types are
        /// returned as they are; other types are deep-cloned by the ProtoBuf serializer, so the
        /// copy shares no objects with the value it was made from.
        /// </summary>
        private static T Copy<T>(T value) => value is null || typeof(T).IsValueType ? value : ProtoBuf.Serializer.DeepClone(value);

        /// <summary>
        /// Writes one setting of a view as one undoable step named as the view manager names it. The
        /// view is told of the change after both the edit and its undo, so the view manager's
        /// sub-states, and the view model listening to them, follow it. Must run on the main
        /// context; returns false when the view is not found.
        /// </summary>
        private bool SetViewValue<T>(ProtoReference<Stereonet2DView> viewRef, string name, Func<Stereonet2DView, T> get, Action<Stereonet2DView, T> set, T value)
        {
            var view = FindView(viewRef);
            if (view == null)
            {
                return false;
            }

            // Both the getter and the setter call GetValueRaw each time they run, so an undo or
            // redo acts on the view as stored at that moment rather than on an object captured
            // here.
            new StateTrackedModelHelper<T>(name,
                () => get(view.GetValueRaw()),
                v =>
                {
                    set(view.GetValueRaw(), v);
                    view.NotifyValueChanged();
                },
                Copy,
                p.UndoRedoManager).SetState(value).Do();
            return true;
        }

        private Task SetOnMain<T>(ProtoReference<Stereonet2DView> viewRef, string name, Func<Stereonet2DView, T> get, Action<Stereonet2DView, T> set, T value)
        {
            // The bool from SetViewValue is dropped, so callers of SetOnMain and SetFlag do not
            // learn whether the view existed.
            _mainSyncContext.Send(_ => SetViewValue(viewRef, name, get, set, value), null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adapts a setter that takes a bool to SetOnMain by taking the view from This and the new
        /// value from Input1.
        /// </summary>
        private Task SetFlag(ProtoMemberFunction<ProtoReference<Stereonet2DView>, bool> input, string name, Func<Stereonet2DView, bool> get, Action<Stereonet2DView, bool> set) =>
            SetOnMain(input.This, name, get, set, input.Input1);

        /// <summary>
        /// Validation runs first, so rejected input leaves the view unchanged; a missing view gives
        /// a "not found" error on This.
        /// </summary>
        private Task<ValidatableResult> SetValidated<T>(ProtoMemberFunction<ProtoReference<Stereonet2DView>, T> input, IValidator<T>? validator, string name, Func<Stereonet2DView, T> get, Action<Stereonet2DView, T> set)
        {
            ValidatableResult? ret = null;

            _mainSyncContext.Send(_ =>
            {
                // Validation comes before the view lookup, so invalid input aimed at a missing
                // view reports the validation errors, not "not found".
                if (validator != null)
                {
                    var validationResult = validator.Validate(input.Input1);
                    if (!validationResult.IsValid)
                    {
                        // FluentValidation's failures are turned into the API's result type, and
                        // return leaves the delegate before any write is made.
                        ret = validationResult.ToValidatableResult();
                        return;
                    }
                }

                // A missing view is reported as a "Stereonet 2D view not found" error on This; a
                // found view gets a valid result after the undoable step has been applied.
                ret = SetViewValue(input.This, name, get, set, input.Input1) ? ValidatableResult.ValidResult() : NotFound("Stereonet 2D view");
            }, null);

            return Task.FromResult(ret!);
        }

        private Task<List<ProtoReference<TVis>>> EntityList<TEnt, TVis>(ViewEntityStateTrackedSetHelper<Stereonet2DView, TEnt, TVis> helper, ProtoReference<Stereonet2DView> viewRef)
        {
            // Reads on the calling thread; each record the helper returns for the view is mapped
            // to its reference.
            return Task.FromResult(helper.GetAllTrackedStatesForView(viewRef).Select(x => x.GetProtoReference()).ToList());
        }

        /// <summary>
        /// Replaces the entry's visibility record with a copy changed by change, as one undoable
        /// step of the entity view manager.
        /// </summary>
        private Task<ValidatableResult> SetEntity<TEnt, TVis, TVal>(ViewEntityStateTrackedSetHelper<Stereonet2DView, TEnt, TVis> helper, ProtoReference<TVis> entityRef, IValidator<TVal>? validator, TVal value, Action<TVis, TVal> change)
        {
            ValidatableResult? ret = null;

            _mainSyncContext.Send(_ =>
            {
                // As in SetValidated, validation comes first, so invalid input aimed at an unknown
                // entity gives validation errors, not "Entity not found".
                if (validator != null)
                {
                    var validationResult = validator.Validate(value);
                    if (!validationResult.IsValid)
                    {
                        ret = validationResult.ToValidatableResult();
                        return;
                    }
                }

                // The search covers the records of every view, not one view, so an entity
                // reference alone is enough to find its record.
                var state = helper.GetAllTrackedStates().FirstOrDefault(x => x.GetProtoReference().Equals(entityRef));
                if (state == null)
                {
                    ret = NotFound("Entity");
                    return;
                }

                var changed = state.Value;
                // change sets the one property the caller asked for, IsVisible or Options, on the
                // value read from the entry; SetState then stores it as a single undoable step.
                change(changed, value);
                state.SetState(changed).Do();
                ret = ValidatableResult.ValidResult();
            }, null);

            return Task.FromResult(ret!);
        }

        /// <summary>
        /// The tools of one kind on every view; a tool is found in whichever view holds it.
        /// </summary>
        private ITrackableSetItem<T>? FindTool<T>(ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, T> helper, ProtoReference<T> toolRef)
        {
            // Flattens the sets of this tool kind over all views and takes the first match. For
            // example, with two views holding three text tools each, up to six references are
            // compared.
            return p.Stereonet2DViews.GetAllTrackedStates
                .SelectMany(view => helper.GetStateTrackedSet(view).GetAllTrackedStates)
                .FirstOrDefault(x => x.GetProtoReference().Equals(toolRef));
        }

        private Task<ValidatableResult<ProtoReference<T>>> AddTool<T>(ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, T> helper, IValidator<T> validator, ProtoMemberFunction<ProtoReference<Stereonet2DView>, T> input)
        {
            ValidatableResult<ProtoReference<T>>? ret = null;

            _mainSyncContext.Send(_ =>
            {
                // Validation comes before the view lookup, so invalid input aimed at a missing
                // view reports the validation errors.
                var validationResult = validator.Validate(input.Input1);
                if (!validationResult.IsValid)
                {
                    // The failed result carries no reference value, only the converted errors.
                    ret = validationResult.ToValidatableResult<ProtoReference<T>>(null);
                    return;
                }

                var view = FindView(input.This);
                if (view == null)
                {
                    // Only the error list of NotFound is reused, because the generic result type
                    // has its own shape.
                    ret = new ValidatableResult<ProtoReference<T>> { Errors = NotFound("Stereonet 2D view").Errors };
                    return;
                }

                // The reference wraps the caller's tool object; the same reference is appended to
                // the view's set and returned in the valid result.
                var toolRef = ProtoReference<T>.Create(input.Input1);
                helper.GetStateTrackedSet(view).Append(toolRef).Do();
                ret = ValidatableResult<ProtoReference<T>>.ValidResult(toolRef);
            }, null);

            return Task.FromResult(ret!);
        }

        private Task DeleteTool<T>(ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, T> helper, ProtoReference<T> toolRef)
        {
            _mainSyncContext.Send(_ =>
            {
                // An unknown tool reference does nothing and raises no error, as in
                // CloseStereonet2DView.
                FindTool(helper, toolRef)?.RemoveSelf().Do();
            }, null);

            return Task.CompletedTask;
        }

        private Task<ValidatableResult> UpdateTool<T>(ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, T> helper, IValidator<T> validator, ProtoMemberFunction<ProtoReference<T>, T> input)
        {
            ValidatableResult? ret = null;

            _mainSyncContext.Send(_ =>
            {
                // Here the lookup comes before validation, the reverse of AddTool, so an unknown
                // tool reports "Tool not found" even when the input would also fail validation.
                var tool = FindTool(helper, input.This);
                if (tool == null)
                {
                    ret = NotFound("Tool");
                    return;
                }

                var validationResult = validator.Validate(input.Input1);
                if (!validationResult.IsValid)
                {
                    ret = validationResult.ToValidatableResult();
                    return;
                }

                // The caller's object becomes the tool's whole new state in one undoable step;
                // fields it leaves unset are not merged from the old state.
                tool.SetState(input.Input1).Do();
                ret = ValidatableResult.ValidResult();
            }, null);

            return Task.FromResult(ret!);
        }

        private Task<List<ProtoReference<T>>> GetToolList<T>(ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, T> helper, ProtoReference<Stereonet2DView> viewRef)
        {
            // Read on the calling thread; an unknown view gives an empty list rather than an
            // error.
            var view = FindView(viewRef);
            return Task.FromResult(view == null
                ? new List<ProtoReference<T>>()
                : helper.GetStateTrackedSet(view).GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList());
        }

        private Task SetToolVisibility<T>(ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, T> helper, ProtoReference<T> toolRef, Action<T, bool> setVisible, bool visible)
        {
            _mainSyncContext.Send(_ =>
            {
                // An unknown tool is skipped without any error, since the method returns a plain
                // Task.
                var tool = FindTool(helper, toolRef);
                if (tool != null)
                {
                    var changed = tool.Value;
                    // Only IsVisible is changed on the value read from the entry before SetState
                    // stores it, so the tool's other fields stay as they were.
                    setVisible(changed, visible);
                    tool.SetState(changed).Do();
                }
            }, null);

            return Task.CompletedTask;
        }

        #endregion
    }
}
