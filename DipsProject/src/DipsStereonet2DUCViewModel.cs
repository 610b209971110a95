/*
 * Builds and wires everything a 2D stereonet view shows from shared dynamic values and settable
 * states. The constructor derives a selected pole-intersection source and a critical-vector
 * tracker, then creates the pole, intersection, contour, kinematic, overlay and global-plane
 * entities. It puts them in one observable flat list, which the plane, set, fold, traverse and
 * tool managers also append to. Entity-manager events keep that list in step after construction,
 * and legends are built from the same inputs. Legend visibility is synced both ways with a
 * settable state. Dispose removes the subscriptions and disposes the entities, groups, legends and
 * tracker.
 */
using AppAPI;
using CSharpFunctionalExtensions;
using DipsAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsComputeFlow.Data;
using DipsComputeFlow.Stereonet;
using DipsData;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.IntersectionData;
using DipsData.PoleData;
using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;
using DipsProject.ViewModels.Legends;
using DipsStereonet;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using eVectorMode = DipsAPI.eVectorMode;
using TrendPlunge = DipsData.BearingData.TrendPlunge;
using Vector2D = DipsStereonet.Vector2D;

namespace DipsProject
{
	public partial class DipsStereonet2DUCViewModel : ObservableObject, IProvideVisibiltyObjects, IAppliesWeighting, IStereonetSettings, IVectorModeSettings, ITrendPlungeSource, INotifyPropertyChanged, IDisposable, IReportingConventionProvider, IHavePresetOptions<Stereonet2DPresetOptions>, ISupportsImageCapture, IOffscreenCaptureAware, IDipsStereonet2DViewModel
	{
		/// <summary>
		/// Composite legend with six items in a fixed order (Properties, Symbols, Contours, Major
		/// Planes, Major Plane Intersections, Kinematic Analysis), built once in the constructor.
		/// </summary>
		public LegendViewModel LegendVM { get; }

		/// <summary>
		/// The individual legend view models are kept as fields so Dispose can dispose each one;
		/// they are also handed to legendManager.
		/// </summary>
		private Stereonet2DPropertiesLegendVM propertiesLegend;
		private SymbolsLegendVM symbolsLegend;
		private ContourLegendVM contourLegend;
		private MajorPlanesLegendVM majorPlanesLegend;
		private MajorIntersectionsLegendVM majorIntersectionsLegend;
		private KinematicAnalysisLegendVM kinematicAnalysisLegend;
		/// <summary>
		/// Created after LegendVM and all six legends exist, because it takes all of them plus
		/// three entities and the view; disposed in Dispose.
		/// </summary>
		private Stereonet2DLegendManager legendManager;
		/// <summary>
		/// Kept so Dispose can detach OnDisplayOptionsDVChanged; each change is copied into the
		/// generated DisplayOptions property.
		/// </summary>
		private readonly DynamicValue<Stereonet2DDisplayOptions> _displayOptionsDV;
		/// <summary>
		/// Source of truth for legend visibility, kept equal to LegendVM.IsVisible in both
		/// directions by OnShowLegendChanged and OnLegendVMPropertyChanged.
		/// </summary>
		private readonly SettableState<bool> _showLegend;

		/// <summary>
		/// Makes Dispose idempotent, so a second call does not unsubscribe or dispose anything
		/// again.
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// Tracked view item; PresetOptions reads and writes through it, and it is the key for
		/// every per-view visibility state and tool set fetched from entityViewManager.
		/// </summary>
		public readonly ITrackableSetItem<Stereonet2DView> stereonet2DView;
		private readonly EntityManager entityManager;
		private readonly Stereonet2DEntityViewManager entityViewManager;
		private readonly ProcessedDataVM processedDataVM;
		public readonly DynamicValue<eOrientationConvention> ReportingConventionDV;
		private readonly DynamicValue<IPolesProvider> polesProviderDV;
		private readonly DynamicValue<ComputeIntersections> intersectionsDV;
		private readonly DynamicValue<ComputeSets> setsDV;
		private readonly DynamicValue<ComputeFolds> foldsDV;
		private readonly DynamicValue<WeightingSettings> weightingSettingsDV;
		private readonly DynamicValue<GeneralSymbolDisplayOptions> generalSymbolDisplayOptionsDV;
		private readonly DynamicValue<KinematicAnalysisDisplayOptions> kinematicAnalysisDisplayOptionsDV;
		public readonly PoleEntity poleEntity;
		public readonly IntersectionEntity intersectionEntity;
		public readonly ContourEntity contourEntity;
		public readonly KinematicAnalysisEntity kinematicAnalysisEntity;
		public readonly StereonetOverlayEntity stereonetOverlayEntity;
		/// <summary>
		/// Group entities are created before the managers that receive them, and Dispose disposes
		/// each of them explicitly.
		/// </summary>
		public readonly ImportExportableTypeGroupEntity<ISetWindowEntity> setWindowGroupEntity;
		public readonly TypeGroupEntity<SetEntity> setGroupEntity;
		public readonly ImportExportableTypeGroupEntity<IFoldWindowEntity> foldWindowGroupEntity;
		public readonly TypeGroupEntity<FoldEntity> bestFitFoldPlaneGroupEntity;
		public readonly UserPlaneManager UserPlaneManager;
		public readonly SetManager SetManager;
		private readonly TraverseManager traverseManager;
		public readonly FoldManager FoldManager;
		public readonly KinematicAnalysisManager KinematicAnalysisManager;
		/// <summary>
		/// One tracker instance is shared by the user-plane, set, fold and tool managers.
		/// </summary>
		public readonly ITempEntityTracker TempEntityTracker;
		public readonly ToolManager ToolManager;
		public readonly ImportExportableTypeGroupEntity<IPlaneEntity> userPlaneGroupEntity;
		public readonly TypeGroupEntity<TraverseEntity> traverseGroupEntity;
		private readonly GlobalMeanPlaneEntity globalMeanPlaneEntity;
		private readonly GlobalBestFitPlaneEntity globalBestFitPlaneEntity;
		private readonly ImportExportableTypeGroupEntity<IGroupableVisibilityObject> toolGroupEntity;
		/// <summary>
		/// Shared by the pole, intersection and kinematic entities and by two legends; Dispose
		/// disposes it last, after everything that was given it.
		/// </summary>
		private readonly CriticalVectorTracker criticalVectorTracker;

