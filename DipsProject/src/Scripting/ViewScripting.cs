namespace DipsProject.Scripting
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using AppAPI;
    using DipsAPI;
    using DipsProject.Validators;
    using FluentValidation.Results;
    using LORRAVIA.CommonCode;

    /// <summary>
    /// What the 3D stereonet and rosette view services share: each view kind is a tracked set of the
    /// active project. A view is created from the project's defaults and closed through that set as
    /// the ribbon's command does it; a setting is changed on a copy of the view that then replaces
    /// it in one undoable action. Writes run on the main context; listing reads on the calling
    /// thread.
    /// </summary>
    internal sealed class ViewScripting<TView>
    {
        private readonly Workspace ws;
        private readonly SynchronizationContext _mainSyncContext;
        private readonly Func<Project, StateTrackedSet<TView>> views;
        private readonly Func<TView, ProtoReference<DataFilter>> getFilter;
        private readonly Action<TView, ProtoReference<DataFilter>> setFilter;
        private readonly string notFound;

        public ViewScripting(Workspace ws, SynchronizationContext mainSyncContext, Func<Project, StateTrackedSet<TView>> views,
            Func<TView, ProtoReference<DataFilter>> getFilter, Action<TView, ProtoReference<DataFilter>> setFilter, string notFound)
        {
            this.ws = ws;
            _mainSyncContext = mainSyncContext;
            this.views = views;
            this.getFilter = getFilter;
            this.setFilter = setFilter;
            this.notFound = notFound;
        }

        private Project p => (this.ws.ActiveProject as Project)!;

        public Task<List<ProtoReference<TView>>> GetViewList() =>
            Task.FromResult(views(p).GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList());

        public Task<ProtoReference<TView>> CreateView()
        {
            ProtoReference<TView>? ret = null;
            _mainSyncContext.Send(_ =>
            {
                ret = ProtoReference<TView>.Create(p.DefaultDataFactory.GetDefault<TView>());
                views(p).Append(ret).Do();
            }, null);
            return Task.FromResult(ret!);
        }

        public Task CloseView(ProtoReference<TView> viewRef)
        {
            _mainSyncContext.Send(_ => FindView(viewRef)?.RemoveSelf().Do(), null);
            return Task.CompletedTask;
        }

        public Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoReference<TView> viewRef) =>
            Task.FromResult(FindView(viewRef) is { } view ? getFilter(view.Value) : null!);

        /// <summary>
        /// Only a filter of the project is shown; an unknown reference leaves the view as it is.
        /// </summary>
        public Task SetActiveDataFilter(ProtoReference<TView> viewRef, ProtoReference<DataFilter> filterRef)
        {
            var filter = p.dataFilterManager.DataFilters.GetAllTrackedStates.FirstOrDefault(x => x.GetProtoReference().Equals(filterRef));
            if (filter != null)
            {
                Edit(viewRef, v => setFilter(v, filter.GetProtoReference()));
            }
            return Task.CompletedTask;
        }

        public Task ClearActiveDataFilter(ProtoReference<TView> viewRef) =>
            Edit(viewRef, v => setFilter(v, null!));

        public ITrackableSetItem<TView>? FindView(ProtoReference<TView> viewRef) =>
            views(p).GetAllTrackedStates.FirstOrDefault(x => x.GetProtoReference().Equals(viewRef));

        /// <summary>
        /// Changes a copy of the view and sets it in place of the view as one undoable action; an
        /// unknown view is left alone.
        /// </summary>
        public Task Edit(ProtoReference<TView> viewRef, Action<TView> edit)
        {
            _mainSyncContext.Send(_ =>
            {
                var view = FindView(viewRef);
                if (view == null)
                {
                    return;
                }
                var edited = ProtoBuf.Serializer.DeepClone(view.Value);
                edit(edited);
                view.SetState(edited).Do();
            }, null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// As Edit, after the given validation (none when null): a rejected value or an unknown view
        /// changes nothing and is reported in the result.
        /// </summary>
        public Task<ValidatableResult> Edit(ProtoReference<TView> viewRef, ValidationResult? validation, Action<TView> edit)
        {
            if (validation != null && !validation.IsValid)
            {
                return Task.FromResult(validation.ToValidatableResult());
            }
            if (FindView(viewRef) == null)
            {
                return Task.FromResult(CommonValidations.ErrorResult("This", notFound));
            }
            Edit(viewRef, edit);
            return Task.FromResult(ValidatableResult.ValidResult());
        }
    }
}
