/*
 * Serves scripting calls on 3D stereonet views and their per-entity entries. View-level calls,
 * such as listing, creating, closing, filters and preset settings, go to a generic view helper
 * built in the constructor. Per-entity calls go to the tracked-set helpers of the project's 3D
 * entity view manager. Options setters work out a validation result before anything changes, and a
 * failed result stops the edit. Entry edits are marshalled onto the main synchronization context
 * with a blocking Send. Every member resolves the active project when it runs, so calls follow
 * whichever project is active at that time.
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
    using FluentValidation.Results;
    using LORRAVIA.CommonCode;

    /// <summary>
    /// Scripting service for the 3D stereonet views of the active project. A view is created and
    /// closed through the project's view set as the ribbon's command does it; a setting is changed
    /// on a copy of the view that then replaces it in one undoable action, and a per-entity entry
    /// through its view and entity state of the project's 3D entity view manager. Writes run on the
    /// main context; listing reads on the calling thread.
    /// </summary>
    public class Stereonet3DService : IStereonet3DServices
    {
        /// <summary>
        /// Read on each access of p, so no project is cached by this service.
        /// </summary>
        private readonly Workspace ws;
        /// <summary>
        /// Used only by the entry edits below; the view helper receives the same context in the
        /// constructor.
        /// </summary>
        private SynchronizationContext _mainSyncContext;
        private readonly ViewScripting<Stereonet3DView> views;

        public Stereonet3DService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            this.ws = ws;
            _mainSyncContext = mainSyncContext;
            // The lambdas tell the shared helper where stereonet 3D views live in a project and
            // how to read and replace a view's active filter. The string is the message for an
            // unknown view reference.
            views = new ViewScripting<Stereonet3DView>(ws, mainSyncContext, p => p.Stereonet3DViews, v => v.ActiveFilter, (v, filter) => v.ActiveFilter = filter, "Stereonet 3D view not found");
        }

        /// <summary>
        /// Requires the active project to be a Project. Otherwise `as` yields null, the `!` only
        /// silences the compiler, and the first member access throws NullReferenceException.
        /// </summary>
        private Project p => (this.ws.ActiveProject as Project)!;

        /// <summary>
        /// Evaluated on every use, so the helpers come from whichever project is active at the time
        /// of the call.
        /// </summary>
        private Stereonet3DEntityViewManager entities => p.stereonet3DEntityViewManager;

        /// <summary>
        /// The list comes entirely from the view helper; the project reference in input is not read
        /// here.
        /// </summary>
        public Task<List<ProtoReference<Stereonet3DView>>> GetStereonet3DViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input) =>
            views.GetViewList();

        public Task<ProtoReference<Stereonet3DView>> CreateStereonet3DView(ProtoMemberFunction<ProtoReference<ProjStub>> input) =>
            views.CreateView();

        public Task CloseStereonet3DView(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input) =>
            views.CloseView(input.This);

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input) =>
            views.GetActiveDataFilter(input.This);

        public Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<Stereonet3DView>, ProtoReference<DataFilter>> input) =>
            views.SetActiveDataFilter(input.This, input.Input1);

        public Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input) =>
            views.ClearActiveDataFilter(input.This);

        /// <summary>
        /// Plain boolean toggles use the Edit overload without a validation argument and return a
        /// bare Task, so an unknown view gives the caller no result to inspect here.
        /// </summary>
        public Task SetPoleEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.PoleEntityVisibility.IsVisible = input.Input1);

        public Task SetIntersectionEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.IntersectionEntityVisibility.IsVisible = input.Input1);

        public Task SetContourEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.ContourEntityVisibility.IsVisible = input.Input1);

        public Task SetGlobalMeanPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.GlobalMeanPlaneEntityVisibility.IsVisible = input.Input1);

        public Task SetGlobalBestFitPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.GlobalBestFitPlaneEntityVisibility.IsVisible = input.Input1);

        public Task SetStereonetOverlayEntityVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.StereonetOverlayEntityVisibility.IsVisible = input.Input1);

        /// <summary>
        /// Entity groups are single booleans on PresetOptions, unlike the single entities above,
        /// which nest an IsVisible flag inside their own visibility object.
        /// </summary>
        public Task SetSetWindowEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.SetWindowEntityGroupVisibility = input.Input1);

        public Task SetMeanSetPlaneEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.MeanSetPlaneEntityGroupVisibility = input.Input1);

        public Task SetUserPlaneEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.UserPlaneEntityGroupVisibility = input.Input1);

        public Task SetTraverseEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.TraverseEntityGroupVisibility = input.Input1);

        public Task SetFoldWindowEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.FoldWindowEntityGroupVisibility = input.Input1);

        /// <summary>
        /// The best-fit fold plane group is stored in FoldEntityGroupVisibility; the public name
        /// and the stored property differ.
        /// </summary>
        public Task SetBestFitFoldPlaneEntityGroupVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.FoldEntityGroupVisibility = input.Input1);

        /// <summary>
        /// Passing null as the validation means no validator runs here; the whole PoleEntityOptions
        /// object replaces the current one.
        /// </summary>
        public Task<ValidatableResult> SetPoleEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, PoleEntityOptions> input) =>
            views.Edit(input.This, null, v => v.PresetOptions.PoleEntityVisibility.Options = input.Input1);

        /// <summary>
        /// The validator runs on the calling thread when this expression is evaluated, before Edit
        /// is entered, so invalid options are judged before any view is looked up.
        /// </summary>
        public Task<ValidatableResult> SetIntersectionEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, IntersectionOptions> input) =>
            views.Edit(input.This, IntersectionOptionsValidator.Instance.Validate(input.Input1),
                v => v.PresetOptions.IntersectionEntityVisibility.IntersectionOptions = input.Input1);

        /// <summary>
        /// The `!` assumes the view already holds IntersectionOptions. If it is null, assigning
        /// IntersectionType throws inside the edit.
        /// </summary>
        public Task SetIntersectionType(ProtoMemberFunction<ProtoReference<Stereonet3DView>, eIntersectionType> input) =>
            views.Edit(input.This, v => v.PresetOptions.IntersectionEntityVisibility.IntersectionOptions!.IntersectionType = input.Input1);

        public Task<ValidatableResult> SetSetVersusSet(ProtoMemberFunction<ProtoReference<Stereonet3DView>, SetVersusSet> input) =>
            views.Edit(input.This, null, v => v.PresetOptions.IntersectionEntityVisibility.IntersectionOptions!.SetVersusSet = input.Input1);

        /// <summary>
        /// All three contour blocks are checked in one call, so one missing block fails the whole
        /// set. For example, a null pole block with the other two valid gives a single failure,
        /// "Contour options must not be empty.". Input1 itself is dereferenced on the calling
        /// thread.
        /// </summary>
        public Task<ValidatableResult> SetContourEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, ContourEntityVisibility> input) =>
            views.Edit(input.This, ValidateContourOptions(input.Input1.PoleVectorDensityContourOptions,
                    input.Input1.IntersectionVectorDensityContourOptions, input.Input1.QuantitativeContourOptions),
                v => v.PresetOptions.ContourEntityVisibility = input.Input1);

        public Task<ValidatableResult> SetGlobalMeanPlaneEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, GlobalPlaneEntityVisibility> input) =>
            views.Edit(input.This, null, v => v.PresetOptions.GlobalMeanPlaneEntityVisibility = input.Input1);

        public Task<ValidatableResult> SetGlobalBestFitPlaneEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, GlobalPlaneEntityVisibility> input) =>
            views.Edit(input.This, null, v => v.PresetOptions.GlobalBestFitPlaneEntityVisibility = input.Input1);

        public Task<ValidatableResult> SetStereonetOverlayEntityOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, StereonetOverlayEntityVisibility> input) =>
            views.Edit(input.This, null, v => v.PresetOptions.StereonetOverlayEntityVisibility = input.Input1);

        public Task SetLegendVisibility(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input) =>
            views.Edit(input.This, v => v.PresetOptions.ShowLegend = input.Input1);

        public Task SetIsWeighted(ProtoMemberFunction<ProtoReference<Stereonet3DView>, bool> input) =>
            views.Edit(input.This, v => v.IsWeighted = input.Input1);

        public Task SetVectorMode(ProtoMemberFunction<ProtoReference<Stereonet3DView>, eVectorMode> input) =>
            views.Edit(input.This, v => v.VectorMode = input.Input1);

        /// <summary>
        /// Pole and intersection density settings share one validator, so both accept the same
        /// ranges.
        /// </summary>
        public Task<ValidatableResult> SetPoleVectorDensityContourSettings(ProtoMemberFunction<ProtoReference<Stereonet3DView>, VectorDensityContourSettings> input) =>
            views.Edit(input.This, VectorDensityContourSettingsValidator.Instance.Validate(input.Input1), v => v.PoleVectorDensityContourSettings = input.Input1);

        public Task<ValidatableResult> SetIntersectionVectorDensityContourSettings(ProtoMemberFunction<ProtoReference<Stereonet3DView>, VectorDensityContourSettings> input) =>
            views.Edit(input.This, VectorDensityContourSettingsValidator.Instance.Validate(input.Input1), v => v.IntersectionVectorDensityContourSettings = input.Input1);

        public Task<ValidatableResult> SetQuantitativeContourSettings(ProtoMemberFunction<ProtoReference<Stereonet3DView>, QuantitativeContourSettings> input) =>
            views.Edit(input.This, QuantitativeContourSettingsValidator.Instance.Validate(input.Input1), v => v.QuantitativeContourSettings = input.Input1);

        /// <summary>
        /// Only the contour type changes; the options blocks stored beside it are left as they are.
        /// </summary>
        public Task SetContourType(ProtoMemberFunction<ProtoReference<Stereonet3DView>, eContourType> input) =>
            views.Edit(input.This, v => v.PresetOptions.ContourEntityVisibility.ContourType = input.Input1);

        /// <summary>
        /// A single block goes through the same params helper, so a null block is reported as an
        /// error instead of being assigned.
        /// </summary>
        public Task<ValidatableResult> SetPoleVectorContourOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, ContourOptions> input) =>
            views.Edit(input.This, ValidateContourOptions(input.Input1),
                v => v.PresetOptions.ContourEntityVisibility.PoleVectorDensityContourOptions = input.Input1);

        public Task<ValidatableResult> SetIntersectionVectorContourOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, ContourOptions> input) =>
            views.Edit(input.This, ValidateContourOptions(input.Input1),
                v => v.PresetOptions.ContourEntityVisibility.IntersectionVectorDensityContourOptions = input.Input1);

        public Task<ValidatableResult> SetQuantitativeContourOptions(ProtoMemberFunction<ProtoReference<Stereonet3DView>, ContourOptions> input) =>
            views.Edit(input.This, ValidateContourOptions(input.Input1),
                v => v.PresetOptions.ContourEntityVisibility.QuantitativeContourOptions = input.Input1);

        /// <summary>
        /// Each listing passes the view reference to Entries, which keeps only that view's tracked
        /// states.
        /// </summary>
        public Task<List<ProtoReference<SetWindowEntityVisibility>>> GetSetWindowEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input) =>
            Entries(entities.Stereonet3DViewSetWindowEntityVisibilities, input.This);

        public Task<List<ProtoReference<SetEntityVisibility>>> GetMeanSetPlaneEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input) =>
            Entries(entities.Stereonet3DViewMeanSetPlaneEntityVisibilities, input.This);

        public Task<List<ProtoReference<PlaneEntityVisibility>>> GetUserPlaneEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input) =>
            Entries(entities.Stereonet3DViewUserPlaneEntityVisibilities, input.This);

        public Task<List<ProtoReference<TraverseEntityVisibility>>> GetTraverseEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input) =>
            Entries(entities.Stereonet3DViewTraversesEntityVisibilities, input.This);

        public Task<List<ProtoReference<FoldWindowEntityVisibility>>> GetFoldWindowEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input) =>
            Entries(entities.Stereonet3DViewFoldWindowEntityVisibilities, input.This);

        public Task<List<ProtoReference<FoldEntityVisibility>>> GetBestFitFoldPlaneEntityVisibilityList(ProtoMemberFunction<ProtoReference<Stereonet3DView>> input) =>
            Entries(entities.Stereonet3DViewFoldEntityVisibilities, input.This);

        /// <summary>
        /// Uses EditEntry, which drops the found flag, so an unknown entry reference makes this
        /// call do nothing and still complete.
        /// </summary>
        public Task SetStereonet3DSetWindowEntityVisibility(ProtoMemberFunction<ProtoReference<SetWindowEntityVisibility>, bool> input) =>
            EditEntry(entities.Stereonet3DViewSetWindowEntityVisibilities, input.This, e => e.IsVisible = input.Input1);

        public Task SetStereonet3DMeanSetPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<SetEntityVisibility>, bool> input) =>
            EditEntry(entities.Stereonet3DViewMeanSetPlaneEntityVisibilities, input.This, e => e.IsVisible = input.Input1);

        /// <summary>
        /// No validator exists for these options, so the only failure this call can report is an
        /// unknown entry.
        /// </summary>
        public Task<ValidatableResult> SetStereonet3DMeanSetPlaneEntityOptions(ProtoMemberFunction<ProtoReference<SetEntityVisibility>, SetEntityOptions> input) =>
            EditEntryResult(entities.Stereonet3DViewMeanSetPlaneEntityVisibilities, input.This, null, e => e.Options = input.Input1);

        public Task SetStereonet3DUserPlaneEntityVisibility(ProtoMemberFunction<ProtoReference<PlaneEntityVisibility>, bool> input) =>
            EditEntry(entities.Stereonet3DViewUserPlaneEntityVisibilities, input.This, e => e.IsVisible = input.Input1);

        /// <summary>
        /// Validation happens before the entry is looked up, so invalid options are reported even
        /// when the reference names no entry.
        /// </summary>
        public Task<ValidatableResult> SetStereonet3DUserPlaneEntityOptions(ProtoMemberFunction<ProtoReference<PlaneEntityVisibility>, UserPlaneEntityOptions> input) =>
            EditEntryResult(entities.Stereonet3DViewUserPlaneEntityVisibilities, input.This,
                UserPlaneEntityOptionsValidator.Instance.Validate(input.Input1), e => e.Options = input.Input1);

        public Task SetStereonet3DTraverseEntityVisibility(ProtoMemberFunction<ProtoReference<TraverseEntityVisibility>, bool> input) =>
            EditEntry(entities.Stereonet3DViewTraversesEntityVisibilities, input.This, e => e.IsVisible = input.Input1);

        public Task<ValidatableResult> SetStereonet3DTraverseEntityOptions(ProtoMemberFunction<ProtoReference<TraverseEntityVisibility>, TraverseEntityOptions> input) =>
            EditEntryResult(entities.Stereonet3DViewTraversesEntityVisibilities, input.This, null, e => e.Options = input.Input1);

        public Task SetStereonet3DFoldWindowEntityVisibility(ProtoMemberFunction<ProtoReference<FoldWindowEntityVisibility>, bool> input) =>
            EditEntry(entities.Stereonet3DViewFoldWindowEntityVisibilities, input.This, e => e.IsVisible = input.Input1);

        public Task SetStereonet3DFoldEntityVisibility(ProtoMemberFunction<ProtoReference<FoldEntityVisibility>, bool> input) =>
            EditEntry(entities.Stereonet3DViewFoldEntityVisibilities, input.This, e => e.IsVisible = input.Input1);

        public Task<ValidatableResult> SetStereonet3DFoldEntityOptions(ProtoMemberFunction<ProtoReference<FoldEntityVisibility>, FoldEntityOptions> input) =>
            EditEntryResult(entities.Stereonet3DViewFoldEntityVisibilities, input.This, null, e => e.Options = input.Input1);

        /// <summary>
        /// Checks each contour options block given, the errors of all together; a missing block is
        /// an error too.
        /// </summary>
        private static ValidationResult ValidateContourOptions(params ContourOptions?[] options) =>
            new ValidationResult(options.SelectMany(o => o == null
                ? [new ValidationFailure(nameof(ContourOptions), "Contour options must not be empty.")]
                : ContourOptionsValidator.Instance.Validate(o).Errors));

        /// <summary>
        /// Runs synchronously on the calling thread and wraps the result in a completed task. It
        /// converts each tracked state of the given view into its proto reference; a view with no
        /// entries yields an empty list.
        /// </summary>
        private Task<List<ProtoReference<T>>> Entries<TEntity, T>(ViewEntityStateTrackedSetHelper<Stereonet3DView, TEntity, T> helper, ProtoReference<Stereonet3DView> viewRef)
        {
            // ToList materialises the references before returning, so the caller gets a fixed
            // snapshot rather than a lazy query over live state.
            return Task.FromResult(helper.GetAllTrackedStatesForView(viewRef).Select(x => x.GetProtoReference()).ToList());
        }

        /// <summary>
        /// Changes a copy of one view's entry of one entity and sets it through that entry's state;
        /// returns false when the reference names no entry.
        /// </summary>
        private bool TryEditEntry<TEntity, T>(ViewEntityStateTrackedSetHelper<Stereonet3DView, TEntity, T> helper, ProtoReference<T> entryRef, Action<T> edit)
        {
            // Captured by the delegate below. Send does not return until the delegate has
            // finished, so the value read at the end is final.
            bool found = false;
            // Send blocks the calling thread until the main context has run the delegate, so the
            // lookup and the change happen together on that context.
            _mainSyncContext.Send(_ =>
            {
                // Scans the tracked states of every view, not just one, and matches by
                // proto-reference equality; the first match wins.
                var entry = helper.GetAllTrackedStates().FirstOrDefault(x => x.GetProtoReference().Equals(entryRef));
                if (entry == null)
                {
                    // Leaves found false, so callers can tell an unknown reference apart from a
                    // successful edit.
                    return;
                }
                // The edit is applied to the object taken from Value, and that same object is then
                // handed to SetState.
                var edited = entry.Value;
                edit(edited);
                // The value returned by SetState is run with Do() only after the edit, so the
                // state receives the changed value.
                entry.SetState(edited).Do();
                // Set only after Do returns, so an exception thrown by the edit or by SetState
                // leaves found false.
                found = true;
            }, null);
            return found;
        }

        /// <summary>
        /// Wraps TryEditEntry for the boolean setters. It returns a completed task whether or not
        /// the entry was found.
        /// </summary>
        private Task EditEntry<TEntity, T>(ViewEntityStateTrackedSetHelper<Stereonet3DView, TEntity, T> helper, ProtoReference<T> entryRef, Action<T> edit)
        {
            TryEditEntry(helper, entryRef, edit);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Combines validation and the entry edit into one result: validation errors first, then a
        /// not-found error, otherwise a valid result.
        /// </summary>
        private Task<ValidatableResult> EditEntryResult<TEntity, T>(ViewEntityStateTrackedSetHelper<Stereonet3DView, TEntity, T> helper, ProtoReference<T> entryRef, ValidationResult? validation, Action<T> edit)
        {
            // A null validation counts as passing. A failed one returns its errors without
            // switching to the main context or touching any entry.
            if (validation != null && !validation.IsValid)
            {
                return Task.FromResult(validation.ToValidatableResult());
            }
            // The error is keyed to "This", the entry-reference argument, so the caller can tell a
            // bad reference apart from bad options.
            return Task.FromResult(TryEditEntry(helper, entryRef, edit)
                ? ValidatableResult.ValidResult()
                : CommonValidations.ErrorResult("This", "Entity visibility not found"));
        }
    }
}