		/// <summary>
		/// The single list that this class and the managers append to; FlatEntityList exposes the
		/// same instance, and Dispose walks it to dispose entities.
		/// </summary>
		private readonly ObservableCollection<IVisibilityObject> flatEntityListWritable = new ObservableCollection<IVisibilityObject>();

		/// <summary>
		/// Construction order matters. Modes and the temp tracker are set before entities use them.
		/// The intersection entity exists before the kinematic entity and the legends that observe
		/// its properties. Managers exist before the existing infos are replayed. LegendVM exists
		/// before legendManager, and ToolManager exists before the tool group, whose lambdas read
		/// it.
		/// </summary>
		public DipsStereonet2DUCViewModel(ITrackableSetItem<Stereonet2DView> stereonet2DView, DynamicValue<IPolesProvider> polesProviderDV, DynamicValue<ComputeIntersections> intersectionsDV, DynamicValue<ComputeSets> setsDV, DynamicValue<ComputeFolds> foldsDV, DynamicValue<eOrientationConvention> reportingConvention,
			DynamicValue<Stereonet2DDisplayOptions> displayOptions, DynamicValue<GeneralSymbolDisplayOptions> symbolDisplayOptions, DynamicValue<KinematicAnalysisDisplayOptions> kinematicDisplayOptions, DynamicValue<WeightingSettings> weightingSettingsDv,

			EntityManager entityManager, ProcessedDataVM processedData, SettableState<eVectorMode> vectorMode, SettableState<bool> isWeighted, SettableState<StereonetProjectionMode> projectionMode,
			SettableState<PoleEntityOptions> polesOptions, SettableState<SymbolicSettings> symbolicSettings,
			SettableState<VectorDensityContourSettings> poleVectorDensityContourSettings, SettableState<VectorDensityContourSettings> intersectionVectorDensityContourSettings,
			SettableState<QuantitativeContourSettings> quantitativeContourSettings, SettableState<eContourType> contourType, SettableState<ContourOptions> poleVectorDensityContourOptions,
			SettableState<ContourOptions> intersectionVectorDensityContourOptions, SettableState<ContourOptions> quantitativeContourOptions, SettableState<eIntersectionType> intersectionType,
			SettableState<SetVersusSet> setVersusSet, SettableState<KinematicAnalysisSettings> kinematicAnalysisSettings, SettableState<GlobalPlaneEntityVisibility> globalMeanPlaneEntityVisibility,
			SettableState<GlobalPlaneEntityVisibility> globalBestFitPlaneEntityVisibility, SettableState<StereonetOverlaySettings> overlaySettings, SettableState<bool> polesVisibility, SettableState<bool> intersectionsVisibility,
			SettableState<bool> contoursVisibility,SettableState<bool> kinematicAnalysisVisibility, SettableState<bool> highlightCriticalVectors, SettableState<bool> overlayVisibility,
			SettableState<bool> userPlaneGroupVisibility, SettableState<bool> setWindowGroupVisibility, SettableState<bool> meanSetPlaneGroupVisibility, SettableState<bool> foldWindowGroupVisibility,
			SettableState<bool> bestFitFoldPlaneGroupVisibility, SettableState<bool> traverseGroupVisibility, SettableState<bool> toolsGroupVisibility, SettableState<bool> textToolGroupVisibility,
			SettableState<bool> arrowToolGroupVisibility, SettableState<bool> lineToolGroupVisibility, SettableState<bool> polylineToolGroupVisibility, SettableState<bool> polygonToolGroupVisibility, SettableState<bool> rectangleToolGroupVisibility,
			SettableState<bool> ellipseToolGroupVisibility, SettableState<bool> trendLineToolGroupVisibility,
			SettableState<bool> coneToolGroupVisibility, SettableState<bool> pitchGridToolGroupVisibility,SettableState<bool> measureAngleToolGroupVisibility,
			SettableState<bool> planeIntersectionCalculatorToolGroupVisibility, SettableState<bool> lineIntersectionCalculatorToolGroupVisibility,
			Stereonet2DEntityViewManager entityViewManager, IOperationManager operationManager, IUndoRedoManager undoRedoManager, AutogeneratedTextManager autogeneratedTextManager, SettableState<bool> showLegend)
		{
			this.stereonet2DView = stereonet2DView;
			this.polesProviderDV = polesProviderDV;
			this.intersectionsDV = intersectionsDV;
			this.setsDV = setsDV;
			this.foldsDV = foldsDV;
			this.weightingSettingsDV = weightingSettingsDv;
			this.generalSymbolDisplayOptionsDV = symbolDisplayOptions;
			this.kinematicAnalysisDisplayOptionsDV = kinematicDisplayOptions;

			// Created first so the same tracker can be passed to the UserPlane, Set, Fold and Tool
			// managers below.
			TempEntityTracker = new TempEntityTracker();
			this.VectorMode = vectorMode;
			this.IsWeighted = isWeighted;
			// Weighting, vector-mode and projection-mode changes are rebroadcast as messenger
			// messages; each handler is detached again in Dispose.
			this.IsWeighted.ValueChanged += OnIsWeightedChanged;
			this.VectorMode.ValueChanged += OnVectorModeChanged;
			// A second handler is needed because DipsDataVectorMode is derived from VectorMode and
			// has no setter that could raise its own PropertyChanged.
			this.VectorMode.ValueChanged += OnVectorModeChangedUpdateProperty;
			this.ProjectionMode = projectionMode;
			this.ProjectionMode.ValueChanged += OnProjectionModeChanged;

			// Initialize DisplayOptions from the DynamicValue and subscribe to changes
			this.DisplayOptions = displayOptions.Value;
			this._displayOptionsDV = displayOptions;
			this._displayOptionsDV.ValueChanged += OnDisplayOptionsDVChanged;

			// Each import/export group takes a display name, its visibility state and two lambdas.
			// The lambdas call ImportExportHelper against entityManager only when they are
			// invoked, not now.
			this.userPlaneGroupEntity = new ImportExportableTypeGroupEntity<IPlaneEntity>("User Planes", userPlaneGroupVisibility, operationManager, undoRedoManager, () => ImportExportHelper.ImportUserPlanes(entityManager), () => ImportExportHelper.ExportUserPlanes(entityManager));
			this.setWindowGroupEntity = new ImportExportableTypeGroupEntity<ISetWindowEntity>("Set Windows", setWindowGroupVisibility, operationManager, undoRedoManager, () => ImportExportHelper.ImportSets(entityManager), () => ImportExportHelper.ExportSets(entityManager));
			// Mean set planes, best-fit fold planes and traverses use plain TypeGroupEntity, so
			// these groups offer visibility only, without import/export.
			this.setGroupEntity = new TypeGroupEntity<SetEntity>("Mean Set Planes", meanSetPlaneGroupVisibility);
			this.foldWindowGroupEntity = new ImportExportableTypeGroupEntity<IFoldWindowEntity>("Fold Windows", foldWindowGroupVisibility, operationManager, undoRedoManager, () => ImportExportHelper.ImportFolds(entityManager), () => ImportExportHelper.ExportFolds(entityManager));
			this.bestFitFoldPlaneGroupEntity = new TypeGroupEntity<FoldEntity>("Best Fit Fold Planes", bestFitFoldPlaneGroupVisibility);
			this.traverseGroupEntity = new TypeGroupEntity<TraverseEntity>("Traverses", traverseGroupVisibility);

			// Converts the four UI angles (slope dip, slope dip direction, friction angle, lateral
			// limits) to radians in the compute-side settings type used by ComputeCriticalVectors.
			var kinematicAnalysisSettingsWithoutRounding = kinematicAnalysisSettings.CachedDV().Map(s =>
				new ComputeKinematicAnalysis.KinematicAnalysisSettings(s.SlopeDip.AngleRadians, s.SlopeDipDirection.AngleRadians, s.FrictionAngle.AngleRadians, s.LateralLimits.AngleRadians));

			// Chooses one intersection provider from the intersection results, the selected
			// intersection type and the weighting flag. For example, MeanSetPlaneIntersections
			// with weighted true yields WeightedMeanSetPlaneIntersections, and with false yields
			// UnweightedMeanSetPlaneIntersections. The same selection feeds the critical-vector
			// computation, the tracker and the kinematic legend, so they all count the same
			// intersections.
			DynamicValue<IIntersectionsProvider<Planar>> PoleIntersections = intersectionsDV.And(intersectionType.CachedDV(), isWeighted.CachedDV()).Bind(t =>
			{
				var(intersections, type, weighted) = t;
				// Each guarded `when weighted` arm comes before the unguarded arm for the same
				// type, so the weighted variant is tested first. An enum value with no arm throws
				// InvalidOperationException.
				return type switch
				{
					eIntersectionType.AllPoleIntersections => intersections.AllPoleIntersections,
					eIntersectionType.AllSetVersusSetPoleIntersections => intersections.AllSetVersusSetPoleIntersections,
					eIntersectionType.SetVersusSetPoleIntersections => StereonetViewModelHelpers.GetSetIntersectionProvider(setVersusSet, intersections.AllSetVersusSetPoleIntersections),
					eIntersectionType.MeanSetPlaneIntersections when weighted => intersections.WeightedMeanSetPlaneIntersections,
					eIntersectionType.MeanSetPlaneIntersections => intersections.UnweightedMeanSetPlaneIntersections,
					eIntersectionType.MeanSetPlaneAndUserPlaneIntersections when weighted => intersections.WeightedMeanSetPlaneAndUserPlaneIntersections,
					eIntersectionType.MeanSetPlaneAndUserPlaneIntersections => intersections.UnweightedMeanSetPlaneAndUserPlaneIntersections,
					eIntersectionType.UserPlaneIntersections => intersections.UserPlaneIntersections,

					_ => throw new InvalidOperationException($"Unknown intersection type: {type}"),
				};
			}).CachedDV();

			// Critical vectors are computed from the poles, the selected intersections, the radian
			// kinematic settings and the weighting flag. The tracker combines this with the
			// highlight and kinematic visibility states.
			var computeCriticalVectors = new ComputeCriticalVectors(polesProviderDV, PoleIntersections, kinematicAnalysisSettingsWithoutRounding, isWeighted.CachedDV());
			this.criticalVectorTracker = new CriticalVectorTracker(kinematicAnalysisSettings, computeCriticalVectors, highlightCriticalVectors.CachedDV(), kinematicAnalysisVisibility.CachedDV(), isWeighted.CachedDV(), polesProviderDV, PoleIntersections);

			// The poles provider is paired in only as an input, because the map reads just
			// tuple.Item1 (the symbolic settings) together with processedData.
			var symbolicDV = symbolicSettings.CachedDV().And(polesProviderDV).Map(tuple => SymbolicPoleHelper.GetSymbolicMode(tuple.Item1, processedData))
					.CachedDV();

			// Three symbol styles are projected out of the general symbol options: pole vectors,
			// dip vectors and critical vectors. GetSymbolicBySetMode reads LegendSymbols from
			// symbolicSettings.Value once, here at construction.
			this.poleEntity = new PoleEntity(polesProviderDV, polesVisibility, polesOptions, vectorMode,

					generalSymbolDisplayOptionsDV.Map(x => x.PoleVectors), generalSymbolDisplayOptionsDV.Map(x => x.DipVectors), generalSymbolDisplayOptionsDV.Map(x => x.CriticalVectors), symbolicDV,
					SymbolicPoleHelper.GetSymbolicBySetMode(entityManager.SetInfos, symbolicSettings.Value.LegendSymbols,
							generalSymbolDisplayOptionsDV.Map(x => x.PoleVectors)),
					criticalVectorTracker);
			// The order of these Add calls sets the start of the flat list: poles, intersections
			// and contours first, then whatever the managers append.
			this.flatEntityListWritable.Add(this.poleEntity);

			this.intersectionEntity = new IntersectionEntity(intersectionsDV, isWeighted, intersectionType, setVersusSet, intersectionsVisibility, generalSymbolDisplayOptionsDV.Map(x => x.IntersectionGrid), generalSymbolDisplayOptionsDV.Map(x => x.IntersectionOther), generalSymbolDisplayOptionsDV.Map(x => x.CriticalIntersectionGrid), generalSymbolDisplayOptionsDV.Map(x => x.CriticalIntersectionOther), entityManager.Sets, criticalVectorTracker);
			// The estimate is computed from poleEntity only when the intersection entity invokes
			// this callback, not at assignment.
			intersectionEntity.EstimatedIntersectionCountProvider = () => StereonetViewModelHelpers.GetEstimatedIntersectionCount(poleEntity);
			this.flatEntityListWritable.Add(this.intersectionEntity);

			// Contours get all pole intersections rather than the type-selected PoleIntersections,
			// plus the full intersection results and separate settings and options for pole,
			// intersection and quantitative contours.
			this.contourEntity = new ContourEntity(polesProviderDV, intersectionsDV.Bind(x => x.AllPoleIntersections), intersectionsDV, vectorMode, isWeighted, poleVectorDensityContourSettings, intersectionVectorDensityContourSettings, quantitativeContourSettings, contourType, poleVectorDensityContourOptions, intersectionVectorDensityContourOptions, quantitativeContourOptions, contoursVisibility, processedData, operationManager, undoRedoManager);
			this.flatEntityListWritable.Add(this.contourEntity);

			this.ReportingConventionDV = reportingConvention;
			this.entityManager = entityManager;
			// After construction, every EntityAdded and EntityRemoved event is routed through
			// AddEntity and RemoveEntity, which dispatch by info type to the managers created
			// next.
			this.entityManager.EntityAdded += AddEntity;
			this.entityManager.EntityRemoved += RemoveEntity;
			this.entityViewManager = entityViewManager;
			// The visibility factory looks up a per-view settable state keyed by this view and the
			// plane's tracked item, so the same user plane can be shown in one stereonet and
			// hidden in another.
			this.UserPlaneManager = new UserPlaneManager(entityManager, flatEntityListWritable, this.userPlaneGroupEntity, (EntityManager.UserPlaneInfo userPlaneInfo) => entityViewManager.Stereonet2DViewUserPlaneEntityVisibilities.GetSettableState(stereonet2DView, userPlaneInfo.TrackedSetItem), operationManager, undoRedoManager, this.ReportingConventionDV, TempEntityTracker);
			// Sets need two per-view visibility factories, one for set windows and one for mean
			// set planes. The manager also gets the set results, weighting, vector mode and
			// entityManager.GetPolesForFilter.
			this.SetManager = new SetManager(entityManager, flatEntityListWritable, this.setWindowGroupEntity, this.setGroupEntity, (EntityManager.SetInfo setInfo) => entityViewManager.Stereonet2DViewSetWindowEntityVisibilities.GetSettableState(stereonet2DView, setInfo.TrackedSetItem), (EntityManager.SetInfo setInfo) => entityViewManager.Stereonet2DViewMeanSetPlaneEntityVisibilities.GetSettableState(stereonet2DView, setInfo.TrackedSetItem), setsDV, IsWeighted, operationManager, undoRedoManager, this.ReportingConventionDV, vectorMode, TempEntityTracker, entityManager.GetPolesForFilter);
			// Unlike the other managers, TraverseManager is not given entityManager; it gets
			// weighting settings and the general symbol options instead.
			this.traverseManager = new TraverseManager(flatEntityListWritable, this.traverseGroupEntity, (EntityManager.TraverseInfo traverseInfo) => entityViewManager.Stereonet2DViewTraversesEntityVisibilities.GetSettableState(stereonet2DView, traverseInfo.TrackedSetItem), weightingSettingsDv, generalSymbolDisplayOptionsDV);
			this.FoldManager = new FoldManager(entityManager, flatEntityListWritable, this.foldWindowGroupEntity, this.bestFitFoldPlaneGroupEntity, (EntityManager.FoldInfo foldInfo) => entityViewManager.Stereonet2DViewFoldWindowEntityVisibilities.GetSettableState(stereonet2DView, foldInfo.TrackedSetItem), (EntityManager.FoldInfo foldInfo) => entityViewManager.Stereonet2DViewFoldEntityVisibilities.GetSettableState(stereonet2DView, foldInfo.TrackedSetItem), foldsDV, IsWeighted, operationManager, undoRedoManager, this.ReportingConventionDV, vectorMode, TempEntityTracker);
			// Kinematic analysis needs only the flat list to add its items to.
			this.KinematicAnalysisManager = new KinematicAnalysisManager(flatEntityListWritable);

			// Add all entities from the view model to the flat list
			for(int i = 0; i < entityManager.FoldInfos.Count; i++)
			{
				// Replays infos that already exist when the view is created, passing each info's
				// index in its own list, in the same (info, index) shape the EntityAdded event
				// uses.
				AddEntity(entityManager.FoldInfos[i], i);
			}
			for(int i = 0; i < entityManager.SetInfos.Count; i++)
			{
				AddEntity(entityManager.SetInfos[i], i);
			}
			for (int i = 0; i < entityManager.UserPlaneInfos.Count; i++)
			{
				AddEntity(entityManager.UserPlaneInfos[i], i);
			}
			for (int i = 0; i < entityManager.TraversesInfos.Count; i++)
			{
				AddEntity(entityManager.TraversesInfos[i], i);
			}

			this.KinematicAnalysisIsVisible = kinematicAnalysisVisibility;
			this.KinematicAnalysisSettings = kinematicAnalysisSettings;
			// The intersections input is built from the intersection entity's property
			// notifications for Intersections, so it follows whatever set that entity currently
			// exposes. That is why intersectionEntity must already exist here.
			this.kinematicAnalysisEntity = new KinematicAnalysisEntity(kinematicAnalysisVisibility, highlightCriticalVectors, kinematicAnalysisSettings, vectorMode, projectionMode,
				kinematicDisplayOptions, polesProviderDV, 
			DynamicValue.DynamicValueFromINotifyProperty(intersectionEntity, nameof(IntersectionEntity.Intersections),
				() => intersectionEntity.Intersections),
			processedData, KinematicAnalysisManager, operationManager, undoRedoManager, criticalVectorTracker
);
			this.flatEntityListWritable.Add(this.kinematicAnalysisEntity);

			this.stereonetOverlayEntity = new StereonetOverlayEntity(overlayVisibility, overlaySettings, operationManager, undoRedoManager);
			this.flatEntityListWritable.Add(this.stereonetOverlayEntity);

			// Both global plane entities receive the unweighted and the weighted output along with
			// isWeighted to choose between them, plus a color taken from entityManager.
			this.globalMeanPlaneEntity = new GlobalMeanPlaneEntity(setsDV.Bind(x => x.UnweightedGlobalMeanPlaneOutput), setsDV.Bind(x => x.WeightedGlobalMeanPlaneOutput), isWeighted, globalMeanPlaneEntityVisibility, entityManager.GlobalMeanPlaneColor);
			this.flatEntityListWritable.Add(this.globalMeanPlaneEntity);
			this.globalBestFitPlaneEntity = new GlobalBestFitPlaneEntity(foldsDV.Bind(x => x.UnweightedGlobalBestFitPlaneOutput), foldsDV.Bind(x => x.WeightedGlobalBestFitPlaneOutput), isWeighted, globalBestFitPlaneEntityVisibility, entityManager.GlobalBestFitPlaneColor);
			this.flatEntityListWritable.Add(this.globalBestFitPlaneEntity);

			// Built from property notifications rather than a dynamic value, so it updates when
			// the intersection entity raises PropertyChanged for
			// TotalIntersectionsForCurrentWeighting.
			var totalIntersectionsForCurrentWeighting = DynamicValue.DynamicValueFromINotifyProperty(intersectionEntity, nameof(IntersectionEntity.TotalIntersectionsForCurrentWeighting), () => intersectionEntity.TotalIntersectionsForCurrentWeighting);

			// Create individual legends
			this.propertiesLegend = new Stereonet2DPropertiesLegendVM(vectorMode, polesProviderDV.And(isWeighted).Map(tuple =>
					{
						var (polesProvider, weighted) = tuple;
						// Each pole's quantity depends on the weighting flag, so the weighted
						// total can be fractional. It is rounded half away from zero: for example,
						// 12.5 becomes 13 and 12.4 becomes 12. The second item is the number of
						// poles (entries) the total comes from, which ignores quantity and weighting.
						var totalPoles = (int)Math.Round(polesProvider.GetAllPoles().Sum(x => x.GetQuantity(weighted)), MidpointRounding.AwayFromZero);
						return (totalPoles, polesProvider.GetAllPoles().Count());
					}), isWeighted, DynamicValue.DynamicValueFromINotifyProperty(intersectionEntity, nameof(IntersectionEntity.IsVisible),
						() => intersectionEntity.IsVisible), intersectionType, totalIntersectionsForCurrentWeighting, DynamicValue.DynamicValueFromINotifyProperty(this, nameof(this.ProjectionModeValue), () => ProjectionModeValue.HemisphereDrawOption), DynamicValue.DynamicValueFromINotifyProperty(this, nameof(this.ProjectionModeValue), () => ProjectionModeValue.ProjectionMethodDrawOption), weightingSettingsDV.Map(ws => ws.MinimumBiasAngle.Degrees));

			this.symbolsLegend = new SymbolsLegendVM(poleEntity, traverseGroupEntity, intersectionEntity, processedData, symbolicSettings, generalSymbolDisplayOptionsDV, IsWeighted, criticalVectorTracker, kinematicAnalysisEntity);
			this.contourLegend = new ContourLegendVM(this.contourEntity);
			this.majorPlanesLegend = new MajorPlanesLegendVM(this.UserPlaneManager, this.SetManager, globalMeanPlaneEntity, globalBestFitPlaneEntity, isWeighted, reportingConvention);
			this.majorIntersectionsLegend = new MajorIntersectionsLegendVM(this.intersectionEntity, isWeighted, reportingConvention);
			// Gets the same selected PoleIntersections as the critical-vector tracker, so
			// kinematic counts in the legend match the vectors the tracker evaluates.
			this.kinematicAnalysisLegend = new KinematicAnalysisLegendVM(poleEntity, kinematicAnalysisEntity, criticalVectorTracker, SetManager, setsDV.Bind(x => x.SetAssociationOutput), isWeighted, setsDV, polesProviderDV, PoleIntersections);

			// Create legend item models
			var propertiesItem = new LegendItemViewModel {IsVisible = true, Name = "Properties", LegendContent = this.propertiesLegend};
			var symbolsItem = new LegendItemViewModel {IsVisible = true, Name = "Symbols", LegendContent = this.symbolsLegend};
			var contourItem = new LegendItemViewModel {IsVisible = false, Name = "Contours", LegendContent = this.contourLegend};
			var majorPlanesItem = new LegendItemViewModel {IsVisible = false, Name = "Major Planes", LegendContent = this.majorPlanesLegend};
			var majorIntersectionsItem = new LegendItemViewModel {IsVisible = false, Name = "Major Plane Intersections", LegendContent = this.majorIntersectionsLegend};
			var kinematicAnalysisItem = new LegendItemViewModel {IsVisible = false, Name = "Kinematic Analysis", LegendContent = this.kinematicAnalysisLegend};

			// Initialize the main LegendVM
			this.LegendVM = new LegendViewModel([
					propertiesItem,
					symbolsItem,
					contourItem,
					majorPlanesItem,
					majorIntersectionsItem,
					kinematicAnalysisItem
			]);
			// Copies the initial state and then subscribes in both directions. State changes set
			// LegendVM.IsVisible, and LegendVM changes write back to the state only when the two
			// differ, which stops the sync from looping.
			this.LegendVM.IsVisible = showLegend.Value;
			_showLegend = showLegend;
			_showLegend.ValueChanged += OnShowLegendChanged;
			this.LegendVM.PropertyChanged += OnLegendVMPropertyChanged;

			// legendManager 
			legendManager = new Stereonet2DLegendManager(this.LegendVM, this.propertiesLegend, this.symbolsLegend, this.contourLegend, this.majorPlanesLegend, this.majorIntersectionsLegend, this.kinematicAnalysisLegend, this.contourEntity, this.intersectionEntity, this.kinematicAnalysisEntity, stereonet2DView);
			// Initialize LegendOptionsDialog using the shared class
			this.LegendVM.LegendOptionsDialog = new Stereonet2DLegendOptionsDialogVM(() => this.PresetOptions, (preset) => { this.PresetOptions = preset; }, stereonet2DView, this.LegendVM);

			// Initialize tool manager
			this.ToolManager = new ToolManager(this.flatEntityListWritable, entityViewManager.Stereonet2DViewTextTools.GetStateTrackedSet(stereonet2DView), textToolGroupVisibility, entityViewManager.Stereonet2DViewArrowTools.GetStateTrackedSet(stereonet2DView), arrowToolGroupVisibility, entityViewManager.Stereonet2DViewLineTools.GetStateTrackedSet(stereonet2DView), lineToolGroupVisibility, entityViewManager.Stereonet2DViewPolylineTools.GetStateTrackedSet(stereonet2DView), polylineToolGroupVisibility, entityViewManager.Stereonet2DViewPolygonTools.GetStateTrackedSet(stereonet2DView), polygonToolGroupVisibility, entityViewManager.Stereonet2DViewRectangleTools.GetStateTrackedSet(stereonet2DView), rectangleToolGroupVisibility, entityViewManager.Stereonet2DViewEllipseTools.GetStateTrackedSet(stereonet2DView), ellipseToolGroupVisibility, entityViewManager.Stereonet2DViewTrendLineTools.GetStateTrackedSet(stereonet2DView), trendLineToolGroupVisibility, entityViewManager.Stereonet2DViewConeTools.GetStateTrackedSet(stereonet2DView), coneToolGroupVisibility, entityViewManager.Stereonet2DViewPitchGridTools.GetStateTrackedSet(stereonet2DView), pitchGridToolGroupVisibility, entityViewManager.Stereonet2DViewMeasureAngleTools.GetStateTrackedSet(stereonet2DView), measureAngleToolGroupVisibility, entityViewManager.Stereonet2DViewPlaneIntersectionCalculatorTools.GetStateTrackedSet(stereonet2DView), planeIntersectionCalculatorToolGroupVisibility, entityViewManager.Stereonet2DViewLineIntersectionCalculatorTools.GetStateTrackedSet(stereonet2DView), lineIntersectionCalculatorToolGroupVisibility, projectionMode, operationManager, undoRedoManager, autogeneratedTextManager, reportingConvention, TempEntityTracker);

			// Create tool group entities for import/export and visibility management
			this.toolGroupEntity = new ImportExportableTypeGroupEntity<IGroupableVisibilityObject>("Tools", toolsGroupVisibility, operationManager, undoRedoManager, () => ImportExportHelper.ImportTools(this.ToolManager), () => ImportExportHelper.ExportTools(this.ToolManager));
			// Nests all 13 per-type tool groups under the single Tools group, so its visibility
			// and import/export cover every tool type.
			this.toolGroupEntity.ChildEntities.Add(this.ToolManager.TrendLineToolGroupEntity);
			this.toolGroupEntity.ChildEntities.Add(this.ToolManager.ConeToolGroupEntity);
			this.toolGroupEntity.ChildEntities.Add(this.ToolManager.PitchGridToolGroupEntity);
			this.toolGroupEntity.ChildEntities.Add(this.ToolManager.TextToolGroupEntity);
			this.toolGroupEntity.ChildEntities.Add(this.ToolManager.ArrowToolGroupEntity);
			this.toolGroupEntity.ChildEntities.Add(this.ToolManager.LineToolGroupEntity);
			this.toolGroupEntity.ChildEntities.Add(this.ToolManager.RectangleToolGroupEntity);
			this.toolGroupEntity.ChildEntities.Add(this.ToolManager.EllipseToolGroupEntity);
			this.toolGroupEntity.ChildEntities.Add(this.ToolManager.PolylineToolGroupEntity);
			this.toolGroupEntity.ChildEntities.Add(this.ToolManager.PolygonToolGroupEntity);
			this.toolGroupEntity.ChildEntities.Add(this.ToolManager.MeasureAngleToolGroupEntity);
			this.toolGroupEntity.ChildEntities.Add(this.ToolManager.LineIntersectionCalculatorToolGroupEntity);
			this.toolGroupEntity.ChildEntities.Add(this.ToolManager.PlaneIntersectionCalculatorToolGroupEntity);

			// Subscribed last, once every entity that the handlers touch exists.
			this.processedDataVM = processedData;
			this.processedDataVM.AppliedFilterChanged += OnFilterChanged;
			// ProcessedDataUpdated is a delegate property, not an event, so the handler is
			// combined with + and assigned back; Dispose removes it the same way with -.
			this.processedDataVM.ProcessedDataUpdated = this.processedDataVM.ProcessedDataUpdated + OnProcessedDataUpdated;
		}

