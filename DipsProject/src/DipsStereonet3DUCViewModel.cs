/*
 * Builds the 3D stereonet's view model by turning shared dynamic values and settable states into
 * entity objects, in a fixed order: poles, intersections and contours first, then the entries of
 * four managers, then the overlay and two global planes, all gathered in one flat list. The
 * managers receive that same list and add or remove their own entries when the entity manager
 * reports changes, so it is shared, live state. The constructor then builds the legend, keeps its
 * visibility in step with a stored state, and forwards weighting and vector-mode changes as
 * messenger messages. Dispose undoes each subscription before disposing entities and legends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;
using DipsProject.ViewModels.Legends;
using LORRAVIA.CommonCode;
using eVectorMode = DipsAPI.eVectorMode;

namespace DipsProject
{
	/// <summary>
	/// The 3D stereonet view: the 2D view's poles, intersections, contours, planes, set and fold
	/// windows, traverses, global planes and overlay, without the 2D-only kinematic analysis,
	/// projection and annotative tools. Each item's visibility is stored against this view.
	/// </summary>
	public partial class DipsStereonet3DUCViewModel : ObservableObject, IProvideVisibiltyObjects, IAppliesWeighting, IVectorModeSettings, IReportingConventionProvider, IHavePresetOptions<Stereonet3DPresetOptions>, IDisposable, IDipsStereonet3DViewModel
	{
		/// <summary>
		/// Holds the Properties, Contours and Major Planes legend items, in that order.
		/// </summary>
		public LegendViewModel LegendVM { get; }

		private readonly Stereonet3DPropertiesLegendVM propertiesLegend;
		private readonly ContourLegendVM contourLegend;
		private readonly MajorPlanesLegendVM majorPlanesLegend;
		private readonly Stereonet3DLegendManager legendManager;
		/// <summary>
		/// Kept only so Dispose can detach the handler it subscribes to.
		/// </summary>
		private readonly DynamicValue<Stereonet3DDisplayOptions> _displayOptionsDV;
		/// <summary>
		/// Two-way link with LegendVM.IsVisible: a change to the state is copied to the legend, and
		/// a change made on the legend is written back as an undoable step.
		/// </summary>
		private readonly SettableState<bool> _showLegend;

		/// <summary>
		/// Makes a second Dispose call return at once instead of unsubscribing and disposing twice.
		/// </summary>
		private bool _disposed;

		public readonly ITrackableSetItem<Stereonet3DView> stereonet3DView;
		private readonly EntityManager entityManager;
		private readonly ProcessedDataVM processedDataVM;
		public readonly DynamicValue<eOrientationConvention> ReportingConventionDV;
		public readonly PoleEntity poleEntity;
		public readonly IntersectionEntity intersectionEntity;
		public readonly ContourEntity contourEntity;
		public readonly StereonetOverlayEntity stereonetOverlayEntity;
		public readonly TypeGroupEntity<ISetWindowEntity> setWindowGroupEntity;
		public readonly TypeGroupEntity<SetEntity> setGroupEntity;
		public readonly TypeGroupEntity<IFoldWindowEntity> foldWindowGroupEntity;
		public readonly TypeGroupEntity<FoldEntity> bestFitFoldPlaneGroupEntity;
		public readonly TypeGroupEntity<IPlaneEntity> userPlaneGroupEntity;
		public readonly TypeGroupEntity<TraverseEntity> traverseGroupEntity;
		public readonly UserPlaneManager UserPlaneManager;
		public readonly SetManager SetManager;
		public readonly FoldManager FoldManager;
		private readonly TraverseManager traverseManager;
		public readonly ITempEntityTracker TempEntityTracker;
		private readonly GlobalMeanPlaneEntity globalMeanPlaneEntity;
		private readonly GlobalBestFitPlaneEntity globalBestFitPlaneEntity;

		/// <summary>
		/// Passed to every manager, which add and remove their own entries, so its contents change
		/// after construction; FlatEntityList exposes it without the write access.
		/// </summary>
		private readonly ObservableCollection<IVisibilityObject> flatEntityListWritable = new ObservableCollection<IVisibilityObject>();

		public DipsStereonet3DUCViewModel(ITrackableSetItem<Stereonet3DView> stereonet3DView, DynamicValue<IPolesProvider> polesProviderDV, DynamicValue<ComputeIntersections> intersectionsDV,
			DynamicValue<ComputeSets> setsDV, DynamicValue<ComputeFolds> foldsDV, DynamicValue<eOrientationConvention> reportingConvention,
			DynamicValue<Stereonet3DDisplayOptions> displayOptions, DynamicValue<GeneralSymbolDisplayOptions> symbolDisplayOptions, DynamicValue<WeightingSettings> weightingSettingsDv,
			EntityManager entityManager, SettableState<bool> isWeighted, SettableState<PoleEntityOptions> polesOptions, SettableState<SymbolicSettings> symbolicSettings,
			SettableState<eIntersectionType> intersectionType, SettableState<SetVersusSet> setVersusSet, SettableState<bool> polesVisibility, SettableState<bool> intersectionsVisibility,
			SettableState<eVectorMode> vectorMode, SettableState<VectorDensityContourSettings> poleVectorDensityContourSettings,
			SettableState<VectorDensityContourSettings> intersectionVectorDensityContourSettings, SettableState<QuantitativeContourSettings> quantitativeContourSettings,
			SettableState<eContourType> contourType, SettableState<ContourOptions> poleVectorDensityContourOptions, SettableState<ContourOptions> intersectionVectorDensityContourOptions,
			SettableState<ContourOptions> quantitativeContourOptions, SettableState<bool> contoursVisibility, ProcessedDataVM processedData,
			SettableState<bool> userPlaneGroupVisibility, SettableState<bool> setWindowGroupVisibility, SettableState<bool> meanSetPlaneGroupVisibility,
			SettableState<bool> traverseGroupVisibility, SettableState<bool> foldWindowGroupVisibility, SettableState<bool> bestFitFoldPlaneGroupVisibility,
			SettableState<GlobalPlaneEntityVisibility> globalMeanPlaneEntityVisibility, SettableState<GlobalPlaneEntityVisibility> globalBestFitPlaneEntityVisibility,
			SettableState<StereonetOverlaySettings> overlaySettings, SettableState<bool> overlayVisibility,
			Stereonet3DEntityViewManager entityViewManager, IOperationManager operationManager, IUndoRedoManager undoRedoManager, SettableState<bool> showLegend)
		{
			this.stereonet3DView = stereonet3DView;
			// One tracker per view, handed to the user plane, set and fold managers so they share
			// it.
			this.TempEntityTracker = new TempEntityTracker();
			this.VectorMode = vectorMode;
			this.IsWeighted = isWeighted;
			// Both handlers are removed in Dispose; each turns a change into a messenger message.
			this.IsWeighted.ValueChanged += OnIsWeightedChanged;
			this.VectorMode.ValueChanged += OnVectorModeChanged;

			// The property is seeded with the current value before the handler is attached, so it
			// holds a value before the first change arrives.
			this.DisplayOptions = displayOptions.Value;
			this._displayOptionsDV = displayOptions;
			this._displayOptionsDV.ValueChanged += OnDisplayOptionsDVChanged;

			// The group entities must exist before the managers below, which take them as
			// constructor arguments.
			this.userPlaneGroupEntity = new TypeGroupEntity<IPlaneEntity>("User Planes", userPlaneGroupVisibility);
			this.setWindowGroupEntity = new TypeGroupEntity<ISetWindowEntity>("Set Windows", setWindowGroupVisibility);
			this.setGroupEntity = new TypeGroupEntity<SetEntity>("Mean Set Planes", meanSetPlaneGroupVisibility);
			this.foldWindowGroupEntity = new TypeGroupEntity<IFoldWindowEntity>("Fold Windows", foldWindowGroupVisibility);
			this.bestFitFoldPlaneGroupEntity = new TypeGroupEntity<FoldEntity>("Best Fit Fold Planes", bestFitFoldPlaneGroupVisibility);
			this.traverseGroupEntity = new TypeGroupEntity<TraverseEntity>("Traverses", traverseGroupVisibility);

			// As in the 2D view, the symbolic mode follows both the symbolic settings and the poles.
			var symbolicDV = symbolicSettings.CachedDV().And(polesProviderDV).Map(tuple => SymbolicPoleHelper.GetSymbolicMode(tuple.Item1, processedData))
					.CachedDV();

			// The last argument reads LegendSymbols from the symbolic settings' current value
			// once, here, while the other inputs are passed as dynamic values.
			this.poleEntity = new PoleEntity(polesProviderDV, polesVisibility, polesOptions, vectorMode,
					symbolDisplayOptions.Map(x => x.PoleVectors), symbolDisplayOptions.Map(x => x.DipVectors), symbolDisplayOptions.Map(x => x.CriticalVectors), symbolicDV,
					SymbolicPoleHelper.GetSymbolicBySetMode(entityManager.SetInfos, symbolicSettings.Value.LegendSymbols,
							symbolDisplayOptions.Map(x => x.PoleVectors)));
			this.flatEntityListWritable.Add(this.poleEntity);

			this.intersectionEntity = new IntersectionEntity(intersectionsDV, isWeighted, intersectionType, setVersusSet, intersectionsVisibility, symbolDisplayOptions.Map(x => x.IntersectionGrid), symbolDisplayOptions.Map(x => x.IntersectionOther), symbolDisplayOptions.Map(x => x.CriticalIntersectionGrid), symbolDisplayOptions.Map(x => x.CriticalIntersectionOther), entityManager.Sets);
			// The estimate is computed only when the intersection entity calls the delegate, and
			// it reads poleEntity, which is why the assignment follows the pole entity's creation.
			intersectionEntity.EstimatedIntersectionCountProvider = () => StereonetViewModelHelpers.GetEstimatedIntersectionCount(poleEntity);
			this.flatEntityListWritable.Add(this.intersectionEntity);

			// Contours are built from both the poles and every pole intersection, so they can be
			// drawn for either vector mode.
			this.contourEntity = new ContourEntity(polesProviderDV, intersectionsDV.Bind(x => x.AllPoleIntersections), intersectionsDV, vectorMode, isWeighted, poleVectorDensityContourSettings, intersectionVectorDensityContourSettings, quantitativeContourSettings, contourType, poleVectorDensityContourOptions, intersectionVectorDensityContourOptions, quantitativeContourOptions, contoursVisibility, processedData, operationManager, undoRedoManager);
			this.flatEntityListWritable.Add(this.contourEntity);

			this.ReportingConventionDV = reportingConvention;
			this.entityManager = entityManager;
			// Later additions and removals reach AddEntity and RemoveEntity through these events;
			// entries that already exist are replayed by the loops below.
			this.entityManager.EntityAdded += AddEntity;
			this.entityManager.EntityRemoved += RemoveEntity;
			// Each manager gets a lambda that looks up the visibility state of a tracked item for
			// this particular view, which is how one plane can be shown in one view and hidden in
			// another.
			this.UserPlaneManager = new UserPlaneManager(entityManager, flatEntityListWritable, this.userPlaneGroupEntity, (EntityManager.UserPlaneInfo userPlaneInfo) => entityViewManager.Stereonet3DViewUserPlaneEntityVisibilities.GetSettableState(stereonet3DView, userPlaneInfo.TrackedSetItem), operationManager, undoRedoManager, this.ReportingConventionDV, TempEntityTracker);
			this.SetManager = new SetManager(entityManager, flatEntityListWritable, this.setWindowGroupEntity, this.setGroupEntity, (EntityManager.SetInfo setInfo) => entityViewManager.Stereonet3DViewSetWindowEntityVisibilities.GetSettableState(stereonet3DView, setInfo.TrackedSetItem), (EntityManager.SetInfo setInfo) => entityViewManager.Stereonet3DViewMeanSetPlaneEntityVisibilities.GetSettableState(stereonet3DView, setInfo.TrackedSetItem), setsDV, IsWeighted, operationManager, undoRedoManager, this.ReportingConventionDV, vectorMode, TempEntityTracker, entityManager.GetPolesForFilter);
			this.traverseManager = new TraverseManager(flatEntityListWritable, this.traverseGroupEntity, (EntityManager.TraverseInfo traverseInfo) => entityViewManager.Stereonet3DViewTraversesEntityVisibilities.GetSettableState(stereonet3DView, traverseInfo.TrackedSetItem), weightingSettingsDv, symbolDisplayOptions);
			this.FoldManager = new FoldManager(entityManager, flatEntityListWritable, this.foldWindowGroupEntity, this.bestFitFoldPlaneGroupEntity, (EntityManager.FoldInfo foldInfo) => entityViewManager.Stereonet3DViewFoldWindowEntityVisibilities.GetSettableState(stereonet3DView, foldInfo.TrackedSetItem), (EntityManager.FoldInfo foldInfo) => entityViewManager.Stereonet3DViewFoldEntityVisibilities.GetSettableState(stereonet3DView, foldInfo.TrackedSetItem), foldsDV, IsWeighted, operationManager, undoRedoManager, this.ReportingConventionDV, vectorMode, TempEntityTracker);

			// Replays the entries already in the entity manager, in the order folds, sets, user
			// planes, traverses, passing each one's index in its own list so the managers place it
			// as an added event would.
			for (int i = 0; i < entityManager.FoldInfos.Count; i++)
				AddEntity(entityManager.FoldInfos[i], i);
			for (int i = 0; i < entityManager.SetInfos.Count; i++)
				AddEntity(entityManager.SetInfos[i], i);
			for (int i = 0; i < entityManager.UserPlaneInfos.Count; i++)
				AddEntity(entityManager.UserPlaneInfos[i], i);
			for (int i = 0; i < entityManager.TraversesInfos.Count; i++)
				AddEntity(entityManager.TraversesInfos[i], i);

			// The overlay and the global planes are appended only after the replay has run.
			this.stereonetOverlayEntity = new StereonetOverlayEntity(overlayVisibility, overlaySettings, operationManager, undoRedoManager);
			this.flatEntityListWritable.Add(this.stereonetOverlayEntity);

			// Both the unweighted and the weighted global mean plane outputs are passed in, with
			// isWeighted to choose between them; the best-fit plane below is built the same way
			// from the fold outputs.
			this.globalMeanPlaneEntity = new GlobalMeanPlaneEntity(setsDV.Bind(x => x.UnweightedGlobalMeanPlaneOutput), setsDV.Bind(x => x.WeightedGlobalMeanPlaneOutput), isWeighted, globalMeanPlaneEntityVisibility, entityManager.GlobalMeanPlaneColor);
			this.flatEntityListWritable.Add(this.globalMeanPlaneEntity);
			this.globalBestFitPlaneEntity = new GlobalBestFitPlaneEntity(foldsDV.Bind(x => x.UnweightedGlobalBestFitPlaneOutput), foldsDV.Bind(x => x.WeightedGlobalBestFitPlaneOutput), isWeighted, globalBestFitPlaneEntityVisibility, entityManager.GlobalBestFitPlaneColor);
			this.flatEntityListWritable.Add(this.globalBestFitPlaneEntity);

			// Wraps an INotifyPropertyChanged property as a dynamic value so the legend is told
			// when the intersection total changes.
			var totalIntersectionsForCurrentWeighting = DynamicValue.DynamicValueFromINotifyProperty(intersectionEntity, nameof(IntersectionEntity.TotalIntersectionsForCurrentWeighting), () => intersectionEntity.TotalIntersectionsForCurrentWeighting);

			// The vector count pairs the weighted total, rounded half away from zero, with the raw
			// number of poles, as in the 2D view.
			this.propertiesLegend = new Stereonet3DPropertiesLegendVM(vectorMode, polesProviderDV.And(isWeighted).Map(tuple =>
					{
						var (polesProvider, weighted) = tuple;
						// For example, weighted quantities of 1.5 and 1.0 sum to 2.5, which rounds
						// to 3 here, where the default midpoint rule would give 2; the second
						// element counts the same 2 poles as 2. GetAllPoles is called once for
						// each figure.
						var totalPoles = (int)Math.Round(polesProvider.GetAllPoles().Sum(x => x.GetQuantity(weighted)), MidpointRounding.AwayFromZero);
						return (totalPoles, polesProvider.GetAllPoles().Count());
					}), isWeighted, DynamicValue.DynamicValueFromINotifyProperty(intersectionEntity, nameof(IntersectionEntity.IsVisible),
						() => intersectionEntity.IsVisible), intersectionType, totalIntersectionsForCurrentWeighting, weightingSettingsDv.Map(ws => ws.MinimumBiasAngle.Degrees));
			this.contourLegend = new ContourLegendVM(this.contourEntity);
			this.majorPlanesLegend = new MajorPlanesLegendVM(this.UserPlaneManager, this.SetManager, globalMeanPlaneEntity, globalBestFitPlaneEntity, isWeighted, reportingConvention);

			// Only the Properties item starts shown; Contours and Major Planes start hidden.
			var propertiesItem = new LegendItemViewModel { IsVisible = true, Name = "Properties", LegendContent = this.propertiesLegend };
			var contourItem = new LegendItemViewModel { IsVisible = false, Name = "Contours", LegendContent = this.contourLegend };
			var majorPlanesItem = new LegendItemViewModel { IsVisible = false, Name = "Major Planes", LegendContent = this.majorPlanesLegend };
			this.LegendVM = new LegendViewModel([propertiesItem, contourItem, majorPlanesItem]);
			// The legend's visibility is set before its PropertyChanged handler is attached, so
			// this first assignment does not record an undo step.
			this.LegendVM.IsVisible = showLegend.Value;
			_showLegend = showLegend;
			_showLegend.ValueChanged += OnShowLegendChanged;
			this.LegendVM.PropertyChanged += OnLegendVMPropertyChanged;

			// Receives the legend, its three content view models, the contour entity and the view,
			// and is disposed last in Dispose.
			legendManager = new Stereonet3DLegendManager(this.LegendVM, this.propertiesLegend, this.contourLegend, this.majorPlanesLegend, this.contourEntity, stereonet3DView);
			// The dialog gets getter and setter delegates for PresetOptions, so a preset chosen
			// there goes through the undoable setter below.
			this.LegendVM.LegendOptionsDialog = new Stereonet3DLegendOptionsDialogVM(() => this.PresetOptions, (preset) => { this.PresetOptions = preset; }, stereonet3DView, this.LegendVM);

			this.processedDataVM = processedData;
			// ProcessedDataUpdated is a delegate property, not an event, so the handler is
			// combined with + and assigned back; Dispose removes it the same way with -.
			this.processedDataVM.ProcessedDataUpdated = this.processedDataVM.ProcessedDataUpdated + OnProcessedDataUpdated;
		}

		/// <summary>
		/// Unsubscribes every handler first, so no change arriving during teardown reaches an
		/// entity that is already disposed, then disposes the flat list's entries, the six group
		/// entities and the legend objects.
		/// </summary>
		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;

			this.IsWeighted.ValueChanged -= OnIsWeightedChanged;
			this.VectorMode.ValueChanged -= OnVectorModeChanged;
			this._displayOptionsDV.ValueChanged -= OnDisplayOptionsDVChanged;
			this._showLegend.ValueChanged -= OnShowLegendChanged;
			this.LegendVM.PropertyChanged -= OnLegendVMPropertyChanged;
			this.entityManager.EntityAdded -= AddEntity;
			this.entityManager.EntityRemoved -= RemoveEntity;
			if (this.processedDataVM != null)
				this.processedDataVM.ProcessedDataUpdated = this.processedDataVM.ProcessedDataUpdated - OnProcessedDataUpdated;

			// Only entries that implement IDisposable are disposed; the others are left as they
			// are.
			foreach (var entity in flatEntityListWritable)
			{
				if (entity is IDisposable disposable)
					disposable.Dispose();
			}

			userPlaneGroupEntity.Dispose();
			setWindowGroupEntity.Dispose();
			setGroupEntity.Dispose();
			foldWindowGroupEntity.Dispose();
			bestFitFoldPlaneGroupEntity.Dispose();
			traverseGroupEntity.Dispose();
			propertiesLegend.Dispose();
			contourLegend.Dispose();
			majorPlanesLegend.Dispose();
			legendManager.Dispose();
		}

		/// <summary>
		/// Reads the convention at each call rather than keeping a copy.
		/// </summary>
		public eOrientationConvention ReportingConvention => ReportingConventionDV.Value;

		public Stereonet3DPresetOptions PresetOptions
		{
			get => this.stereonet3DView.Value.PresetOptions;
			set
			{
				// Takes the view's current value, replaces its preset and submits it as one
				// undoable operation named Apply preset.
				Stereonet3DView view = this.stereonet3DView.Value;
				view.PresetOptions = value;
				this.stereonet3DView.SetState(view).Rename("Apply preset").Do();
			}
		}

		/// <summary>
		/// The toolkit generates a DisplayOptions property that raises PropertyChanged;
		/// OnDisplayOptionsDVChanged writes to it each time the source value changes.
		/// </summary>
		[ObservableProperty]
		private Stereonet3DDisplayOptions displayOptions;

		/// <summary>
		/// A live view of the shared list, so it also shows entries the managers add or remove
		/// later.
		/// </summary>
		public IEnumerable<IVisibilityObject> FlatEntityList => this.flatEntityListWritable;

		/// <summary>
		/// The fixed top-level visibility objects, groups rather than their children.
		/// </summary>
		public IList<IVisibilityObject> GetVisibilityObjects() => new List<IVisibilityObject>
		{
			this.poleEntity, this.intersectionEntity, this.contourEntity, this.setWindowGroupEntity, this.setGroupEntity,
			this.userPlaneGroupEntity, this.foldWindowGroupEntity, this.bestFitFoldPlaneGroupEntity, this.traverseGroupEntity,
			this.globalMeanPlaneEntity, this.globalBestFitPlaneEntity, this.stereonetOverlayEntity
		};

		public bool ApplyWeighting
		{
			get => this.IsWeighted.Value;
			// The setter submits the change as an operation through SetState and Do instead of
			// writing the value directly.
			set => this.IsWeighted.SetState(value).Do();
		}

		public SettableState<bool> IsWeighted { get; }

		public SettableState<eVectorMode> VectorMode { get; }

		/// <summary>
		/// Sends each entity manager entry to the manager for its type; an object of any other type
		/// is ignored. ind is the entry's position in its own list in the entity manager.
		/// </summary>
		private void AddEntity(object entity, int ind)
		{
			switch (entity)
			{
				case EntityManager.UserPlaneInfo userPlaneInfo:
					this.UserPlaneManager.AddUserPlane(userPlaneInfo, ind, true);
					break;
				case EntityManager.SetInfo setInfo:
					this.SetManager.AddSetWindowAndSetResults(setInfo, ind);
					break;
				case EntityManager.FoldInfo foldInfo:
					this.FoldManager.AddFoldWindowAndFoldResults(foldInfo, ind);
					break;
				case EntityManager.TraverseInfo traverseInfo:
					this.traverseManager.AddTraverse(traverseInfo, ind);
					break;
			}
		}

		/// <summary>
		/// Mirrors AddEntity, sending the removed entry and its former index to the matching
		/// manager; other types are ignored.
		/// </summary>
		private void RemoveEntity(object entity, int ind)
		{
			switch (entity)
			{
				case EntityManager.UserPlaneInfo userPlaneInfo:
					this.UserPlaneManager.RemoveUserPlane(userPlaneInfo, ind);
					break;
				case EntityManager.SetInfo setInfo:
					this.SetManager.RemoveSetWindowAndSetResults(setInfo, ind);
					break;
				case EntityManager.FoldInfo foldInfo:
					this.FoldManager.RemoveFoldWindowAndFoldResults(foldInfo, ind);
					break;
				case EntityManager.TraverseInfo traverseInfo:
					this.traverseManager.RemoveTraverse(traverseInfo, ind);
					break;
			}
		}

		/// <summary>
		/// The processed data argument is not used; only the poles' appearance is invalidated, and
		/// the null-conditional covers a call made while poleEntity is still unset.
		/// </summary>
		private void OnProcessedDataUpdated(IProvideProcessedDipsData? processedData)
		{
			poleEntity?.InvalidateAppearance();
		}

		private void OnIsWeightedChanged(bool value)
		{
			// The message carries this view model as its sender, so receivers can tell which view
			// the change came from.
			WeakReferenceMessenger.Default.Send(new IsWeightedChangedMessage(value, this));
		}

		private void OnVectorModeChanged(eVectorMode value)
		{
			// Sent in the same way as the weighting message, with this view model as the sender.
			WeakReferenceMessenger.Default.Send(new VectorModeChangedMessage(value, this));
		}

		private void OnDisplayOptionsDVChanged(Stereonet3DDisplayOptions value)
		{
			// Writing the generated property raises PropertyChanged, which is how bindings learn
			// of new display options.
			this.DisplayOptions = value;
		}

		private void OnShowLegendChanged(bool isVisible)
		{
			// Assigning here raises the legend's PropertyChanged, which OnLegendVMPropertyChanged
			// then finds already matches the state.
			this.LegendVM.IsVisible = isVisible;
		}

		/// <summary>
		/// A visibility change made on the legend itself is stored as a named, undoable step; the
		/// equality check stops the echo of OnShowLegendChanged from recording a second one.
		/// </summary>
		private void OnLegendVMPropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(LegendViewModel.IsVisible))
			{
				bool isVisible = this.LegendVM.IsVisible;
				if (_showLegend.Value != isVisible)
					_showLegend.SetState(isVisible).Rename(isVisible ? "Show Legend" : "Hide Legend").Do();
			}
		}
	}
}
