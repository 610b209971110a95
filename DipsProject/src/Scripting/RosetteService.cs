/*
 * Splits rosette work between two routes. View-level calls go to a ViewScripting helper bound to
 * the project's rosette view set, while user plane visibility entries and the eight drawing tool
 * kinds go through private generic helpers run on the main context. Each tool kind's list, add,
 * delete, update and visibility call differs only in which tracked set and validator it passes.
 * Tools are found by reference across every rosette view, so delete, update and visibility calls
 * need no view reference. SynchronizationContext.Send blocks until its delegate finishes, so these
 * helpers return tasks that are already complete and carry results set inside the delegate.
 */
namespace DipsProject.Scripting
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using AppAPI;
    using DipsAPI;
    using DipsProject.Validators;
    using DipsProject.ViewModels.EntityViewModels;
    using FluentValidation;
    using FluentValidation.Results;
    using LORRAVIA.CommonCode;

    /// <summary>
    /// Scripting service for the rosette views of the active project. A view is created and closed
    /// through the project's view set as the ribbon's command does it; a setting is changed on a
    /// copy of the view that then replaces it in one undoable action; a user plane's entry and the
    /// drawing tools of a view go through the view's sets of the project's rosette entity view
    /// manager, as the view's tool manager adds, edits and removes them. Writes run on the main
    /// context; listing reads on the calling thread.
    /// </summary>
    public class RosetteService : IRosetteServices
    {
        /// <summary>
        /// Kept only to reach the active project through p.
        /// </summary>
        private readonly Workspace ws;
        /// <summary>
        /// Main context for the tool and user plane writes below; the same context is also passed
        /// to views.
        /// </summary>
        private SynchronizationContext _mainSyncContext;
        /// <summary>
        /// Bound to the project's RosetteViews set and each view's ActiveFilter. Its not-found
        /// message is the same text AddTool reports.
        /// </summary>
        private readonly ViewScripting<RosetteView> views;

        public RosetteService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            this.ws = ws;
            _mainSyncContext = mainSyncContext;
            views = new ViewScripting<RosetteView>(ws, mainSyncContext, p => p.RosetteViews, v => v.ActiveFilter, (v, filter) => v.ActiveFilter = filter, "Rosette view not found");
        }

        /// <summary>
        /// Evaluated on every use, so each call acts on whichever project is active at that moment.
        /// The as cast gives null for any other project type, and the ! does not guard that.
        /// </summary>
        private Project p => (this.ws.ActiveProject as Project)!;

        /// <summary>
        /// Source of the user plane visibility set and the per-view tool sets, looked up again on
        /// each use through p.
        /// </summary>
        private RosetteEntityViewManager entities => p.rosetteEntityViewManager;

        /// <summary>
        /// The project reference in the argument is not read.
        /// </summary>
        public Task<List<ProtoReference<RosetteView>>> GetRosetteViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input) =>
            views.GetViewList();

        /// <summary>
        /// Takes no settings, unlike the chart services, so there is nothing to validate and the
        /// result is a bare reference rather than a ValidatableResult.
        /// </summary>
        public Task<ProtoReference<RosetteView>> CreateRosetteView(ProtoMemberFunction<ProtoReference<ProjStub>> input) =>
            views.CreateView();

        public Task CloseRosetteView(ProtoMemberFunction<ProtoReference<RosetteView>> input) =>
            views.CloseView(input.This);

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<RosetteView>> input) =>
            views.GetActiveDataFilter(input.This);

        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<RosetteView>, ProtoReference<DataFilter>> input) =>
            views.SetActiveDataFilter(input.This, input.Input1);

        /// <summary>
        /// Uses the helper's own clear call rather than passing null to the setter.
        /// </summary>
        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<RosetteView>> input) =>
            views.ClearActiveDataFilter(input.This);

        /// <summary>
        /// This and the visibility setters below each change one PresetOptions flag through
        /// views.Edit, passing the view reference and an action on the view.
        /// </summary>
        public Task SetLegendVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.ShowLegend = input.Input1);

        /// <summary>
        /// Changes only IsWeighted inside RosetteSettings; SetRosetteSettings replaces the whole
        /// object.
        /// </summary>
        public Task SetIsWeighted(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input) =>
            views.Edit(input.This, v => v.RosetteSettings.IsWeighted = input.Input1);

        /// <summary>
        /// Validation runs on the calling thread when the argument is evaluated, before Edit is
        /// entered, and its result is handed to Edit along with the assignment.
        /// </summary>
        public Task<ValidatableResult> SetRosetteSettings(ProtoMemberFunction<ProtoReference<RosetteView>, RosetteSettings> input) =>
            views.Edit(input.This, RosetteSettingsValidator.Instance.Validate(input.Input1), v => v.RosetteSettings = input.Input1);

        /// <summary>
        /// Null is passed in place of a validation result, so no validator checks the projection
        /// mode in this service.
        /// </summary>
        public Task<ValidatableResult> SetProjectionMode(ProtoMemberFunction<ProtoReference<RosetteView>, StereonetProjectionMode> input) =>
            views.Edit(input.This, null, v => v.ProjectionMode = input.Input1);

        /// <summary>
        /// Switches the whole user plane group on the view; single entries are toggled with
        /// SetRosetteUserPlaneEntityVisibility.
        /// </summary>
        public Task SetUserPlaneEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.UserPlaneEntityGroupVisibility = input.Input1);

        public Task SetToolsEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.ToolsEntityGroupVisibility = input.Input1);

        public Task SetTextToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.TextToolEntityGroupVisibility = input.Input1);

        public Task SetArrowToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.ArrowToolEntityGroupVisibility = input.Input1);

        public Task SetLineToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.LineToolEntityGroupVisibility = input.Input1);

        public Task SetPolylineToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.PolylineToolEntityGroupVisibility = input.Input1);

        public Task SetPolygonToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.PolygonToolEntityGroupVisibility = input.Input1);

        public Task SetRectangleToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.RectangleToolEntityGroupVisibility = input.Input1);

        public Task SetEllipseToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.EllipseToolEntityGroupVisibility = input.Input1);

        public Task SetTrendLineToolEntityGroupVisibility(ProtoMemberFunction<ProtoReference<RosetteView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.TrendLineToolEntityGroupVisibility = input.Input1);

        public Task<List<ProtoReference<PlaneEntityVisibility>>> GetUserPlaneEntityVisibilityList(ProtoMemberFunction<ProtoReference<RosetteView>> input)
        {
            // Reads on the calling thread and asks the visibility set for the view's entries
            // directly, without the views.FindView lookup that Tools performs.
            return Task.FromResult(entities.RosetteViewUserPlaneEntityVisibilities.GetAllTrackedStatesForView(input.This).Select(x => x.GetProtoReference()).ToList());
        }

        /// <summary>
        /// The entry reference alone identifies the entry, so every tracked entry of every view is
        /// scanned and proto references are compared.
        /// </summary>
        public Task SetRosetteUserPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<PlaneEntityVisibility>, bool> input)
        {
            // Send blocks until the edit has run on the main context, so the completed task
            // returned below comes after the change.
            _mainSyncContext.Send(_ =>
            {
                var entry = entities.RosetteViewUserPlaneEntityVisibilities.GetAllTrackedStates().FirstOrDefault(x => x.GetProtoReference().Equals(input.This));
                // An unknown reference is ignored silently, and the task still completes normally.
                if (entry == null)
                {
                    return;
                }
                // The value is edited and written back through SetState, and Do runs that change,
                // the same path EditTool takes for tools.
                var edited = entry.Value;
                edited.IsVisible = input.Input1;
                entry.SetState(edited).Do();
            }, null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Every tool kind wires its five calls this way, passing that kind's tracked set from the
        /// entity view manager and, for add and update, its validator.
        /// </summary>
        public Task<List<ProtoReference<TextToolEntityInfo>>> GetRosetteTextToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input) =>
            Tools(entities.RosetteViewTextTools, input.This);

        public Task<ValidatableResult<ProtoReference<TextToolEntityInfo>>> AddRosetteTextTool(ProtoMemberFunction<ProtoReference<RosetteView>, TextToolEntityInfo> input) =>
            AddTool(entities.RosetteViewTextTools, input.This, input.Input1, TextToolEntityValidator.Instance);

        public Task DeleteRosetteTextTool(ProtoMemberFunction<ProtoReference<TextToolEntityInfo>> input) =>
            DeleteTool(entities.RosetteViewTextTools, input.This);

        public Task<ValidatableResult> UpdateRosetteTextTool(ProtoMemberFunction<ProtoReference<TextToolEntityInfo>, TextToolEntityInfo> input) =>
            UpdateTool(entities.RosetteViewTextTools, input.This, input.Input1, TextToolEntityValidator.Instance);

        /// <summary>
        /// Visibility goes through EditTool, which never calls a validator, so showing or hiding a
        /// tool cannot be refused by validation.
        /// </summary>
        public Task SetRosetteTextToolVisibility(ProtoMemberFunction<ProtoReference<TextToolEntityInfo>, bool> input) =>
            EditTool(entities.RosetteViewTextTools, input.This, t => t.IsVisible = input.Input1);

        public Task<List<ProtoReference<ArrowToolEntityInfo>>> GetRosetteArrowToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input) =>
            Tools(entities.RosetteViewArrowTools, input.This);

        public Task<ValidatableResult<ProtoReference<ArrowToolEntityInfo>>> AddRosetteArrowTool(ProtoMemberFunction<ProtoReference<RosetteView>, ArrowToolEntityInfo> input) =>
            AddTool(entities.RosetteViewArrowTools, input.This, input.Input1, ArrowToolEntityValidator.Instance);

        public Task DeleteRosetteArrowTool(ProtoMemberFunction<ProtoReference<ArrowToolEntityInfo>> input) =>
            DeleteTool(entities.RosetteViewArrowTools, input.This);

        public Task<ValidatableResult> UpdateRosetteArrowTool(ProtoMemberFunction<ProtoReference<ArrowToolEntityInfo>, ArrowToolEntityInfo> input) =>
            UpdateTool(entities.RosetteViewArrowTools, input.This, input.Input1, ArrowToolEntityValidator.Instance);

        public Task SetRosetteArrowToolVisibility(ProtoMemberFunction<ProtoReference<ArrowToolEntityInfo>, bool> input) =>
            EditTool(entities.RosetteViewArrowTools, input.This, t => t.IsVisible = input.Input1);

        public Task<List<ProtoReference<LineToolEntityInfo>>> GetRosetteLineToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input) =>
            Tools(entities.RosetteViewLineTools, input.This);

        public Task<ValidatableResult<ProtoReference<LineToolEntityInfo>>> AddRosetteLineTool(ProtoMemberFunction<ProtoReference<RosetteView>, LineToolEntityInfo> input) =>
            AddTool(entities.RosetteViewLineTools, input.This, input.Input1, LineToolEntityValidator.Instance);

        public Task DeleteRosetteLineTool(ProtoMemberFunction<ProtoReference<LineToolEntityInfo>> input) =>
            DeleteTool(entities.RosetteViewLineTools, input.This);

        public Task<ValidatableResult> UpdateRosetteLineTool(ProtoMemberFunction<ProtoReference<LineToolEntityInfo>, LineToolEntityInfo> input) =>
            UpdateTool(entities.RosetteViewLineTools, input.This, input.Input1, LineToolEntityValidator.Instance);

        public Task SetRosetteLineToolVisibility(ProtoMemberFunction<ProtoReference<LineToolEntityInfo>, bool> input) =>
            EditTool(entities.RosetteViewLineTools, input.This, t => t.IsVisible = input.Input1);

        public Task<List<ProtoReference<PolylineToolEntityInfo>>> GetRosettePolylineToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input) =>
            Tools(entities.RosetteViewPolylineTools, input.This);

        public Task<ValidatableResult<ProtoReference<PolylineToolEntityInfo>>> AddRosettePolylineTool(ProtoMemberFunction<ProtoReference<RosetteView>, PolylineToolEntityInfo> input) =>
            AddTool(entities.RosetteViewPolylineTools, input.This, input.Input1, PolylineToolEntityValidator.Instance);

        public Task DeleteRosettePolylineTool(ProtoMemberFunction<ProtoReference<PolylineToolEntityInfo>> input) =>
            DeleteTool(entities.RosetteViewPolylineTools, input.This);

        public Task<ValidatableResult> UpdateRosettePolylineTool(ProtoMemberFunction<ProtoReference<PolylineToolEntityInfo>, PolylineToolEntityInfo> input) =>
            UpdateTool(entities.RosetteViewPolylineTools, input.This, input.Input1, PolylineToolEntityValidator.Instance);

        public Task SetRosettePolylineToolVisibility(ProtoMemberFunction<ProtoReference<PolylineToolEntityInfo>, bool> input) =>
            EditTool(entities.RosetteViewPolylineTools, input.This, t => t.IsVisible = input.Input1);

        public Task<List<ProtoReference<PolygonToolEntityInfo>>> GetRosettePolygonToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input) =>
            Tools(entities.RosetteViewPolygonTools, input.This);

        public Task<ValidatableResult<ProtoReference<PolygonToolEntityInfo>>> AddRosettePolygonTool(ProtoMemberFunction<ProtoReference<RosetteView>, PolygonToolEntityInfo> input) =>
            AddTool(entities.RosetteViewPolygonTools, input.This, input.Input1, PolygonToolEntityValidator.Instance);

        public Task DeleteRosettePolygonTool(ProtoMemberFunction<ProtoReference<PolygonToolEntityInfo>> input) =>
            DeleteTool(entities.RosetteViewPolygonTools, input.This);

        public Task<ValidatableResult> UpdateRosettePolygonTool(ProtoMemberFunction<ProtoReference<PolygonToolEntityInfo>, PolygonToolEntityInfo> input) =>
            UpdateTool(entities.RosetteViewPolygonTools, input.This, input.Input1, PolygonToolEntityValidator.Instance);

        public Task SetRosettePolygonToolVisibility(ProtoMemberFunction<ProtoReference<PolygonToolEntityInfo>, bool> input) =>
            EditTool(entities.RosetteViewPolygonTools, input.This, t => t.IsVisible = input.Input1);

        public Task<List<ProtoReference<RectangleToolEntityInfo>>> GetRosetteRectangleToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input) =>
            Tools(entities.RosetteViewRectangleTools, input.This);

        public Task<ValidatableResult<ProtoReference<RectangleToolEntityInfo>>> AddRosetteRectangleTool(ProtoMemberFunction<ProtoReference<RosetteView>, RectangleToolEntityInfo> input) =>
            AddTool(entities.RosetteViewRectangleTools, input.This, input.Input1, RectangleToolEntityValidator.Instance);

        public Task DeleteRosetteRectangleTool(ProtoMemberFunction<ProtoReference<RectangleToolEntityInfo>> input) =>
            DeleteTool(entities.RosetteViewRectangleTools, input.This);

        public Task<ValidatableResult> UpdateRosetteRectangleTool(ProtoMemberFunction<ProtoReference<RectangleToolEntityInfo>, RectangleToolEntityInfo> input) =>
            UpdateTool(entities.RosetteViewRectangleTools, input.This, input.Input1, RectangleToolEntityValidator.Instance);

        public Task SetRosetteRectangleToolVisibility(ProtoMemberFunction<ProtoReference<RectangleToolEntityInfo>, bool> input) =>
            EditTool(entities.RosetteViewRectangleTools, input.This, t => t.IsVisible = input.Input1);

        public Task<List<ProtoReference<EllipseToolEntityInfo>>> GetRosetteEllipseToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input) =>
            Tools(entities.RosetteViewEllipseTools, input.This);

        public Task<ValidatableResult<ProtoReference<EllipseToolEntityInfo>>> AddRosetteEllipseTool(ProtoMemberFunction<ProtoReference<RosetteView>, EllipseToolEntityInfo> input) =>
            AddTool(entities.RosetteViewEllipseTools, input.This, input.Input1, EllipseToolEntityValidator.Instance);

        public Task DeleteRosetteEllipseTool(ProtoMemberFunction<ProtoReference<EllipseToolEntityInfo>> input) =>
            DeleteTool(entities.RosetteViewEllipseTools, input.This);

        public Task<ValidatableResult> UpdateRosetteEllipseTool(ProtoMemberFunction<ProtoReference<EllipseToolEntityInfo>, EllipseToolEntityInfo> input) =>
            UpdateTool(entities.RosetteViewEllipseTools, input.This, input.Input1, EllipseToolEntityValidator.Instance);

        public Task SetRosetteEllipseToolVisibility(ProtoMemberFunction<ProtoReference<EllipseToolEntityInfo>, bool> input) =>
            EditTool(entities.RosetteViewEllipseTools, input.This, t => t.IsVisible = input.Input1);

        public Task<List<ProtoReference<TrendLineToolEntityInfo>>> GetRosetteTrendLineToolList(ProtoMemberFunction<ProtoReference<RosetteView>> input) =>
            Tools(entities.RosetteViewTrendLineTools, input.This);

        public Task<ValidatableResult<ProtoReference<TrendLineToolEntityInfo>>> AddRosetteTrendLineTool(ProtoMemberFunction<ProtoReference<RosetteView>, TrendLineToolEntityInfo> input) =>
            AddTool(entities.RosetteViewTrendLineTools, input.This, input.Input1, TrendLineToolEntityValidator.Instance);

        public Task DeleteRosetteTrendLineTool(ProtoMemberFunction<ProtoReference<TrendLineToolEntityInfo>> input) =>
            DeleteTool(entities.RosetteViewTrendLineTools, input.This);

        public Task<ValidatableResult> UpdateRosetteTrendLineTool(ProtoMemberFunction<ProtoReference<TrendLineToolEntityInfo>, TrendLineToolEntityInfo> input) =>
            UpdateTool(entities.RosetteViewTrendLineTools, input.This, input.Input1, TrendLineToolEntityValidator.Instance);

        public Task SetRosetteTrendLineToolVisibility(ProtoMemberFunction<ProtoReference<TrendLineToolEntityInfo>, bool> input) =>
            EditTool(entities.RosetteViewTrendLineTools, input.This, t => t.IsVisible = input.Input1);

        /// <summary>
        /// Looks the view up on the calling thread. An unknown view gives an empty list rather than
        /// an error, and each tracked tool is returned as its proto reference.
        /// </summary>
        private Task<List<ProtoReference<T>>> Tools<T>(ViewToToolEntityStateTrackedSetHelper<RosetteView, T> helper, ProtoReference<RosetteView> viewRef)
        {
            var view = views.FindView(viewRef);
            return Task.FromResult(view == null
                ? new List<ProtoReference<T>>()
                : helper.GetStateTrackedSet(view).GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList());
        }

        /// <summary>
        /// The tool of that reference in any rosette view, or null.
        /// </summary>
        private ITrackableSetItem<T>? FindTool<T>(ViewToToolEntityStateTrackedSetHelper<RosetteView, T> helper, ProtoReference<T> toolRef) =>
            p.RosetteViews.GetAllTrackedStates
                .SelectMany(view => helper.GetStateTrackedSet(view).GetAllTrackedStates)
                .FirstOrDefault(x => x.GetProtoReference().Equals(toolRef));

        /// <summary>
        /// Runs on the main context and fills ret there. Send blocks, so ret is set before
        /// Task.FromResult reads it.
        /// </summary>
        private Task<ValidatableResult<ProtoReference<T>>> AddTool<T>(ViewToToolEntityStateTrackedSetHelper<RosetteView, T> helper, ProtoReference<RosetteView> viewRef, T tool, IValidator<T> validator)
        {
            ValidatableResult<ProtoReference<T>>? ret = null;
            _mainSyncContext.Send(_ =>
            {
                // The tool is validated before the view is looked up. So a call with an invalid
                // tool and an unknown view reports the validation errors, not the missing view.
                var validationResult = validator.Validate(tool);
                if (!validationResult.IsValid)
                {
                    ret = validationResult.ToValidatableResult<ProtoReference<T>>(null);
                    return;
                }
                var view = views.FindView(viewRef);
                if (view == null)
                {
                    // The error is keyed to This, the view reference argument.
                    ret = CommonValidations.ErrorResult<ProtoReference<T>>("This", "Rosette view not found");
                    return;
                }
                // The reference built from the tool value is both appended to the view's set and
                // returned, so the caller can use it for later update, delete and visibility
                // calls.
                var newRef = ProtoReference<T>.Create(tool);
                helper.GetStateTrackedSet(view).Append(newRef).Do();
                ret = ValidatableResult<ProtoReference<T>>.ValidResult(newRef);
            }, null);
            return Task.FromResult(ret!);
        }

        private Task DeleteTool<T>(ViewToToolEntityStateTrackedSetHelper<RosetteView, T> helper, ProtoReference<T> toolRef)
        {
            // An unknown reference makes FindTool return null and the ?. skips the removal, so
            // deleting the same tool twice does nothing the second time.
            _mainSyncContext.Send(_ => FindTool(helper, toolRef)?.RemoveSelf().Do(), null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike AddTool, the lookup comes before validation. An invalid tool sent with an unknown
        /// reference yields Tool not found, not the validator's errors.
        /// </summary>
        private Task<ValidatableResult> UpdateTool<T>(ViewToToolEntityStateTrackedSetHelper<RosetteView, T> helper, ProtoReference<T> toolRef, T tool, IValidator<T> validator)
        {
            ValidatableResult? ret = null;
            _mainSyncContext.Send(_ =>
            {
                var item = FindTool(helper, toolRef);
                if (item == null)
                {
                    ret = CommonValidations.ErrorResult("This", "Tool not found");
                    return;
                }
                var validationResult = validator.Validate(tool);
                if (!validationResult.IsValid)
                {
                    ret = validationResult.ToValidatableResult();
                    return;
                }
                // The input value replaces the stored one whole; no fields are copied over from
                // the old tool here.
                item.SetState(tool).Do();
                ret = ValidatableResult.ValidResult();
            }, null);
            return Task.FromResult(ret!);
        }

        /// <summary>
        /// For single-flag changes: the action mutates the current value, which is then written
        /// back with SetState and Do, so the rest of the tool is kept.
        /// </summary>
        private Task EditTool<T>(ViewToToolEntityStateTrackedSetHelper<RosetteView, T> helper, ProtoReference<T> toolRef, Action<T> edit)
        {
            _mainSyncContext.Send(_ =>
            {
                var item = FindTool(helper, toolRef);
                if (item == null)
                {
                    // An unknown tool is ignored, as in DeleteTool.
                    return;
                }
                var edited = item.Value;
                edit(edited);
                item.SetState(edited).Do();
            }, null);
            return Task.CompletedTask;
        }
    }
}