		/// <summary>
		/// The teardown order is view cleanup, then unsubscribing, then disposing list entities,
		/// groups, legends and the legend manager. The kinematic entity and critical-vector tracker
		/// come last, after everything that holds them.
		/// </summary>
		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;

			// The callback is cleared after it runs, so the view's cleanup delegate is not kept
			// alive by this object.
			this.ViewCleanupCallback?.Invoke();
			this.ViewCleanupCallback = null;

			// Detaches exactly the handlers the constructor attached, including both VectorMode
			// handlers.
			this.IsWeighted.ValueChanged -= OnIsWeightedChanged;
			this.VectorMode.ValueChanged -= OnVectorModeChanged;
			this.VectorMode.ValueChanged -= OnVectorModeChangedUpdateProperty;
			this.ProjectionMode.ValueChanged -= OnProjectionModeChanged;

			// Unsubscribe from display options DV
			this._displayOptionsDV.ValueChanged -= OnDisplayOptionsDVChanged;

			this._showLegend.ValueChanged -= OnShowLegendChanged;
			this.LegendVM.PropertyChanged -= OnLegendVMPropertyChanged;

			this.entityManager.EntityAdded -= AddEntity;
			this.entityManager.EntityRemoved -= RemoveEntity;

			// The processed-data handlers are removed only when processedDataVM is set, mirroring
			// the constructor's subscription.
			if (this.processedDataVM != null)
			{
				this.processedDataVM.AppliedFilterChanged -= OnFilterChanged;
				this.processedDataVM.ProcessedDataUpdated = this.processedDataVM.ProcessedDataUpdated - OnProcessedDataUpdated;
			}

