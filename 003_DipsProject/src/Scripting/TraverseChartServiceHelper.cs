using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using FluentValidation;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    /// <summary>
    /// The work the joint frequency, joint spacing, RQD analysis and kinematic sensitivity chart
    /// services share: one view kind's tracked set of the active project, its active filter and
    /// its settings. A view is added to and removed from its set as the program's commands do (the
    /// workspace's view manager opens and closes its document), and every edit replaces the view's
    /// state through SetState, so it is one undoable action and the view's filter and settings
    /// sub-states hear of it. Writes run on the main context; reads run on the calling thread.
    /// </summary>
    internal sealed class TraverseChartServiceHelper<TView, TSettings>
        where TView : class
        where TSettings : class
    {
        private readonly Workspace ws;
        private readonly SynchronizationContext _mainSyncContext;
        private readonly Func<Project, StateTrackedSet<TView>> views;
        private readonly Func<TSettings, TView> newView;
        private readonly Func<TView, ProtoReference<DataFilter>?> getFilter;
        private readonly Action<TView, ProtoReference<DataFilter>?> setFilter;
        private readonly Func<TView, TSettings> getSettings;
        private readonly Action<TView, TSettings> setSettings;
        private readonly IValidator<TSettings> validator;

        public TraverseChartServiceHelper(Workspace ws, SynchronizationContext mainSyncContext,
            Func<Project, StateTrackedSet<TView>> views, Func<TSettings, TView> newView,
            Func<TView, ProtoReference<DataFilter>?> getFilter, Action<TView, ProtoReference<DataFilter>?> setFilter,
            Func<TView, TSettings> getSettings, Action<TView, TSettings> setSettings, IValidator<TSettings> validator)
        {
            this.ws = ws;
            _mainSyncContext = mainSyncContext;
            this.views = views;
            this.newView = newView;
            this.getFilter = getFilter;
            this.setFilter = setFilter;
            this.getSettings = getSettings;
            this.setSettings = setSettings;
            this.validator = validator;
        }

        private Project p => (this.ws.ActiveProject as Project)!;

        public List<ProtoReference<TView>> List()
        {
            return views(p).GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
        }

        public ValidatableResult<ProtoReference<TView>> Create(TSettings settings)
        {
            ValidatableResult<ProtoReference<TView>>? ret = null;

            _mainSyncContext.Send(_ =>
            {
                var validationResult = validator.Validate(settings);
                if (!validationResult.IsValid)
                {
                    ret = validationResult.ToValidatableResult<ProtoReference<TView>>(null);
                    return;
                }

                var newRef = ProtoReference<TView>.Create(newView(settings));
                views(p).Append(newRef).Do();
                ret = ValidatableResult<ProtoReference<TView>>.ValidResult(newRef);
            }, null);

            return ret!;
        }

        /// <summary>
        /// Closing an unknown or already closed view does nothing.
        /// </summary>
        public void Close(ProtoReference<TView> view)
        {
            _mainSyncContext.Send(_ => Find(view)?.RemoveSelf().Do(), null);
        }

        /// <summary>
        /// Null when the view has no active filter (it uses the default one) or when its filter is
        /// no longer one of the project's filters.
        /// </summary>
        public ProtoReference<DataFilter>? GetActiveFilter(ProtoReference<TView> view)
        {
            var filter = Find(view) is { } item ? getFilter(item.Value) : null;
            if (filter is null) return null;
            return p.dataFilterManager.DataFilters.GetAllTrackedStates.Select(x => x.GetProtoReference()).FirstOrDefault(x => x.Equals(filter));
        }

        /// <summary>
        /// A null filter sets the view back to the default filter.
        /// </summary>
        public void SetActiveFilter(ProtoReference<TView> view, ProtoReference<DataFilter>? filter)
        {
            Edit(view, x => setFilter(x, filter));
        }

        public TSettings? GetSettings(ProtoReference<TView> view)
        {
            return Find(view) is { } item ? getSettings(item.Value) : null;
        }

        public ValidatableResult UpdateSettings(ProtoReference<TView> view, TSettings settings)
        {
            ValidatableResult? ret = null;

            _mainSyncContext.Send(_ =>
            {
                var item = Find(view);
                if (item is null)
                {
                    ret = new ValidatableResult
                    {
                        Errors = new List<ValidationError> { new ValidationError { ErrorMessage = "Chart view not found", PropertyName = "This" } }
                    };
                    return;
                }

                var validationResult = validator.Validate(settings);
                if (!validationResult.IsValid)
                {
                    ret = validationResult.ToValidatableResult();
                    return;
                }

                var value = item.Value;
                setSettings(value, settings);
                item.SetState(value).Do();
                ret = ValidatableResult.ValidResult();
            }, null);

            return ret!;
        }

        /// <summary>
        /// Changes a copy of the view's state and sets it as one action; an unknown view is left
        /// alone.
        /// </summary>
        public void Edit(ProtoReference<TView> view, Action<TView> change)
        {
            _mainSyncContext.Send(_ =>
            {
                var item = Find(view);
                if (item is null) return;
                var value = item.Value;
                change(value);
                item.SetState(value).Do();
            }, null);
        }

        private ITrackableSetItem<TView>? Find(ProtoReference<TView> view)
        {
            return views(p).GetAllTrackedStates.FirstOrDefault(x => x.GetProtoReference().Equals(view));
        }
    }
}
