using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using FluentValidation;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    /// <summary>
    /// What the chart view services share: each chart kind is a tracked set of the active project
    /// whose views hold an active filter and one settings object. A view is opened by appending it
    /// to its set, as the chart commands do, and closed by removing it, as its document's close
    /// does; every edit replaces the view's state as one undoable action on the main context, which
    /// the view's filter and settings sub-states pass on to the open chart.
    /// </summary>
    internal sealed class ChartViewScripting<TView, TSettings>
    {
        private readonly Workspace ws;
        private readonly SynchronizationContext _mainSyncContext;
        private readonly Func<Project, StateTrackedSet<TView>> views;
        private readonly Func<TView, ProtoReference<DataFilter>?> getFilter;
        private readonly Action<TView, ProtoReference<DataFilter>?> setFilter;
        private readonly Func<TView, TSettings> getSettings;
        private readonly Action<TView, TSettings> setSettings;
        private readonly Action<TSettings, bool> setIsWeighted;
        private readonly IValidator<TSettings> validator;
        private readonly Func<TSettings, TView> newView;

        public ChartViewScripting(Workspace ws, SynchronizationContext mainSyncContext,
            Func<Project, StateTrackedSet<TView>> views,
            Func<TView, ProtoReference<DataFilter>?> getFilter, Action<TView, ProtoReference<DataFilter>?> setFilter,
            Func<TView, TSettings> getSettings, Action<TView, TSettings> setSettings,
            Action<TSettings, bool> setIsWeighted, IValidator<TSettings> validator, Func<TSettings, TView> newView)
        {
            this.ws = ws;
            _mainSyncContext = mainSyncContext;
            this.views = views;
            this.getFilter = getFilter;
            this.setFilter = setFilter;
            this.getSettings = getSettings;
            this.setSettings = setSettings;
            this.setIsWeighted = setIsWeighted;
            this.validator = validator;
            this.newView = newView;
        }

        private Project p => (Project)ws.ActiveProject!;

        /// <summary>
        /// None when the view has no filter of its own (it shows the default) or when its filter
        /// has since been deleted from the project.
        /// </summary>
        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoReference<TView> view)
        {
            var filter = Find(view) is { } item ? getFilter(item.Value) : null;
            return Task.FromResult(p.dataFilterManager.DataFilters.GetAllTrackedStates.Any(x => x.GetProtoReference().Equals(filter)) ? filter : null)!;
        }

        public Task SetActiveDataFilter(ProtoReference<TView> view, ProtoReference<DataFilter>? filter) =>
            Edit(view, v => setFilter(v, filter));

        public Task<List<ProtoReference<TView>>> GetViewList() =>
            Task.FromResult(views(p).GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList());

        /// <summary>
        /// Settings that fail validation add no view.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<TView>>> CreateView(TSettings settings)
        {
            ValidatableResult<ProtoReference<TView>> ret = null!;

            _mainSyncContext.Send(_ =>
            {
                var validationResult = validator.Validate(settings);
                if (!validationResult.IsValid)
                {
                    ret = validationResult.ToValidatableResult<ProtoReference<TView>>(null);
                    return;
                }

                var item = ProtoReference<TView>.Create(newView(settings));
                views(p).Append(item).Do();
                ret = ValidatableResult<ProtoReference<TView>>.ValidResult(item);
            }, null);

            return Task.FromResult(ret);
        }

        /// <summary>
        /// Closing a view that is no longer open does nothing.
        /// </summary>
        public Task CloseView(ProtoReference<TView> view)
        {
            _mainSyncContext.Send(_ => Find(view)?.RemoveSelf().Do(), null);
            return Task.CompletedTask;
        }

        public Task SetIsWeighted(ProtoReference<TView> view, bool isWeighted) =>
            Edit(view, v => setIsWeighted(getSettings(v), isWeighted));

        public Task<ValidatableResult> UpdateSettings(ProtoReference<TView> view, TSettings settings)
        {
            ValidatableResult ret = null!;

            _mainSyncContext.Send(_ =>
            {
                var item = Find(view);
                if (item is null)
                {
                    ret = CommonValidations.ErrorResult("This", "Chart view not found");
                    return;
                }

                ret = validator.Validate(settings).ToValidatableResult();
                if (ret.Errors.Count == 0)
                {
                    var edited = item.Value;
                    setSettings(edited, settings);
                    item.SetState(edited).Do();
                }
            }, null);

            return Task.FromResult(ret);
        }

        public Task<TSettings> GetSettings(ProtoReference<TView> view) =>
            Task.FromResult(Find(view) is { } item ? getSettings(item.Value) : default!);

        /// <summary>
        /// The view's state is a copy (Value clones), changed and set back as one undoable action;
        /// an unknown view is left alone.
        /// </summary>
        private Task Edit(ProtoReference<TView> view, Action<TView> change)
        {
            _mainSyncContext.Send(_ =>
            {
                if (Find(view) is { } item)
                {
                    var edited = item.Value;
                    change(edited);
                    item.SetState(edited).Do();
                }
            }, null);

            return Task.CompletedTask;
        }

        private ITrackableSetItem<TView>? Find(ProtoReference<TView> view) =>
            views(p).GetAllTrackedStates.FirstOrDefault(x => x.GetProtoReference().Equals(view));
    }
}