			// Disposes each list member that implements IDisposable, including the entities the
			// managers appended.
			foreach (var entity in FlatEntityList)
			{
				if (entity is IDisposable disposable)
				{
					disposable.Dispose();
				}
			}

			// The group entities and legends are disposed explicitly here rather than through the
			// flat-list loop above.
			userPlaneGroupEntity.Dispose();
			setWindowGroupEntity.Dispose();
			setGroupEntity.Dispose();
			foldWindowGroupEntity.Dispose();
			bestFitFoldPlaneGroupEntity.Dispose();
			traverseGroupEntity.Dispose();
			toolGroupEntity.Dispose();
			propertiesLegend.Dispose();
			symbolsLegend.Dispose();
			contourLegend.Dispose();
			majorPlanesLegend.Dispose();
			majorIntersectionsLegend.Dispose();
			kinematicAnalysisLegend.Dispose();
			legendManager.Dispose();
			kinematicAnalysisEntity.Dispose();
			criticalVectorTracker.Dispose();
		}

		public IContextMenuProvider? PoleSelectionContextMenuProvider { get; set; }

		public eOrientationConvention ReportingConvention => ReportingConventionDV.Value;

		/// <summary>
		/// The getter reads from the tracked view. The setter takes the current view value,
		/// replaces its PresetOptions and commits it as one state change named "Apply preset".
		/// </summary>
		public Stereonet2DPresetOptions PresetOptions
		{
			get => this.stereonet2DView.Value.PresetOptions;
			set
			{
				Stereonet2DView presetOptions = this.stereonet2DView.Value;
				presetOptions.PresetOptions = value;
				this.stereonet2DView.SetState(presetOptions).Rename("Apply preset").Do();
			}
		}

