/*
 * Keeps a rock mass view in step with the project's traverses and DFN realization templates, and
 * exposes them to viewports as visibility entities, pole planes, a legend and hover tooltips. The
 * entity manager, processed data, the DFN template set and dynamic option values raise events that
 * flow into handlers here. Those handlers rebuild the view-local traverse list by eligibility,
 * recount the poles shown and raise PolePlanesChanged, TraverseEntitiesChanged or
 * ViewModelDataChanged for listeners. While this view is the active document's content, a dirty
 * DFN queues an idle-time prompt that can update the DFNs and then marks them as warned. Dispose
 * undoes the subscriptions and messenger registrations made in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsAPI.DipsModel;
using DipsComputeFlow.Data;
using DipsData;
using DipsData.TraverseData;
using DipsProject.ViewModels.BaecherDFNWizard;
using DipsProject.ViewModels.EntityViewModels;
using DipsProject.ViewModels.Legends;
using LDViewport;
using LORRAVIA.CommonCode;
using EntityManager = DipsProject.ViewModels.EntityViewModels.EntityManager;

namespace DipsProject.ViewModels
{
    public partial class RockMassUCViewModel : ObservableObject, IProvideVisibiltyObjects, IDisposable, ISupportsImageCapture, IAppliesWeighting, IHavePresetOptions<RockMassPresetOptions>
    {
        /// <summary>
        /// The setter raises ViewportReady only for non-null values, and it raises it on every such
        /// assignment, even when the same viewport is set again.
        /// </summary>
        private DipsViewport _viewport;

        public DipsViewport Viewport
        {
            get => _viewport;
            set
            {
                _viewport = value;
                if (value != null)
                {
                    ViewportReady?.Invoke(value);
                }
            }
        }

        public event Action<DipsViewport> ViewportReady;

        private readonly Project _project;

        private readonly EntityManager _entityManager;
        private readonly RockMassViewManager _rockMassViewManager;
        private readonly ITrackableSetItem<RockMassView> _rockMassView;
        private readonly TraverseManager _traverseManager;
        private readonly DFNRealizationTemplateManager _dfnTemplateManager;

        /// <summary>
        /// True while this view model is the content of the active document; it gates the DFN-dirty
        /// prompt and is changed only through SetDfnDirtySubscribed.
        /// </summary>
        private bool _dfnDirtySubscribed;
        /// <summary>
        /// Set while an idle callback is queued so that repeated requests share one callback; the
        /// callback clears it first thing.
        /// </summary>
        private bool _dfnDirtyIdlePosted;
        /// <summary>
        /// Re-entrancy guard so that events raised while the modal dialog is open cannot open a
        /// second dialog.
        /// </summary>
        private bool _inDfnDirtyDialog;

        public const string DfnOutOfSyncTabTooltip = "DFN is out of sync with the model data. Regenerate the DFN to sync.";

        /// <summary>
        /// True when any template's status is anything but Synced, so both Dirty and DirtyWarned
        /// show the hint. The property has no setter, so bindings refresh only when
        /// InvalidateDfnTabHintBindings raises PropertyChanged for it.
        /// </summary>
        public bool ShowDfnOutOfSyncTabHint =>
            _entityManager.DFNSetRealizationTemplates.GetAllTrackedStates.Any(x => x.GetValueRaw().SyncStaus != DFNSyncStatus.Synced);

        public ProcessedDataVM ProcessedData { get; }
        // Note a VM could technically appear in multiple viewports DipsViewport, (entity tree).
        public PolePlanesEntity PolePlanesEntity { get; }

        public DFNRootGroupEntity DfnRootGroupEntity { get; }

        public TypeGroupEntity<TraverseEntity> TraversesGroupEntity => _traverseManager.TraverseGroupEntity;

        public event Action<IProvideProcessedDipsData> PolePlanesChanged;
        public event Action<IReadOnlyList<PoleWithExtraData>> SelectionChanged;
        public event Action<IReadOnlyList<TraverseEntity>> TraverseEntitiesChanged;


        private readonly PropertyItemVM _rockMassPoleCountItem;
        private readonly DfnLegendTableVM _dfnLegendContent;
        private readonly LegendItemViewModel _dfnLegendItem;
        private readonly LegendItemViewModel _propertiesLegendItem;
        public LegendViewModel LegendVM { get; }
        private readonly RockMassLegendManager _rockMassLegendManager;
        private readonly SettableState<bool> _showLegend; // Shared between all Rock Mass Views

        /// <summary>
        /// May be null when no document view is passed; caption refreshes are then skipped.
        /// </summary>
        private readonly DipsDocumentViewModel _owningDocumentView;

        private readonly DynamicValue<GeneralSymbolDisplayOptions> _generalSymbolDisplayOptions;
        private readonly DynamicValue<RockMassDisplayOptions> _rockMassDisplayOptionsDv;

        /// <summary>
        /// The toolkit generates the RockMassDisplayOptions property and the
        /// OnRockMassDisplayOptionsChanged hook from this field; the field mirrors
        /// _rockMassDisplayOptionsDv.
        /// </summary>
        [ObservableProperty] private RockMassDisplayOptions rockMassDisplayOptions;

        public struct PolePlane
        {
            public Vector3 Location;
            public Quaternion Rotation;
            public float Persistence;
            public Color Color;
        }

        public RockMassPresetOptions PresetOptions
        {
            // Reads straight from the tracked view value, so after undo or redo the getter returns
            // the restored preset.
            get => _rockMassView.Value.PresetOptions;
            set
            {
                var rockMassView = _rockMassView.Value;
                rockMassView.PresetOptions = value;
                // The preset is written by copying the view value, mutating it and setting it back
                // as one named undoable step.
                _rockMassView.SetState(rockMassView).Rename("Apply preset").Do();
            }
        }

        /// <summary>
        /// One collection shared by the traverse manager and the DFN template manager; both put
        /// their entities into it.
        /// </summary>
        private readonly ObservableCollection<IVisibilityObject> _flatEntityList = [];
        /// <summary>
        /// The constructor wires every source before building the legend, because
        /// RefreshRockMassPoleCount and RefreshRockMassDfnLegend need both the populated entity
        /// groups and the legend items. Dispose reverses each subscription made here.
        /// </summary>
        public RockMassUCViewModel(Project project, ProcessedDataVM processedData, EntityManager entityManager,
            ITrackableSetItem<RockMassView> rockMassView,
            SettableState<bool> traverseGroupVisibility,
            SettableState<bool> dfnRootGroupVisibility,
            SettableState<bool> polePlanesVisible,
            SettableState<Color> polePlanesColor,
            SettableState<int> polePlanesTransparency,
            DynamicValue<WeightingSettings> weightingSettings,
            DynamicValue<GeneralSymbolDisplayOptions> generalSymbolDisplayOptions,
            DynamicValue<RockMassDisplayOptions> rockMassDisplayOptionsSource,
            SettableState<bool> showLegend,
            DipsDocumentViewModel owningDocumentView = null)
        {
            _owningDocumentView = owningDocumentView;
            _project = project;
            ProcessedData = processedData;

            ProcessedData.ProcessedDataUpdated += OnProcessedDataUpdated;
            ProcessedData.GridSelectionChangedCallback = OnGridSelectionChanged;
            _entityManager = entityManager;
            _entityManager.EntityAdded += OnEntityAdded;
            _entityManager.EntityRemoved += OnEntityRemoved;
            _rockMassViewManager = project.rockMassViewManager;
            _rockMassView = rockMassView;
            _generalSymbolDisplayOptions = generalSymbolDisplayOptions;
            _rockMassDisplayOptionsDv = rockMassDisplayOptionsSource;
            // The current value is copied before subscribing, so the view starts in step and later
            // values arrive through OnRockMassDisplayOptionsDvChanged.
            RockMassDisplayOptions = rockMassDisplayOptionsSource.Value;
            _rockMassDisplayOptionsDv.ValueChanged += OnRockMassDisplayOptionsDvChanged;

            PolePlanesEntity = new PolePlanesEntity(polePlanesVisible, polePlanesColor, polePlanesTransparency);
            DfnRootGroupEntity = new DFNRootGroupEntity(dfnRootGroupVisibility);

            var traverseGroupEntity = new TypeGroupEntity<TraverseEntity>("Traverses", traverseGroupVisibility);
            // The visibility lookup is keyed by this rock mass view and the traverse's tracked
            // item, so each view and traverse pair has its own visibility state.
            _traverseManager = new TraverseManager(_flatEntityList, traverseGroupEntity, traverseInfo =>
                _rockMassViewManager.RockMassViewTraversesEntityVisibilities.GetSettableState(_rockMassView, traverseInfo.TrackedSetItem),
                weightingSettings,
                generalSymbolDisplayOptions);

            // Per-view visibility for DFN templates, keyed the same way as the traverse
            // visibilities.
            _dfnTemplateManager = new DFNRealizationTemplateManager(
                project,
                _flatEntityList,
                DfnRootGroupEntity,
                item => _rockMassViewManager.RockMassViewDFNRealizationTemplateEntityVisibilities.GetSettableState(_rockMassView, item));

            // 1. Initial add of Rock Mass eligible traverses (insert at rock-mass-local order, not model index).
            for (var i = 0; i < _entityManager.TraversesInfos.Count; i++)
            {
                var traverseInfo = _entityManager.TraversesInfos[i];
                if (!traverseInfo.IncludeTraverseInRockMassView())
                {
                    continue;
                }
                // The insert position counts only eligible traverses that come earlier. With model
                // traverses [A eligible, B not, C eligible], A goes in at 0 and C at
                // RockMassTraverseInsertIndex(2) = 1.
                _traverseManager.AddTraverse(traverseInfo, RockMassTraverseInsertIndex(i));
            }

            // 2. Subscribe rock-mass eligibility from symbol options / plot mode, not metadata alone.
            foreach (var traverseInfo in _entityManager.TraversesInfos)
            {
                // Every traverse is subscribed, including ineligible ones, so that a later change
                // that makes a traverse eligible still brings it into the view.
                traverseInfo.TraverseDV.ValueChanged += OnTraverseInfoOrientationStateChanged;
            }

            var templateIndex = 0;
            foreach (var templateModel in _entityManager.DFNSetRealizationTemplates.GetAllTrackedStates)
            {
                // Templates are added in tracked-state order with a running index that starts at
                // 0.
                _dfnTemplateManager.AddTemplate(templateModel, templateIndex++);
            }

            _entityManager.DFNSetRealizationTemplates.OrderedAdded += OnDfnTemplateOrderedAdded;
            _entityManager.DFNSetRealizationTemplates.OrderedRemoved += OnDfnTemplateOrderedRemoved;

            _generalSymbolDisplayOptions.ValueChanged += OnGeneralSymbolDisplayOptionsChanged;

            // Properties legend content: Plot Mode + Pole Count only. Pole Persistence / Pole Tagged / Mean Bias
            // stay in their respective ViewModels (rock mass props, grid column header).
            var rockMassPropertyVms = new SimplePropertyListLegendVM();
            // A fixed label; this view shows pole planes only.
            rockMassPropertyVms.PropertyVMs.Add(new PropertyItemVM("Plot Mode", "Pole Planes"));
            // Kept as a field so that RefreshRockMassPoleCount can update its value text in place.
            _rockMassPoleCountItem = new PropertyItemVM("Pole Count", "0");
            rockMassPropertyVms.PropertyVMs.Add(_rockMassPoleCountItem);

            _dfnLegendContent = new DfnLegendTableVM();
            _dfnLegendItem = new LegendItemViewModel
            {
                Name = "DFNs",
                IsVisible = false,
                LegendContent = _dfnLegendContent,
            };
            _propertiesLegendItem = new LegendItemViewModel
            {
                Name = "Properties",
                IsVisible = true,
                LegendContent = rockMassPropertyVms,
            };
            // The legend holds Properties first and then DFNs; the DFN item starts hidden.
            LegendVM = new LegendViewModel([_propertiesLegendItem, _dfnLegendItem])
            {
                // Initial value from project settings; same shared object the other rock masses get — user toggle syncs via state apply.
                IsVisible = showLegend.Value
            };
            _showLegend = showLegend;
            _showLegend.ValueChanged += OnShowLegendChanged;
            LegendVM.PropertyChanged += OnLegendVMPropertyChanged;

            _rockMassLegendManager = new RockMassLegendManager(
                LegendVM,
                DfnRootGroupEntity,
                _rockMassView);
            LegendVM.LegendOptionsDialog = new RockMassLegendOptionsDialogVM(
                () => PresetOptions,
                preset => { PresetOptions = preset; },
                _rockMassView,
                LegendVM);

            // First count, taken after the eligible traverses above are in the group entity.
            RefreshRockMassPoleCount();

            DfnRootGroupEntity.ChildEntities.CollectionChanged += OnDfnLegendChildEntitiesChanged;
            // The cast in foreach requires every child to be a DFNRealizationTemplateEntity;
            // children added later are hooked in OnDfnLegendChildEntitiesChanged.
            foreach (DFNRealizationTemplateEntity child in DfnRootGroupEntity.ChildEntities)
            {
                child.TrackableSetItem.ValueChanged += OnDfnTemplateValueChangedForLegend;
                child.SyncStatusChanged += OnDfnEntitySyncStatusChangedForProject;
            }

            RefreshRockMassDfnLegend();

            // Viewport/app language (unit templates use units to format)
            WeakReferenceMessenger.Default.Register<UnitsChangedMessage>(this, (_, _) =>
            {
                // The P32 header and values are formatted in the current length unit, so the
                // legend is rebuilt whenever the units change.
                RefreshRockMassDfnLegend();
            });

            // The handler is registered before the request is sent, so a change message that comes
            // after the request is not lost.
            WeakReferenceMessenger.Default.Register<ActiveDocumentViewChangedMessage>(this, (r, m) =>
                OnActiveDocumentViewChanged(m));
            var req = new ActiveDocumentViewRequestMessage();
            // The request is answered synchronously by whoever owns the active document. A null or
            // different response leaves the DFN prompt switched off.
            WeakReferenceMessenger.Default.Send(req);
            var initial = req.Response as DipsDocumentViewModel;
            SetDfnDirtySubscribed(initial != null && initial.ContentViewModel == this);

            // Always subscribed, even while inactive, so that the tab hint stays current; the
            // prompt itself is still gated by _dfnDirtySubscribed.
            _project.DfnIsDirty += OnProjectDfnIsDirty;
            
            // Needed if Metadata settings are updated when the Rock Mass View is not active (e.g., switching documents)
            InvalidateDfnTabHintBindings();

            //Initial entity list
            OnTraverseEntitiesChanged();
        }

        /// <summary>
        /// Converts a model index into this view's local index by counting the eligible traverses
        /// before it. For example, with eligibility [yes, no, no, yes, yes] and globalIndex 4, the
        /// loop counts indices 0 and 3 and returns 2. The loop is also bounded by the list count,
        /// so an index past the end returns the total eligible count.
        /// </summary>
        private int RockMassTraverseInsertIndex(int globalIndex)
        {
            var rockMassCountBefore = 0;
            for (var j = 0; j < globalIndex && j < _entityManager.TraversesInfos.Count; j++)
            {
                if (_entityManager.TraversesInfos[j].IncludeTraverseInRockMassView())
                {
                    rockMassCountBefore++;
                }
            }

            return rockMassCountBefore;
        }

        public IList<TraverseEntity> RockMassTraverses => TraversesGroupEntity.ChildEntities;

        public IEnumerable<IPlanarInfo> GetRockMassPolePlanesForDisplay()
        {
            // Null means there is no processed data at all; callers such as
            // RefreshRockMassPoleCount turn that into a count of 0.
            var all = ProcessedData.GetFilteredProcessedPoles();
            if (all == null)
            {
                return null;
            }

            // The traverse set is taken once per call, but the Where is lazy: the filter runs
            // again on every enumeration against this snapshot.
            var includedTraverses = GetRockMassIncludedTraversePoleSources();
            return all.Where(p => IsRockMassPolePlaneForIncludedTraverses(p, includedTraverses));
        }

        // Poles only shown when they belong to a traverse we show — not all grid rows (DFNs, group traverses, etc.).
        private HashSet<object> GetRockMassIncludedTraversePoleSources()
        {
            // Poles are matched by the engine's traverse object rather than by entity. A shown
            // entity whose proto reference has no compute value, or whose traverse is null, adds
            // nothing, so its poles are hidden.
            var includedTraverses = new HashSet<object>();
            foreach (var traverseEntity in TraversesGroupEntity.ChildEntities)
            {
                if (!_project.dipsEngine.ProtoRef2TraverseCV.TryGetValue(
                        traverseEntity.TrackableSetItem.GetProtoReference(),
                        out var traverseCv))
                {
                    continue;
                }

                ITraverseData traverse = traverseCv.Value.Traverse;
                if (traverse == null)
                {
                    continue;
                }

                includedTraverses.Add(traverse);
            }

            return includedTraverses;
        }

        private static bool IsRockMassPolePlaneForIncludedTraverses(IPlanarInfo planar, HashSet<object> includedTraverseItd)
        {
            // A pole is shown only if it has both a location and a persistence, its Traverse is an
            // ITraverseData, and that object is in the included set.
            PoleWithExtraData plane = planar.PlanarInfo;
            if (plane.Location.HasNoValue || plane.Persistence.HasNoValue)
            {
                return false;
            }

            if (plane.Traverse is not ITraverseData)
            {
                return false;
            }

            return includedTraverseItd.Contains(plane.Traverse);
        }

        /// <summary>
        /// Raised when either the general symbol options or the rock mass display options change,
        /// so viewports can redraw.
        /// </summary>
        public event Action ViewModelDataChanged;

        private void OnGeneralSymbolDisplayOptionsChanged(GeneralSymbolDisplayOptions _)
        {
            ViewModelDataChanged?.Invoke();
        }

        private void OnRockMassDisplayOptionsDvChanged(RockMassDisplayOptions value)
        {
            // Assigning through the generated property runs OnRockMassDisplayOptionsChanged only
            // when the value differs, so unchanged values raise no redraw.
            RockMassDisplayOptions = value;
        }

        partial void OnRockMassDisplayOptionsChanged(RockMassDisplayOptions value)
        {
            ViewModelDataChanged?.Invoke();
        }

        #region Legend

        // External system point showing legend box visibility
        private void OnShowLegendChanged(bool isVisible)
        {
            // Setting IsVisible raises OnLegendVMPropertyChanged, which finds _showLegend already
            // equal and records no undo step; that check ends the loop.
            LegendVM.IsVisible = isVisible;
        }

        // LegendVM point showing legend box visibility
        private void OnLegendVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Applies a user toggle from the legend to the shared state as one named undoable
            // step, which then reaches the other rock mass views through their
            // OnShowLegendChanged.
            if (e.PropertyName == nameof(LegendVM.IsVisible))
            {
                var newVisible = LegendVM.IsVisible; 

                if (_showLegend.Value != newVisible) // no unnecessary undo stack
                {
                    _showLegend
                        .SetState(newVisible)
                        .Rename(newVisible ? "Show Legend" : "Hide Legend")
                        .Do();
                }
            }
        }

        #endregion

        public void Dispose()
        {
            _showLegend.ValueChanged -= OnShowLegendChanged;
            LegendVM.PropertyChanged -= OnLegendVMPropertyChanged;

            _rockMassLegendManager.Dispose();
            _rockMassDisplayOptionsDv.ValueChanged -= OnRockMassDisplayOptionsDvChanged;

            _generalSymbolDisplayOptions.ValueChanged -= OnGeneralSymbolDisplayOptionsChanged;
            ProcessedData.ProcessedDataUpdated -= OnProcessedDataUpdated;
            // Cleared only if the callback still points at this instance, so a view model that has
            // since installed its own callback keeps it.
            if (ProcessedData.GridSelectionChangedCallback?.Target == this)
            {
                ProcessedData.GridSelectionChangedCallback = null;
            }
            _project.DfnIsDirty -= OnProjectDfnIsDirty;
            // Clearing the flag also makes any idle callback still queued return without showing
            // the dialog.
            SetDfnDirtySubscribed(false);
            WeakReferenceMessenger.Default.UnregisterAll(this);
            foreach (var traverseInfo in _entityManager.TraversesInfos)
            {
                traverseInfo.TraverseDV.ValueChanged -= OnTraverseInfoOrientationStateChanged;
            }

            //Unsubscribe
            _entityManager.EntityAdded -= OnEntityAdded;
            _entityManager.EntityRemoved -= OnEntityRemoved;

            _entityManager.DFNSetRealizationTemplates.OrderedAdded -= OnDfnTemplateOrderedAdded;
            _entityManager.DFNSetRealizationTemplates.OrderedRemoved -= OnDfnTemplateOrderedRemoved;

            DfnRootGroupEntity.ChildEntities.CollectionChanged -= OnDfnLegendChildEntitiesChanged;
            // This view model disposes the DFN child entities after detaching its handlers from
            // each one.
            foreach (DFNRealizationTemplateEntity child in DfnRootGroupEntity.ChildEntities.ToList())
            {
                child.TrackableSetItem.ValueChanged -= OnDfnTemplateValueChangedForLegend;
                child.SyncStatusChanged -= OnDfnEntitySyncStatusChangedForProject;
                child.Dispose();
            }
        }

        private void OnActiveDocumentViewChanged(ActiveDocumentViewChangedMessage m)
        {
            var doc = m.Value as DipsDocumentViewModel;
            // Only the view model that is the active document's content enables the DFN prompt;
            // all other rock mass views switch it off.
            SetDfnDirtySubscribed(doc != null && doc.ContentViewModel == this);
        }

        // OnActive Pane: If the project DFN is dirty, show dialog then clear the IsDirty flag
        private void SetDfnDirtySubscribed(bool subscribe)
        {
            // Returns early when the state is unchanged, so repeated activation messages do not
            // queue extra checks. Turning it on queues a check, and turning it off only clears the
            // flag.
            if (subscribe == _dfnDirtySubscribed)
            {
                return;
            }

            _dfnDirtySubscribed = subscribe;
            if (subscribe)
            {
                RequestDfnDirtyPromptOnIdle();
            }
        }

        private void OnProjectDfnIsDirty()
        {
            // The hint is refreshed even when the view is inactive; only the dialog is limited to
            // the active view.
            InvalidateDfnTabHintBindings(); 
            if (_dfnDirtySubscribed)
            {
                RequestDfnDirtyPromptOnIdle();
            }
        }

        /// <summary>
        /// Defers the dialog to ApplicationIdle priority so it opens after pending UI work. With no
        /// WPF dispatcher, the dialog is attempted at once and the posted flag is not set.
        /// </summary>
        private void RequestDfnDirtyPromptOnIdle()
        {
            if (_dfnDirtyIdlePosted)
            {
                return;
            }

            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                TryShowDfnDirtyDialog();
                return;
            }

            _dfnDirtyIdlePosted = true;
            dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(OnDfnDirtyIdleCallback));
        }

        private void OnDfnDirtyIdleCallback()
        {
            // Cleared before any check so that the re-request below can post again.
            _dfnDirtyIdlePosted = false;
            if (!_dfnDirtySubscribed)
            {
                return;
            }

            // While an operation is running, the check is posted again, so it retries at each idle
            // pass until the operation manager reports idle or the view is deactivated.
            if (!_project.operationManager.isIdleState)
            {
                RequestDfnDirtyPromptOnIdle();
                return;
            }

            TryShowDfnDirtyDialog();
        }

        private void TryShowDfnDirtyDialog()
        {
            if (_inDfnDirtyDialog)
            {
                return;
            }

            // Only Dirty templates are collected, not DirtyWarned ones, so each dirty episode
            // prompts once.
            List<ITrackableSetItem<DFNRealizationTemplate>> outOfSync = _entityManager.DFNSetRealizationTemplates.GetAllTrackedStates
                .Where(x => x.GetValueRaw().SyncStaus == DFNSyncStatus.Dirty)
                .ToList();

            if (outOfSync.Count == 0)
            {
                return;
            }

            _inDfnDirtyDialog = true;
            try
            {
                // With names A, B and C, the message reads "A, B, and C are out of sync with the
                // pole data grid…", using "is" for a single name.
                List<string> dfnNames = outOfSync
                    .Select(x =>
                    {
                        var name = x.GetValueRaw().Name;
                        return string.IsNullOrEmpty(name) ? "(unnamed)" : name;
                    })
                    .ToList();

                string listText = FormatDfnNameListForMessage(dfnNames);
                string verb = dfnNames.Count == 1 ? "is" : "are";
                string msg = listText + " " + verb + " out of sync with the pole data grid. Update DFNs to view the latest changes.";

                // The dialog service is obtained through a messenger request rather than held as a
                // field.
                var dialog = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;
                bool update = dialog.ShowAffirmativeCancelMessageBox(
                    title: "Warning",
                    message: msg,
                    affirmativeButtonText: "Update DFNs",
                    cancelButtonText: "Cancel",
                    minDialogWidth: 360,
                    maxDialogWidth: 560);

                if (update)
                {
                    // Updating can change template statuses, so the loop below checks each status
                    // again before marking it.
                    _project.UpdateAllOutOfSyncDfns();
                }

                //Clear
                foreach (ITrackableSetItem<DFNRealizationTemplate> trackedEntry in outOfSync)
                {
                    var template = trackedEntry.GetValueRaw();
                    // Templates still Dirty, whether the user cancelled or the update left them
                    // dirty, become DirtyWarned, so they keep the tab hint but do not prompt
                    // again.
                    if (template.SyncStaus == DFNSyncStatus.Dirty)
                    {
                        template.SyncStaus = DFNSyncStatus.DirtyWarned; 
                        // The status is changed in place on the raw value, so subscribers must be
                        // told through NotifyValueChanged.
                        trackedEntry.NotifyValueChanged();
                    }
                }
            }
            finally
            {
                // Always reset, even if the dialog or the update throws, so that later prompts are
                // not blocked.
                _inDfnDirtyDialog = false;
            }

            RefreshRockMassDfnLegend(); //Additional protection
        }

        private void InvalidateDfnTabHintBindings()
        {
            OnPropertyChanged(nameof(ShowDfnOutOfSyncTabHint));
            // Also asks the owning document view, when there is one, to refresh its caption
            // bindings.
            _owningDocumentView?.RaiseRockMassCaptionStaleAuxBindings();
        }

        #region Legend DFN 

        /// <summary>
        /// Keeps the per-child handlers matched to the collection: removed children are unhooked
        /// and added ones hooked, then the legend is rebuilt.
        /// </summary>
        private void OnDfnLegendChildEntitiesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (DFNRealizationTemplateEntity child in e.OldItems)
                {
                    child.TrackableSetItem.ValueChanged -= OnDfnTemplateValueChangedForLegend;
                    child.SyncStatusChanged -= OnDfnEntitySyncStatusChangedForProject;
                }
            }

            if (e.NewItems != null)
            {
                foreach (DFNRealizationTemplateEntity child in e.NewItems)
                {
                    child.TrackableSetItem.ValueChanged += OnDfnTemplateValueChangedForLegend;
                    child.SyncStatusChanged += OnDfnEntitySyncStatusChangedForProject;
                }
            }

            RefreshRockMassDfnLegend();
        }

        private void OnDfnEntitySyncStatusChangedForProject(DFNSyncStatus _, DFNSyncStatus __)
        {
            // For DFN: Turns Red on pencil
            _project.RaiseDfnDirtyListeners();
        }

        private void OnDfnTemplateValueChangedForLegend(DFNRealizationTemplate _)
        {
            RefreshRockMassDfnLegend();
        }

        /// <summary>
        /// Falls back to "m" when the unit string is empty. For example, "ft" gives "ft⁻¹".
        /// </summary>
        private static string InverseLengthUnitLabel(Project project)
        {
            var unit = project.UnitsVM.LengthUnitDefinition.Unit;
            if (string.IsNullOrEmpty(unit))
            {
                unit = "m";
            }

            // superscript minus used when showing P21 and P32
            return unit + "⁻¹";
        }

        /// <summary>
        /// Formatted in the current culture, so digit grouping follows the user's locale.
        /// </summary>
        private static string FormatP30Count(DFNSetRealizationTemplate set)
        {
            var frac = set.BaecherOptions.FractureIntensity;
            return frac.Gen_RealizedFractureCount.ToString(CultureInfo.CurrentCulture);
        }

        // P32
        private string FormatP32Simulated(DFNRealizationTemplate dfn, DFNSetRealizationTemplate set)
        {
            // Project used to convert back to current display unit system (m, km, ft, etc)
            var frac = set.BaecherOptions.FractureIntensity;
            // P32 is total fracture area divided by region volume, in SI inverse metres. For
            // example, 50 m² over 100 m³ gives 0.5 m⁻¹, which shows as "0.50" in a metre project.
            // Volumes below 1e-30 show a dash instead of dividing by zero or near zero.
            var region = dfn.Region;
            var volume3D = region.Volume();
            if (volume3D < 1e-30)
            {
                return "—";
            }

            double p32InverseM = frac.Gen_TotalFractureArea / volume3D;

            // print with 2 decimal point number
            double p32DisplayUnit = DfnSiLength.InverseToProject(p32InverseM, _project.UnitsVM);
            return p32DisplayUnit.ToString("F2", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The aggregate count comes from the P30 extension over the whole DFN, not from summing
        /// the set rows here.
        /// </summary>
        private static string FormatDfnAggregateP30(DFNRealizationTemplate dfn)
        {
            var p30 = DFNRealizationTemplateExtensions.P30(dfn);
            return p30.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Rebuilds every row from scratch: one header row, then for each DFN a summary row
        /// followed by one row per set. With two DFNs of three sets and one set, that is 1 + 2 + 4
        /// = 7 rows. With no DFNs the table is simply emptied, header included.
        /// </summary>
        private void RefreshRockMassDfnLegend()
        {
            var rows = _dfnLegendContent.Rows;
            rows.Clear();

            var col = DfnRootGroupEntity.ChildEntities;
            if (col.Count == 0)
            {
                return;
            }

            string invLenUnit = InverseLengthUnitLabel(_project);

            // Columns
            rows.Add(new DfnLegendTableRowVM
            {
                RowKind = DfnLegendRowKind.Group,
                LeftText = "DFNs",
                MidText = "No. of fractures",
                RightText = $"P32 ({invLenUnit})"
            });

            foreach (DFNRealizationTemplateEntity dfnEntity in col)
            {
                DFNRealizationTemplate dfn = dfnEntity.TrackableSetItem.GetValueRaw();
                string dfnName = string.IsNullOrWhiteSpace(dfn.Name) ? "(unnamed DFN)" : dfn.Name.Trim();

                //Summary row of number of fractures and p32
                rows.Add(new DfnLegendTableRowVM
                {
                    RowKind = DfnLegendRowKind.Group,
                    LeftText = dfnName,
                    MidText = FormatDfnAggregateP30(dfn),
                    RightText = FormatDfnAggregateP32ForDfn(dfn)
                });

                for (var colIndex = 0; colIndex < dfn.Sets.Count; colIndex++)
                {
                    DFNSetRealizationTemplate set = dfn.Sets[colIndex];
                    // Unnamed sets are labelled by their one-based position, so index 1 shows as
                    // "(set 2)".
                    string setName = string.IsNullOrWhiteSpace(set.Name)
                        ? $"(set {colIndex + 1})"
                        : set.Name.Trim();

                    Color swatchColor = set.Color;
                    // ARGB hex with two digits per channel, so opaque red becomes "#FFFF0000".
                    string swatchHex = $"#{swatchColor.A:X2}{swatchColor.R:X2}{swatchColor.G:X2}{swatchColor.B:X2}";

                    rows.Add(new DfnLegendTableRowVM
                    {
                        RowKind = DfnLegendRowKind.Normal,
                        LeftText = setName,
                        MidText = FormatP30Count(set),
                        RightText = FormatP32Simulated(dfn, set),
                        SwatchColorHex = swatchHex
                    });
                }
            }
        }

        //Simulated, no real intersection calculation
        private string FormatDfnAggregateP32ForDfn(DFNRealizationTemplate dfn)
        {
            // Shows a dash when the DFN has no sets or its region volume is degenerate; otherwise
            // the aggregate P32 from the extension method is converted to the display unit.
            if (dfn.Sets.Count == 0)
            {
                return "—";
            }

            var region = dfn.Region;
            var volume3D = region.Volume();
            if (volume3D < 1e-30)
            {
                return "—";
            }

            var aggregatedP32 = DFNRealizationTemplateExtensions.P32(dfn);

            var p32DisplayUnit = DfnSiLength.InverseToProject(aggregatedP32, _project.UnitsVM);
            return p32DisplayUnit.ToString("F2", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Joins names in English list form: [] gives "DFNs", [A] gives "A", [A, B] gives "A and
        /// B", and [A, B, C] gives "A, B, and C".
        /// </summary>
        private static string FormatDfnNameListForMessage(IReadOnlyList<string> names)
        {
            if (names.Count == 0)
            {
                return "DFNs";
            }
            if (names.Count == 1)
            {
                return names[0];
            }
            if (names.Count == 2)
            {
                return names[0] + " and " + names[1];
            }

            return string.Join(", ", names.Take(names.Count - 1)) + ", and " + names[^1];
        }

        #endregion


        private void OnDfnTemplateOrderedAdded(ITrackableSetItem<DFNRealizationTemplate> item, int index)
        {
            _dfnTemplateManager.AddTemplate(item, index);
            // Ribbon commands that depend on how many DFNs exist are told to re-evaluate after
            // each add or remove.
            WeakReferenceMessenger.Default.Send(new InvalidateDfnRibbonCommandsMessage());
        }

        private void OnDfnTemplateOrderedRemoved(ITrackableSetItem<DFNRealizationTemplate> item, int index)
        {
            _dfnTemplateManager.RemoveTemplate(item, index);
            WeakReferenceMessenger.Default.Send(new InvalidateDfnRibbonCommandsMessage());
        }

        private void OnTraverseInfoOrientationStateChanged(OrientationDataSet _)
        {
            SyncRockMassTraversesToEligibility();
        }

        /// <summary>
        /// Works in two passes over the model list. The first removes traverses that are shown but
        /// no longer eligible. The second adds eligible traverses that are missing, at their
        /// rock-mass-local position. Traverses are matched by tracked-item equality. Listeners are
        /// notified once, and only when something changed.
        /// </summary>
        private void SyncRockMassTraversesToEligibility()
        {
            IReadOnlyList<EntityManager.TraverseInfo> sourceTraverses = _entityManager.TraversesInfos;
            bool traverseListChanged = false;

            //Remove from RockMassTraverses if not in TraversesGroupEntity child list
            for (var i = 0; i < sourceTraverses.Count; i++)
            {
                EntityManager.TraverseInfo traverseInfo = sourceTraverses[i];
                if (traverseInfo.IncludeTraverseInRockMassView())
                {
                    continue;
                }

                if (TraversesGroupEntity.ChildEntities.All(x => !Equals(x.TrackableSetItem, traverseInfo.TrackedSetItem)))
                {
                    continue;
                }

                _traverseManager.RemoveTraverse(traverseInfo, i);
                traverseListChanged = true;
            }

            //Insert rock-mass index skipping shape/metadata-excluded model rows (do not use model index i for Insert)
            for (var i = 0; i < sourceTraverses.Count; i++)
            {
                EntityManager.TraverseInfo traverseInfo = sourceTraverses[i];
                if (!traverseInfo.IncludeTraverseInRockMassView())
                {
                    continue;
                }

                if (TraversesGroupEntity.ChildEntities.Any(x => Equals(x.TrackableSetItem, traverseInfo.TrackedSetItem)))
                {
                    continue;
                }

                _traverseManager.AddTraverse(traverseInfo, RockMassTraverseInsertIndex(i));
                traverseListChanged = true;
            }

            if (traverseListChanged)
            {
                OnTraverseEntitiesChanged();
            }
        }

        /// <summary>
        /// Every new traverse is subscribed for later eligibility changes, but only an eligible one
        /// is added to the view and notified.
        /// </summary>
        private void OnEntityAdded(object entity, int index)
        {
            if (entity is EntityManager.TraverseInfo traverseInfo)
            {
                traverseInfo.TraverseDV.ValueChanged += OnTraverseInfoOrientationStateChanged;
                if (!traverseInfo.IncludeTraverseInRockMassView())
                {
                    return;
                }
                _traverseManager.AddTraverse(traverseInfo, RockMassTraverseInsertIndex(index));
                OnTraverseEntitiesChanged();
            }
        }

        private void OnEntityRemoved(object entity, int index)
        {
            if (entity is EntityManager.TraverseInfo traverseInfo)
            {
                // The handler is detached before removal so that a removed traverse's later value
                // changes no longer trigger a resync.
                traverseInfo.TraverseDV.ValueChanged -= OnTraverseInfoOrientationStateChanged;
                _traverseManager.RemoveTraverse(traverseInfo, index);
                OnTraverseEntitiesChanged();
            }
        }

        /// <summary>
        /// Pole count and pole-planes both depend on which traverses are shown, so each
        /// membership change refreshes both.
        /// </summary>
        private void OnTraverseEntitiesChanged()
        {
            TraverseEntitiesChanged?.Invoke(TraversesGroupEntity.ChildEntities);
            RefreshRockMassPoleCount();

            //We know now ProcessedData traverses don't match Traverse entities, so update whole thing.
            PolePlanesChanged?.Invoke(ProcessedData);
        }

        /// <summary>
        /// New processed data can change traverse eligibility, so the membership sync runs before
        /// the count and the pole-plane notification.
        /// </summary>
        private void OnProcessedDataUpdated(IProvideProcessedDipsData obj)
        {
            SyncRockMassTraversesToEligibility();
            RefreshRockMassPoleCount();
            PolePlanesChanged?.Invoke(obj);
        }

        /// <summary>
        /// Mirrors the number shown in the legend's Pole Count row and is updated only by
        /// RefreshRockMassPoleCount.
        /// </summary>
        public int PoleCount { get; private set; }

        private void RefreshRockMassPoleCount()
        {
            // Count() enumerates the lazy filter in full; a null sequence counts as 0.
            var n = GetRockMassPolePlanesForDisplay()?.Count() ?? 0;
            PoleCount = n;
            _rockMassPoleCountItem.PropertyValue = n.ToString(CultureInfo.CurrentCulture);
        }

        private void OnGridSelectionChanged(IReadOnlyList<PoleWithExtraData> selectedItems)
        {
            SelectionChanged?.Invoke(selectedItems);
        }

        //External class/knobs that build the viewports should attach here via delegate += .
        public void OnViewportSelectionChanged(
            IReadOnlyList<PoleWithExtraData> selectedPoles,
            IReadOnlyList<TraverseEntity> selectedTraverses,
            IReadOnlyList<DFNSetRealizationTemplateEntity> selectedDfnSets)
        {
            // Poles go back to the grid through its callback. Traverses and DFN sets are broadcast
            // together, traverses first, as one selection message.
            ProcessedData.RequestGridSelectionCallback?.Invoke(selectedPoles);

            var combined = new List<object>(selectedTraverses.Count + selectedDfnSets.Count);
            combined.AddRange(selectedTraverses);
            combined.AddRange(selectedDfnSets);
            WeakReferenceMessenger.Default.Send(new SelectionChangedMessage(combined));
        }

        public IList<IVisibilityObject> GetVisibilityObjects()
        {
            // The three root visibility objects, always in this order: pole planes, traverses,
            // DFNs.
            return [PolePlanesEntity, TraversesGroupEntity, DfnRootGroupEntity];
        }

        public static DFNSetRealizationTemplate GetSetModelFromIndex(DFNRealizationTemplateEntity dfnEntity,  int index) // used for hover
        {
            DFNRealizationTemplate templateModel = dfnEntity.TrackableSetItem.GetValueRaw();
            // An index out of range returns null instead of throwing, so hover code must handle
            // null.
            if (index < 0 || index >= templateModel.Sets.Count)
            {
                return null;
            }
            return templateModel.Sets[index];
        }

        // Maps a DFN set entity to its parent DFN model and the corresponding `DFNSetRealizationTemplate`
        public static DFNSetRealizationTemplate GetDfnSetTemplate(
            DFNRealizationTemplateEntity dfnEntity,
            DFNSetRealizationTemplateEntity setEntity)
        {
            return GetSetModelFromIndex(dfnEntity, setEntity.SetIndex);
        }

        /// <summary>
        /// Builds the tooltip text by the target's runtime type; any other type gives an empty
        /// string. A DFN set reads "DFN-set", then its fracture count and P32, with dashes when the
        /// set model cannot be found.
        /// </summary>
        public string BuildRockMassHoverTooltip(RockMassHoverTarget target)
        {
            switch (target)
            {
                case RockMassHoverTraverse t:
                {
                    var name = string.IsNullOrWhiteSpace(t.Traverse.Name) ? "(unnamed)" : t.Traverse.Name.Trim();
                    var tooltipBuilder = new StringBuilder();
                    tooltipBuilder.Append("Traverse");
                    tooltipBuilder.Append(Environment.NewLine);
                    tooltipBuilder.Append(Environment.NewLine);
                    tooltipBuilder.Append($"Type: {t.Traverse.TraverseType}");
                    tooltipBuilder.Append(Environment.NewLine);
                    tooltipBuilder.Append($"ID: {name}");
                    return tooltipBuilder.ToString();
                }
                case RockMassHoverPole p:
                {
                    var tooltipBuilder = new StringBuilder();
                    tooltipBuilder.Append("Pole Plane");
                    tooltipBuilder.Append(Environment.NewLine);
                    tooltipBuilder.Append(Environment.NewLine);
                    tooltipBuilder.Append($"Row ID: {p.PoleIndex}");
                    return tooltipBuilder.ToString();
                }
                case RockMassHoverDfnSet h:
                {
                    var dfnDisplayName = h.DfnEntity.TrackableSetItem.GetValueRaw()?.Name;
                    if (string.IsNullOrWhiteSpace(dfnDisplayName))
                    {
                        dfnDisplayName = "DFN";
                    }
                    else
                    {
                        dfnDisplayName = dfnDisplayName.Trim();
                    }

                    string setDisplayName = string.IsNullOrWhiteSpace(h.SetEntity.Name) ? "(unnamed set)" : h.SetEntity.Name.Trim();

                    dfnDisplayName += "-" + setDisplayName;

                    //use the tooltip lines from the wizard

                    FractureIntensity setFracture = GetDfnSetTemplate(h.DfnEntity, h.SetEntity)?.BaecherOptions.FractureIntensity;
                    string countLine = setFracture is not null
                        ? $"Number of fractures: {setFracture.Gen_RealizedFractureCount}"
                        : "Number of fractures: —";

                    // P32 here divides the set's total fracture area by the parent DFN's region
                    // volume, as in the legend's set rows.
                    var volume = h.DfnEntity.TrackableSetItem.GetValueRaw().Region.Volume();
                    string p32Unit = _project.UnitsVM.LengthUnitDefinition.Unit + "⁻¹";

                    string p32Line = setFracture is not null
                        ? $"P32 ({p32Unit}): {DfnSiLength.InverseToProject(setFracture.Gen_TotalFractureArea / volume, _project.UnitsVM):F2}"
                        : $"P32 ({p32Unit}): —";
                    var tooltipBuilder = new StringBuilder();
                    tooltipBuilder.Append($"{dfnDisplayName}");
                    tooltipBuilder.Append(Environment.NewLine);
                    tooltipBuilder.Append(Environment.NewLine);
                    tooltipBuilder.Append(countLine);
                    tooltipBuilder.Append(Environment.NewLine);
                    tooltipBuilder.Append(p32Line);
                    return tooltipBuilder.ToString();

                }
                default:
                    return "";
            }
        }

        public int EstimateImageCapacity()
        {
            // 1024 × 1024 = 1,048,576 bytes.
            return 1024 * 1024; // 1MB which is enough to contain a png or jpg.
        }

        public bool WriteImageToStream(Stream stream)
        {
            // Delegates to ViewWriteToStreamOrNull and returns false when no writer is assigned.
            return ViewWriteToStreamOrNull?.Invoke(stream) ?? false;
        }

        public Func<Stream, bool>? ViewWriteToStreamOrNull;
        public bool ApplyWeighting { get; set; }
    }
}
