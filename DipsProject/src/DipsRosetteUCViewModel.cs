/*
 * Drives a rosette plot view. It relays shared observable state (rosette view, settings, display
 * options, projection mode, legend visibility) between the document and the UI. It also keeps a
 * flat list of displayable entities: the rosette entity, user planes and tool entities. The
 * constructor subscribes to those states and to the entity manager's add/remove events. It also
 * builds the properties legend, the user plane manager and the tool manager on the same flat list.
 * Weighting and projection changes are broadcast through WeakReferenceMessenger. Dispose
 * unsubscribes everything and disposes the owned entities, and image capture goes through
 * callbacks the view assigns.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsComputeFlow.Stereonet;
using DipsData.BearingData;
using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;
using DipsProject.ViewModels.Legends;
using DipsStereonet;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using TrendPlunge = DipsData.BearingData.TrendPlunge;
using Vector2D = DipsStereonet.Vector2D;

namespace DipsProject
{
    public partial class DipsRosetteUCViewModel : ObservableObject, IAppliesWeighting, IProvideVisibiltyObjects, ITrendPlungeSource, INotifyPropertyChanged, IDisposable, IReportingConventionProvider, IHavePresetOptions<RosettePresetOptions>, ISupportsImageCapture, IOffscreenCaptureAware
    {
        /// <summary>
        /// Kept so Dispose can unsubscribe; each new value is copied into the RosetteDisplayOptions
        /// observable property.
        /// </summary>
        private readonly DynamicValue<RosettePlotDisplayOptions> _rosetteDisplayOptionsDV;
        private readonly SettableState<bool> _showLegend;
        /// <summary>
        /// Last IsWeighted value seen, so OnSettingsChanged only broadcasts real changes.
        /// </summary>
        private bool _previousIsWeighted;
        /// <summary>
        /// Makes Dispose run its body once; later calls return immediately.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Tracked view item. PresetOptions reads and writes through it, and the entity view
        /// manager is keyed by it to get this view's tool sets and user plane visibilities.
        /// </summary>
        public readonly ITrackableSetItem<RosetteView> rosetteView;
        private readonly EntityManager entityManager;
        private readonly RosetteEntityViewManager entityViewManager;
        public readonly DynamicValue<eOrientationConvention> ReportingConventionDV; // Single source of truth for convention
        public readonly ToolManager ToolManager;
        private readonly DynamicValue<IPolesProvider> polesDV;
        public readonly SettableState<RosetteSettings> settings;
        public readonly UserPlaneManager UserPlaneManager;
        public readonly ITempEntityTracker TempEntityTracker;
        public readonly ImportExportableTypeGroupEntity<IPlaneEntity> userPlaneGroupEntity;
        private readonly ImportExportableTypeGroupEntity<IGroupableVisibilityObject> toolGroupEntity;

        /// <summary>
        /// Local rosette entity, also the first entry of the flat entity list.
        /// </summary>
        private RosetteEntity rosetteEntity;

        // Legend
        private RosettePropertiesLegendVM propertiesLegend;
        public LegendViewModel LegendVM { get; }

        // ----------- ProjectionMode -----------
        public SettableState<StereonetProjectionMode> ProjectionMode { get; }

        public DipsAPI.StereonetProjectionMode ProjectionModeValue
        {
            get => ProjectionMode.Value;
            // SetState(value).Do() commits the mode into the shared state before UI listeners are
            // notified.
            set
            {
                // Use SetState to signal a consistent DSR change
                ProjectionMode.SetState(value).Do();

                // Notify any UI listeners that the property has changed
                OnPropertyChanged();
            }
        }

        public RosettePresetOptions PresetOptions
        {
            get => rosetteView.Value.PresetOptions;
            // Takes rosetteView.Value into a local, sets PresetOptions on it and commits it
            // through SetState(...).Do().
            set { var newRosetteView = rosetteView.Value; newRosetteView.PresetOptions = value; rosetteView.SetState(newRosetteView).Do(); }
        }


        /// <summary>
        /// The same instance is read by RosetteFlatEntityList and Dispose, and is handed to
        /// UserPlaneManager and ToolManager.
        /// </summary>
        private ObservableCollection<LORRAVIA.CommonCode.IVisibilityObject> flatEntityListWritable = new ObservableCollection<LORRAVIA.CommonCode.IVisibilityObject>();

        public IEnumerable<LORRAVIA.CommonCode.IVisibilityObject> RosetteFlatEntityList => flatEntityListWritable;

        public DipsRosetteUCViewModel(ITrackableSetItem<RosetteView> rosetteView,
                                      SettableState<RosetteSettings> settings,
                                      EntityManager entityManager,
                                      DynamicValue<eOrientationConvention> reportingConvention,
                                      DynamicValue<RosettePlotDisplayOptions> rosetteDisplayOptions,
                                      DynamicValue<IPolesProvider> polesProviderDV,
                                      SettableState<StereonetProjectionMode> projectionMode,
                                      SettableState<bool> userPlaneGroupVisibility,
                                      SettableState<bool> toolsGroupVisibility,
                                      SettableState<bool> textToolGroupVisibility,
                                      SettableState<bool> arrowToolGroupVisibility,
                                      SettableState<bool> lineToolGroupVisibility,
                                      SettableState<bool> polylineToolGroupVisibility,
                                      SettableState<bool> polygonToolGroupVisibility,
                                      SettableState<bool> rectangleToolGroupVisibility,
                                      SettableState<bool> ellipseToolGroupVisibility,
                                      SettableState<bool> trendLineToolGroupVisibility,
                                      RosetteEntityViewManager entityViewManager,
                                      IOperationManager operationManager,
                                      IUndoRedoManager undoRedoManager,
                                      AutogeneratedTextManager autogeneratedTextManager,
                                      SettableState<bool> showLegend)
        {
            this.entityViewManager = entityViewManager;
            this.rosetteView = rosetteView;
            this.polesDV = polesProviderDV;


            // RosettePlotDisplayOptions is a single struct saved with the document.
            this.RosetteDisplayOptions = rosetteDisplayOptions.Value;
            this._rosetteDisplayOptionsDV = rosetteDisplayOptions;
            this._rosetteDisplayOptionsDV.ValueChanged += OnRosetteDisplayOptionsDVChanged;

            this.settings = settings;

            this.ProjectionMode = projectionMode;
            this.ProjectionMode.ValueChanged += OnProjectionModeChanged;

            // Initialize tracking variables
            this._previousIsWeighted = settings.Value.IsWeighted;
            this.settings.ValueChanged += OnSettingsChanged;

            this.TempEntityTracker = new TempEntityTracker();

            // User planes
            this.userPlaneGroupEntity = new ImportExportableTypeGroupEntity<IPlaneEntity>("User Planes", userPlaneGroupVisibility, operationManager, undoRedoManager,
                import: () => ImportExportHelper.ImportUserPlanes(entityManager),
                export: () => ImportExportHelper.ExportUserPlanes(entityManager)
                );

            // Create local RosetteEntity instance - we need the local instance
            // to facilitate showing/hiding it independently
            var localRosetteEntity = new RosetteEntity(polesProviderDV, settings, rosetteDisplayOptions);

            // The rosette entity goes into the flat list before the managers receive that list, so
            // it stays at index 0.
            this.rosetteEntity = localRosetteEntity;
            this.flatEntityListWritable.Add(localRosetteEntity);

           
            this.entityManager = entityManager;
            // Later user plane additions and removals arrive through these handlers; planes that
            // already exist are added by the loop below.
            this.entityManager.EntityAdded += AddEntity;
            this.entityManager.EntityRemoved += RemoveEntity;

            // Initialize basic properties and collections
            this.ReportingConventionDV = reportingConvention;

            // For each user plane, the lambda fetches a visibility state keyed by both this
            // rosette view and the plane's tracked item, so each view holds its own plane
            // visibility.
            this.UserPlaneManager = new UserPlaneManager(entityManager, this.flatEntityListWritable, this.userPlaneGroupEntity,
                                                         (userPlaneInfo) => this.entityViewManager.RosetteViewUserPlaneEntityVisibilities.GetSettableState(this.rosetteView, userPlaneInfo.TrackedSetItem),
                                                         operationManager, undoRedoManager, this.ReportingConventionDV, this.TempEntityTracker);

            // Update user plane entities from original entity info
            for (int i = 0; i < entityManager.UserPlaneInfos.Count; ++i)
            {
                // Replays existing user planes with their list index i, through the same path the
                // EntityAdded event uses; UserPlaneManager must exist before this loop.
                AddEntity(entityManager.UserPlaneInfos[i], i);
            }


            // Create properties legend
            var isWeightedDV = settings.Map(s => s.IsWeighted);
            // Turns the entity's PlotResults property into a dynamic value through its change
            // notifications, so the legend follows plot recomputation.
            var rosetteResultsDV = LORRAVIA.CommonCode.DynamicValue.DynamicValueFromINotifyProperty(localRosetteEntity, nameof(RosetteEntity.PlotResults), () => localRosetteEntity.PlotResults);
            var numPlanesPerCircleIncrementDV = LORRAVIA.CommonCode.DynamicValue.DynamicValueFromINotifyProperty(localRosetteEntity, nameof(RosetteEntity.NumPlanesPerCircleIncrement), () => localRosetteEntity.NumPlanesPerCircleIncrement);

            // The legend gets the settings, the pole provider, the weighting flag and both
            // rosette-derived values.
            propertiesLegend = new RosettePropertiesLegendVM(settings, polesDV, isWeightedDV, rosetteResultsDV, numPlanesPerCircleIncrementDV);


            // Create legend view model with the properties legend item
            LegendVM = new LegendViewModel(new[]
            {
                new LegendItemViewModel()
                {
                    IsVisible = true,
                    Name = "Rosette Properties",
                    LegendContent = propertiesLegend
                }
            });
            // Initial visibility is set before the PropertyChanged handler is attached, so this
            // assignment is not written back into _showLegend.
            LegendVM.IsVisible = showLegend.Value;
            this._showLegend = showLegend;
            this._showLegend.ValueChanged += OnShowLegendChanged;
            LegendVM.PropertyChanged += OnLegendVMPropertyChanged;

            //Tools
            ToolManager = new ToolManager(
                flatEntityListWritable,
                entityViewManager.RosetteViewTextTools.GetStateTrackedSet(this.rosetteView),
                textToolGroupVisibility,
                entityViewManager.RosetteViewArrowTools.GetStateTrackedSet(this.rosetteView),
                arrowToolGroupVisibility,
                entityViewManager.RosetteViewLineTools.GetStateTrackedSet(this.rosetteView),
                lineToolGroupVisibility,
                entityViewManager.RosetteViewPolylineTools.GetStateTrackedSet(this.rosetteView),
                polylineToolGroupVisibility,
                entityViewManager.RosetteViewPolygonTools.GetStateTrackedSet(this.rosetteView),
                polygonToolGroupVisibility,
                entityViewManager.RosetteViewRectangleTools.GetStateTrackedSet(this.rosetteView),
                rectangleToolGroupVisibility,
                entityViewManager.RosetteViewEllipseTools.GetStateTrackedSet(this.rosetteView),
                ellipseToolGroupVisibility,
                entityViewManager.RosetteViewTrendLineTools.GetStateTrackedSet(this.rosetteView),
                trendLineToolGroupVisibility,
                projectionMode,
                operationManager,
                undoRedoManager,
                autogeneratedTextManager,
                this.ReportingConventionDV,
                this.TempEntityTracker
            );

            // Tools
            this.toolGroupEntity = new ImportExportableTypeGroupEntity<IGroupableVisibilityObject>("Tools", toolsGroupVisibility, operationManager, undoRedoManager,
                    import: () => ImportExportHelper.ImportTools(this.ToolManager),
                    export: () => ImportExportHelper.ExportTools(this.ToolManager)
                );

            // Eight tool groups become children of the "Tools" group; the order of these Add calls
            // sets the child order.
            toolGroupEntity.ChildEntities.Add(ToolManager.TrendLineToolGroupEntity);
            toolGroupEntity.ChildEntities.Add(ToolManager.TextToolGroupEntity);
            toolGroupEntity.ChildEntities.Add(ToolManager.ArrowToolGroupEntity);
            toolGroupEntity.ChildEntities.Add(ToolManager.LineToolGroupEntity);
            toolGroupEntity.ChildEntities.Add(ToolManager.RectangleToolGroupEntity);
            toolGroupEntity.ChildEntities.Add(ToolManager.EllipseToolGroupEntity);
            toolGroupEntity.ChildEntities.Add(ToolManager.PolylineToolGroupEntity);
            toolGroupEntity.ChildEntities.Add(ToolManager.PolygonToolGroupEntity);
        }

        public void Dispose()
        {
            // Repeated Dispose calls stop here, so handlers are not removed twice and entities are
            // not disposed twice.
            if (this._disposed)
            {
                return;
            }

            this._disposed = true;
            // Runs the view's cleanup once and drops the delegate so it cannot run again.
            this.ViewCleanupCallback?.Invoke();
            this.ViewCleanupCallback = null;

            // Removes every handler attached in the constructor; otherwise the shared states and
            // entity manager would keep this object reachable and keep calling into it.
            this._rosetteDisplayOptionsDV.ValueChanged -= OnRosetteDisplayOptionsDVChanged;
            this.ProjectionMode.ValueChanged -= OnProjectionModeChanged;
            this.settings.ValueChanged -= OnSettingsChanged;
            this._showLegend.ValueChanged -= OnShowLegendChanged;
            this.LegendVM.PropertyChanged -= OnLegendVMPropertyChanged;
            this.entityManager.EntityAdded -= AddEntity;
            this.entityManager.EntityRemoved -= RemoveEntity;

            propertiesLegend?.Dispose();

            // Dispose of all flat entity list entities that implement IDisposable
            foreach (var entity in this.RosetteFlatEntityList)
            {
                if (entity is IDisposable disposableEntity)
                {
                    disposableEntity.Dispose();
                }
            }

            // The two group entities are disposed after their member entities.
            this.userPlaneGroupEntity.Dispose();
            this.toolGroupEntity.Dispose();
        }

        //ISupportsImageCapture, IOffscreenCaptureAware additions for Rosette
        public Func<Stream, bool>? WriteImageToStreamCallback { set; get; }
        public Func<int>? EstimateImageCapacityCallback { set; get; }
        public Action? ViewCleanupCallback { set; get; }

        /// <summary>Snapshots the capture callbacks; the returned action restores them.</summary>
        public Action GetCallbackRestoreAction()
        {
            // Captures the current delegates, so a caller can swap in temporary ones and later
            // restore these.
            var savedWrite = WriteImageToStreamCallback;
            var savedEstimate = EstimateImageCapacityCallback;
            return () =>
            {
                WriteImageToStreamCallback = savedWrite;
                EstimateImageCapacityCallback = savedEstimate;
            };
        }
        public int EstimateImageCapacity()
        {
            // Falls back to 1048576 bytes when no estimate callback is set.
            return EstimateImageCapacityCallback?.Invoke() ?? 1048576; // 1MB
        }
        public bool WriteImageToStream(Stream stream)
        {
            // A null stream returns false without calling the callback; false is also returned
            // when no write callback is set.
            if (stream is null)
                return false;
            return WriteImageToStreamCallback?.Invoke(stream) ?? false;
        }


        public DipsAPI.eOrientationConvention ReportingConvention => ReportingConventionDV.Value;


        /// <summary>
        /// The toolkit generates the public RosetteDisplayOptions property with change notification
        /// from this field; Orientation and Logical below work the same way.
        /// </summary>
        [ObservableProperty]
        private RosettePlotDisplayOptions rosetteDisplayOptions;

        [ObservableProperty]
        private Maybe<TrendPlunge> orientation;

        [ObservableProperty]
        private Maybe<Vector2D> logical;

        private void AddEntity(object entity, int ind)
        {
            // Entities other than UserPlaneInfo are ignored; the index is forwarded unchanged.
            if (entity is EntityManager.UserPlaneInfo userPlaneInfo)
            {
                UserPlaneManager.AddUserPlane(userPlaneInfo, ind, false);
            }
        }

        private void RemoveEntity(object entity, int ind)
        {
            // Mirrors AddEntity: only user planes are handled, using the index from the event.
            if (entity is EntityManager.UserPlaneInfo userPlaneInfo)
            {
                UserPlaneManager.RemoveUserPlane(userPlaneInfo, ind);
            }
        }

        /// <summary>
        /// Returns the user plane and tool group entities
        /// </summary>
        public System.Collections.Generic.IList<LORRAVIA.CommonCode.IVisibilityObject> GetVisibilityObjects()
        {
            // A new list on each call, with the user plane group first and the tools group second;
            // the rosette entity is not included.
            var visibilityObjects = new List<LORRAVIA.CommonCode.IVisibilityObject>();
            visibilityObjects.Add(this.userPlaneGroupEntity);
            visibilityObjects.Add(this.toolGroupEntity);
            return visibilityObjects;
        }

        public bool ApplyWeighting
        {
            get => settings.Value.IsWeighted;
            set
            {
                // The settings are deep-cloned first, so the object held by the state is not
                // changed before SetState commits the new one under the label "Weighted".
                var updatedSettings = ProtoBuf.Serializer.DeepClone(settings.Value);
                updatedSettings.IsWeighted = value;
                this.settings.SetState(updatedSettings).Rename("Weighted").Do();
                // Send a message notifying all other Rosette UCs that the weighting
                // value has changed
                WeakReferenceMessenger.Default.Send(new IsWeightedChangedMessage(value, this));
            }
        }

        // Handles display options changes from the scripting engine
        private void OnRosetteDisplayOptionsDVChanged(RosettePlotDisplayOptions value)
        {
            // Assigning through the generated property raises change notification for the UI.
            RosetteDisplayOptions = value;
        }

        // Handles settings changes for tracking purposes  
        private void OnSettingsChanged(RosetteSettings newSettings)
        {
            // Track IsWeighted changes from ALL sources (UI, Scripting, etc.)
            if (newSettings.IsWeighted != _previousIsWeighted)
            {
                _previousIsWeighted = newSettings.IsWeighted;
                WeakReferenceMessenger.Default.Send(new IsWeightedChangedMessage(newSettings.IsWeighted, this));
            }
        }

        // Handles projection mode changes
        private void OnProjectionModeChanged(StereonetProjectionMode mode)
        {
            // Broadcasts every projection mode change, with this view model as the sender.
            WeakReferenceMessenger.Default.Send(new ProjectionModeChangedMessage(mode, this));
        }

        // ShowLegend changes from scripting engine
        private void OnShowLegendChanged(bool isVisible)
        {
            // Setting IsVisible raises PropertyChanged, which reaches OnLegendVMPropertyChanged;
            // that handler writes nothing when the values already match.
            LegendVM.IsVisible = isVisible;
        }

        // Handle legend visibility changes from UI
        private void OnLegendVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsVisible changes matter; other legend properties are ignored.
            if (e.PropertyName == nameof(LegendViewModel.IsVisible))
            {
                var newLegendVisibility = LegendVM.IsVisible;
                if (this._showLegend.Value != newLegendVisibility)
                {
                    // Commits the UI change into the shared state, labelled "Show Legend" or "Hide
                    // Legend" to match the new value.
                    this._showLegend.SetState(newLegendVisibility).Rename(newLegendVisibility ? "Show Legend" : "Hide Legend").Do();
                }
            }
        }
    }
}