		#region Entities

		/// <summary>
		/// Routes an info object to the manager for its type, passing the index along. Objects of
		/// any other type are ignored without error.
		/// </summary>
		private void AddEntity(object entity, int ind)
		{
			switch (entity)
			{
				case EntityManager.UserPlaneInfo userPlaneInfo:
				{
					// User planes are the only kind added with an extra true argument.
					this.UserPlaneManager.AddUserPlane(userPlaneInfo, ind, true);
					break;
				}
				case EntityManager.SetInfo setInfo:
				{
					this.SetManager.AddSetWindowAndSetResults(setInfo, ind);
					break;
				}
				case EntityManager.FoldInfo foldInfo:
				{
					this.FoldManager.AddFoldWindowAndFoldResults(foldInfo, ind);
					break;
				}
				case EntityManager.TraverseInfo traverseInfo:
				{
					traverseManager.AddTraverse(traverseInfo, ind);
					break;
				}
			}
		}

		/// <summary>
		/// Mirrors AddEntity: each info type goes to the matching manager's remove method with its
		/// index, and other types are ignored.
		/// </summary>
		private void RemoveEntity(object entity, int ind)
		{
			switch (entity)
			{
				case EntityManager.UserPlaneInfo userPlaneInfo:
				{
					UserPlaneManager.RemoveUserPlane(userPlaneInfo, ind);
					break;
				}
				case EntityManager.SetInfo setInfo:
				{
					this.SetManager.RemoveSetWindowAndSetResults(setInfo, ind);
					break;
				}
				case EntityManager.FoldInfo foldInfo:
				{
					this.FoldManager.RemoveFoldWindowAndFoldResults(foldInfo, ind);
					break;
				}
				case EntityManager.TraverseInfo traverseInfo:
				{
					this.traverseManager.RemoveTraverse(traverseInfo, ind);
					break;
				}
			}
		}

		public KinematicAnalysisEntity KinematicAnalysisEntity => this.kinematicAnalysisEntity;

		#endregion

		#region Interfaces

		#region IProvideVisibiltyObjects

		/// <summary>
		/// Returns the live list instance typed as IEnumerable, so callers see later additions and
		/// removals.
		/// </summary>
		public IEnumerable<IVisibilityObject> FlatEntityList => this.flatEntityListWritable;

		/// <summary>
		/// Builds a new list on each call with 14 top-level entries (singleton entities and group
		/// entities) rather than the individual planes, sets and folds held in the flat list.
		/// </summary>
		public IList<IVisibilityObject> GetVisibilityObjects() => new List<IVisibilityObject>
		{
			this.poleEntity, this.intersectionEntity, this.contourEntity, this.kinematicAnalysisEntity, this.setWindowGroupEntity, this.setGroupEntity,
			this.userPlaneGroupEntity, this.foldWindowGroupEntity, this.bestFitFoldPlaneGroupEntity, this.traverseGroupEntity, this.globalMeanPlaneEntity,
			this.globalBestFitPlaneEntity, this.stereonetOverlayEntity, this.toolGroupEntity
		};

		#endregion IProvideVisibiltyObjects

		#region IOffscreenCaptureAware
		
		/// <summary>
		/// These callbacks are assigned from outside; this class only invokes them and saves or
		/// restores them.
		/// </summary>
		public Func<Stream, bool>? WriteImageToStreamCallback { get; set; }
		public Func<int>? EstimateImageCapacityCallback { get; set; }
		public Action? ViewCleanupCallback { get; set; }

		/// <summary>
		/// With no callback assigned, falls back to 1024*1024 = 1,048,576.
		/// </summary>
		public int EstimateImageCapacity() => EstimateImageCapacityCallback?.Invoke() ?? 1024*1024;

		/// <summary>
		/// Returns false for a null stream or when no write callback is assigned; otherwise it
		/// returns the callback's result.
		/// </summary>
		public bool WriteImageToStream(Stream stream) =>
			stream != null && (WriteImageToStreamCallback?.Invoke(stream) ?? false);

		#endregion IOffscreenCaptureAware

		#region IAppliesWeighting

		public bool ApplyWeighting
		{
			get => this.IsWeighted.Value;
			// Writes go through SetState(...).Do() rather than assigning a value directly.
			set => this.IsWeighted.SetState(value).Do();
		}

		public SettableState<bool> IsWeighted { get; }

		/// <summary>
		/// Tolerates missing data at each step. With no set results, associations is null and the
		/// set list is empty, and the pole entity computes stats from whatever it receives using
		/// the current weighting flag.
		/// </summary>
		public Dictionary<string, (string Pretty, int Critical, int Total)> GetPerSetCriticalStatsForReport()
		{
			ComputeSets? computeSets = this.setsDV.Value;
			SetAssociations? associations = computeSets?.SetAssociationOutput?.Value;
			IEnumerable<Set> sets = computeSets?.SetList?.Value ?? Enumerable.Empty<Set>();
			return this.poleEntity.ComputePerSetCriticalStats(this.SetManager, associations, this.IsWeighted.Value, sets);
		}

		#endregion IAppliesWeighting

		#region IDrawModeSettings

		public SettableState<eVectorMode> VectorMode { get; }

		/// <summary>
		/// Dip maps to Dip. Every other API mode maps to Pole.
		/// </summary>
		public DipsData.BearingData.eVectorMode DipsDataVectorMode => this.VectorMode.Value == eVectorMode.Dip ? DipsData.BearingData.eVectorMode.Dip : DipsData.BearingData.eVectorMode.Pole;

		#endregion IDrawModeSettings

		#region IProjectionModeSettings

		public SettableState<StereonetProjectionMode> ProjectionMode { get; }

		/// <summary>
		/// The setter applies the state and then raises PropertyChanged, which the properties
		/// legend's projection inputs depend on.
		/// </summary>
		public StereonetProjectionMode ProjectionModeValue
		{
			get => this.ProjectionMode.Value;
			set
			{
				this.ProjectionMode.SetState(value).Do();
				OnPropertyChanged(nameof(this.ProjectionModeValue));
			}
		}

		#endregion IProjectionModeSettings

		#region IKinematicAnalysisSettings

		public SettableState<bool> KinematicAnalysisIsVisible { get; }

		public SettableState<KinematicAnalysisSettings> KinematicAnalysisSettings { get; }

		#endregion IKinematicAnalysisSettings

		#region IIntersectionTypeSettings

		/// <summary>
		/// These are the same settable states the intersection entity was constructed with, read
		/// back through its fields.
		/// </summary>
		public SettableState<eIntersectionType> IntersectionType => this.intersectionEntity.intersectionType;

		public SettableState<SetVersusSet> SetVersusSet => this.intersectionEntity.setVersusSet;

		public Action<bool>? PoleSelectionModeChangedCallback { get; set; }
		#endregion IIntersectionTypeSettings
		
		
		/// <summary>
		/// Captures the current write, estimate and pole-mode callbacks. A caller can replace them
		/// and later run the returned action to put the captured ones back. ViewCleanupCallback is
		/// not included.
		/// </summary>
		public Action GetCallbackRestoreAction()
		{
			Func<Stream, bool>? savedWrite = WriteImageToStreamCallback;
			Func<int>? savedEstimate = EstimateImageCapacityCallback;
			Action<bool>? savedPoleMode = PoleSelectionModeChangedCallback;

			return () =>
			{
				WriteImageToStreamCallback = savedWrite;
				EstimateImageCapacityCallback = savedEstimate;
				PoleSelectionModeChangedCallback = savedPoleMode;
			};
		}
		
		#region Event Handlers

		/// <summary>
		/// The processed-data argument is ignored; any update only invalidates the pole entity's
		/// appearance.
		/// </summary>
		private void OnProcessedDataUpdated(IProvideProcessedDipsData? processedData)
		{
			poleEntity?.InvalidateAppearance();
		}

		/// <summary>
		/// The filter argument is not inspected. Setting IsPoleSelectionModeActive to false runs
		/// OnIsPoleSelectionModeActiveChanged through the generated setter, which clears
		/// selections.
		/// </summary>
		private void OnFilterChanged(ProtoReference<DataFilter> filter)
		{
			if (IsPoleSelectionModeActive)
			{
				// Exit pole selection mode when filters change, since the displayed poles are no longer valid
				IsPoleSelectionModeActive = false;
			}
		}

		private void OnIsWeightedChanged(bool value)
		{
			// Sends this view model with the new value, so receivers can tell which stereonet
			// changed.
			WeakReferenceMessenger.Default.Send(new IsWeightedChangedMessage(value, this));
		}

		private void OnVectorModeChanged(eVectorMode value)
		{
			WeakReferenceMessenger.Default.Send(new VectorModeChangedMessage(value, this));
		}

		private void OnVectorModeChangedUpdateProperty(eVectorMode value)
		{
			OnPropertyChanged(nameof(this.DipsDataVectorMode));
		}

		private void OnProjectionModeChanged(StereonetProjectionMode value)
		{
			WeakReferenceMessenger.Default.Send(new ProjectionModeChangedMessage(value, this));
		}

		/// <summary>
		/// Assigning the generated property raises PropertyChanged for DisplayOptions.
		/// </summary>
		private void OnDisplayOptionsDVChanged(Stereonet2DDisplayOptions value)
		{
			this.DisplayOptions = value;
		}

		private void OnShowLegendChanged(bool isVisible)
		{
			this.LegendVM.IsVisible = isVisible;
		}

		/// <summary>
		/// Reacts only to IsVisible. The state is written only when it differs from the legend, and
		/// the write is recorded as "Show Legend" or "Hide Legend".
		/// </summary>
		private void OnLegendVMPropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(LegendViewModel.IsVisible))
			{
				bool isVisible = this.LegendVM.IsVisible;
				if (_showLegend.Value != isVisible)
				{
					_showLegend.SetState(isVisible).Rename(isVisible ? "Show Legend" : "Hide Legend").Do();
				}
			}
		}

		#endregion

		#region DisplayOptions

		/// <summary>
		/// The source generator turns this field into a public DisplayOptions property with change
		/// notification.
		/// </summary>
		[ObservableProperty]
		private Stereonet2DDisplayOptions displayOptions;
		#endregion DisplayOptions

		#region ITrendPlungeSource

		/// <summary>
		/// Generates a public Orientation property with change notification; its value is either
		/// empty or a trend and plunge.
		/// </summary>
		[ObservableProperty]
		private Maybe<TrendPlunge> orientation;
		#endregion ITrendPlungeSource

		#region IStereonetSettings

		/// <summary>
		/// Generates a public Logical property holding an optional 2D vector, with change
		/// notification.
		/// </summary>
		[ObservableProperty] private Maybe<Vector2D> logical;
		#endregion IStereonetSettings

		#region IPoleSelectionModeActive
		/// <summary>
		/// Generates IsPoleSelectionModeActive; setting it to a new value runs the partial handler
		/// below.
		/// </summary>
		[ObservableProperty]
		private bool isPoleSelectionModeActive;

		/// <summary>
		/// The generated setter calls this only when the value actually changes. The view callback
		/// runs first, then the message is sent. On exit, both the view selection and the grid
		/// selection are cleared with empty lists.
		/// </summary>
		partial void OnIsPoleSelectionModeActiveChanged(bool value)
		{
			// Notify any view that is sourcing mouse events externally (e.g. Stereonet2DControl overlay)
			PoleSelectionModeChangedCallback?.Invoke(value);

			WeakReferenceMessenger.Default.Send(new PoleSelectionModeChangedMessage(value, this));

			// When exiting pole selection mode, clear the grid selection so that the
			// data grid doesn't show a stale row highlight after the user dismisses
			// the active pole selection.
			if (!value)
			{
				WeakReferenceMessenger.Default.Send(new RequestSelectionInViewMessage(new List<object>()));
				processedDataVM?.RequestGridSelectionCallback?.Invoke(new List<PoleWithExtraData>());
			}
		}
		#endregion IPoleSelectionModeActive

		#endregion Interfaces
	}
}
