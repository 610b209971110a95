/*
 * Creates and removes the view-model entities for sets: temporary set windows and manual
 * cluster-centre placement while drawing, and for each tracked set a set window paired with a
 * mean-set-plane statistics entity. The window's concrete type is chosen from the type stored on
 * the tracked set, and cluster windows get their poles from the set's stored cluster bearings.
 * Each permanent entity is inserted into its typed group at the caller's index and appended to the
 * shared flat list; removal finds both by tracked item, removes them and disposes them. Statistics
 * are read from the compute output by the set's position among the tracked sets, falling back to
 * the first result when out of range.
 */
using System.Collections.ObjectModel;
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsComputeFlow.Data;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.EntityViewModels
{
    public class SetManager
    {
        private readonly EntityManager entityManager;
        private readonly ObservableCollection<IVisibilityObject> flatEntityListWritable;
        private readonly TypeGroupEntity<ISetWindowEntity> setWindowGroupEntity;
        private readonly TypeGroupEntity<SetEntity> setGroupEntity;


        private readonly Func<EntityManager.SetInfo, SettableState<SetWindowEntityVisibility>> getSetWindowVisibilityState;
        /// <summary>
        /// Supply the visibility state for a set's window and for its mean-plane entity; each is
        /// called once per created entity.
        /// </summary>
        private readonly Func<EntityManager.SetInfo, SettableState<SetEntityVisibility>> getMeanSetPlaneVisibilityState;

        private readonly DynamicValue<ComputeSets> setsDV;
        private readonly DynamicValue<bool> isWeightedDV;

        private readonly IOperationManager operationManager;
        private readonly IUndoRedoManager undoRedoManager;

        private readonly DynamicValue<eOrientationConvention> reportingOrientationConvention;
        private readonly DynamicValue<eVectorMode> vectorMode;

        private readonly ITempEntityTracker tempEntityTracker;

        private readonly Func<ProtoReference<DataFilter>, IEnumerable<DipsData.BearingData.Planar>> getPolesForFilter;

        /// <summary>
        /// Reads the tracked sets from the entity manager on every access rather than keeping a
        /// copy.
        /// </summary>
        public IEnumerable<ITrackableSetItem<SetEntityInfo>> TrackableSetItems { get => this.entityManager.Sets.GetAllTrackedStates; }


        public SetManager(EntityManager entityManager,
            ObservableCollection<IVisibilityObject> flatEntityListWritable,
            TypeGroupEntity<ISetWindowEntity> setWindowGroupEntity,
            TypeGroupEntity<SetEntity> setGroupEntity,
            Func<EntityManager.SetInfo, SettableState<SetWindowEntityVisibility>> getSetWindowVisibilityState,
            Func<EntityManager.SetInfo, SettableState<SetEntityVisibility>> getMeanSetPlaneVisibilityState,
            DynamicValue<ComputeSets> setsDV,
            DynamicValue<bool> isWeightedDV,
            IOperationManager operationManager,
            IUndoRedoManager undoRedoManager,
            DynamicValue<eOrientationConvention> reportingOrientationConvention,
            DynamicValue<eVectorMode> vectorMode,
            ITempEntityTracker tempEntityTracker,
            Func<ProtoReference<DataFilter>, IEnumerable<DipsData.BearingData.Planar>> getPolesForFilter)
        {
            this.entityManager = entityManager;
            this.flatEntityListWritable = flatEntityListWritable;
            this.setWindowGroupEntity = setWindowGroupEntity;
            this.setGroupEntity = setGroupEntity;
            this.getSetWindowVisibilityState = getSetWindowVisibilityState;
            this.getMeanSetPlaneVisibilityState = getMeanSetPlaneVisibilityState;
            this.setsDV = setsDV;
            this.isWeightedDV = isWeightedDV;
            this.operationManager = operationManager;
            this.undoRedoManager = undoRedoManager;
            this.reportingOrientationConvention = reportingOrientationConvention;
            this.vectorMode = vectorMode;
            this.tempEntityTracker = tempEntityTracker;

            this.getPolesForFilter = getPolesForFilter;
        }


        /// <summary>
        /// The DrawingStarted callback makes this window active again whenever drawing on it
        /// restarts.
        /// </summary>
        public TempWindowEntity AddTempSetWindow(EntityManager.TempSetWindowInfo setWindowInfo)
        {
            TempWindowEntity tempWindowEntity = new TempWindowEntity(setWindowInfo.Color, setWindowInfo.ID, setWindowInfo.SetWindow);
            tempWindowEntity.DrawingStarted = () => {tempEntityTracker.SetActiveTempEntity(tempWindowEntity);};
            flatEntityListWritable.Add(tempWindowEntity);
            tempEntityTracker.SetActiveTempEntity(tempWindowEntity);
            return tempWindowEntity;
        }
        /// <summary>
        /// Adds an already-built temp window and makes it active; it does not set DrawingStarted,
        /// so the instance keeps whatever callback it already has.
        /// </summary>
        public void AddTempSetWindow(TempWindowEntity tempWindowEntity)
        {
            flatEntityListWritable.Add(tempWindowEntity);
            tempEntityTracker.SetActiveTempEntity(tempWindowEntity);
        }
        public void RemoveTempSetWindow(TempWindowEntity tempWindowEntity)
        {
            flatEntityListWritable.Remove(tempWindowEntity);
            tempEntityTracker.SetActiveTempEntity(null);
        }


        /// <summary>
        /// Becomes the active temp entity at once; no DrawingStarted hook is set, so it is made
        /// active only here.
        /// </summary>
        public TempClusterCentersPlacementEntity AddTempClusters(ManualClusterAnalysisSettings options)
        {
            TempClusterCentersPlacementEntity tempClustersEntity = new TempClusterCentersPlacementEntity(options);
            flatEntityListWritable.Add(tempClustersEntity);
            tempEntityTracker.SetActiveTempEntity(tempClustersEntity);
            return tempClustersEntity;
        }

        /// <summary>
        /// Clears the active temp entity to null whichever one was active.
        /// </summary>
        public void RemoveTempClusters(TempClusterCentersPlacementEntity tempClustersEntity)
        {
            flatEntityListWritable.Remove(tempClustersEntity);
            tempEntityTracker.SetActiveTempEntity(null);
        }


        /// <summary>
        /// Same insert pattern as for folds: the window and its statistics entity go to the same
        /// index in their groups and are appended to the flat list. The statistics entity shares
        /// the window's VisibilityObjectManager.
        /// </summary>
        public void AddSetWindowAndSetResults(EntityManager.SetInfo setInfo, int ind)
        {
            ISetWindowEntity setWindowEntity = CreateSetWindowEntity(setInfo);

            // A new child takes the group's current visibility as its parent state.
            setWindowEntity.IsParentVisible = setWindowGroupEntity.IsVisible;
            setWindowGroupEntity.ChildEntities.Insert(ind, setWindowEntity);
            flatEntityListWritable.Add(setWindowEntity);

            SetEntity setEntity = new SetEntity(setInfo.TrackedSetItem,
                setInfo.MeanSetPlaneColorCV,
                setsDV.Bind(x =>
                {
                    // Find the index of the setInfo.TrackedSetItem in the list
                    var index = entityManager.Sets.GetAllTrackedStates
                        .Select(item => item.GetProtoReference())
                        .ToList()
                        .IndexOf(setInfo.TrackedSetItem.GetProtoReference());

                    // Defensive: check index within bounds
                    if (index < 0 || index >= x.UnweightedSetStatisticsOutputs.Count)
                    {
                        // Worked example: with three tracked sets and this set second, index is 1
                        // and output 1 is used. If the set is not found (index -1) or the outputs
                        // hold fewer entries than its index, output 0 is used when any exist; with
                        // no outputs, a constant dynamic value holding default
                        // SetStatisticsResults is returned, since the list elements are themselves
                        // dynamic values.
                        return x.UnweightedSetStatisticsOutputs.Count > 0
                            ? x.UnweightedSetStatisticsOutputs[0]
                            : DynamicValue.DynamicValueFromConstant(default(SetStatisticsResults));
                    }

                    // The lookup runs again each time the sets value changes, so the entity
                    // follows its set when sets are reordered.
                    return x.UnweightedSetStatisticsOutputs[index];
                }),

                setsDV.Bind(x =>
                {
                    // Same lookup against the weighted outputs; each list is range-checked on its
                    // own, so one can fall back while the other does not.
                    var index = entityManager.Sets.GetAllTrackedStates
                        .Select(item => item.GetProtoReference())
                        .ToList()
                        .IndexOf(setInfo.TrackedSetItem.GetProtoReference());

                    if (index < 0 || index >= x.WeightedSetStatisticsOutputs.Count)
                    {
                        return x.WeightedSetStatisticsOutputs.Count > 0
                            ? x.WeightedSetStatisticsOutputs[0]
                            : DynamicValue.DynamicValueFromConstant(default(SetStatisticsResults));
                    }

                    return x.WeightedSetStatisticsOutputs[index];
                }),
                isWeightedDV,
                getMeanSetPlaneVisibilityState(setInfo),
                setWindowEntity.VisibilityObjectManager) { IsParentVisible = setGroupEntity.IsVisible};

            setGroupEntity.ChildEntities.Insert(ind, setEntity);
            flatEntityListWritable.Add(setEntity);
        }
        /// <summary>
        /// Finds each entity by its tracked item; a missing entity is skipped. The statistics
        /// entity is removed and disposed before the window.
        /// </summary>
        public void RemoveSetWindowAndSetResults(EntityManager.SetInfo setInfo, int ind)
        {
            SetEntity? setEntityToNull = setGroupEntity.ChildEntities.FirstOrDefault(x => Equals(x.TrackableSetItem, setInfo.TrackedSetItem));
            if (setEntityToNull != null)
            {
                setGroupEntity.ChildEntities.Remove(setEntityToNull);
                flatEntityListWritable.Remove(setEntityToNull);
                setEntityToNull.Dispose();
            }
            ISetWindowEntity? setWindowEntityToNull = setWindowGroupEntity.ChildEntities.FirstOrDefault(x => Equals(x.TrackableSetItem, setInfo.TrackedSetItem));
            if (setWindowEntityToNull != null)
            {
                setWindowGroupEntity.ChildEntities.Remove(setWindowEntityToNull);
                flatEntityListWritable.Remove(setWindowEntityToNull);
                setWindowEntityToNull.Dispose();
            }
        }

        /// <summary>
        /// Picks the window class from the set's stored window type. A fresh
        /// GroupedVisibilityObjectManager is made here and later handed on to the set's statistics
        /// entity through the window.
        /// </summary>
        private ISetWindowEntity CreateSetWindowEntity(EntityManager.SetInfo setInfo)
        {
            ISetWindowEntity setWindowEntity;
            GroupedVisibilityObjectManager visibilityObjectManager = new GroupedVisibilityObjectManager();

            // Read from the tracked item's current value at creation time; a later type change
            // does not rebuild the window.
            eSetWindowType windowType = setInfo.TrackedSetItem.Value.SetWindowEntityInfo.SetWindowType;
            switch (windowType)
            {
                case eSetWindowType.Circular:
                    setWindowEntity = new CircularSetWindowEntity(setInfo.TrackedSetItem,
                        setInfo.SetWindowColorCV,
                        getSetWindowVisibilityState(setInfo),
                        visibilityObjectManager,
                        this.operationManager,
                        undoRedoManager,
                        this,
                        reportingOrientationConvention,
                        entityManager.Sets,
                        vectorMode);
                    break;
                case eSetWindowType.Curved:
                    setWindowEntity = new CurvedSetWindowEntity(setInfo.TrackedSetItem,
                        setInfo.SetWindowColorCV,
                        getSetWindowVisibilityState(setInfo),
                        visibilityObjectManager,
                        this.operationManager,
                        undoRedoManager,
                        this,
                        reportingOrientationConvention,
                        entityManager.Sets,
                        vectorMode
                        );
                    break;
                case eSetWindowType.WrappedFreehand:
                    setWindowEntity = new FreehandSetWindowEntity(setInfo.TrackedSetItem,
                        setInfo.SetWindowColorCV,
                        getSetWindowVisibilityState(setInfo),
                        visibilityObjectManager,
                        this.operationManager,
                        this.undoRedoManager,
                        this,
                        reportingOrientationConvention,
                        entityManager.Sets,
                        vectorMode
                        );
                    break;
                case eSetWindowType.Cluster:
                    // Cluster windows are built from a fixed pole list and get no operation, undo
                    // or set-list dependencies, unlike the three other window types.
                    setWindowEntity = new ClusterSetWindowEntity(setInfo.TrackedSetItem,
                        setInfo.SetWindowColorCV,
                        getSetWindowVisibilityState(setInfo),
                        visibilityObjectManager,
                        vectorMode,
                        GetPolesForCluster(setInfo.TrackedSetItem)
                        );
                    break;
                default:
                    // Any window type without a case here fails creation with this exception, so a
                    // new type needs its own branch.
                    throw new Exception("Unknown Set Window type.");
            }
            return setWindowEntity;
        }

        /// <summary>
        /// Turns each stored cluster bearing into a planar pole from its trend and plunge in
        /// radians. A null ClusterSetWindow throws at once, but the Select is deferred, so the
        /// poles are built only when enumerated, and again on each enumeration.
        /// </summary>
        private IEnumerable<DipsData.BearingData.Planar> GetPolesForCluster(ITrackableSetItem<SetEntityInfo> setItem)
        {
                return (setItem.Value.SetWindowEntityInfo.ClusterSetWindow ?? throw new InvalidOperationException("ClusterSetWindow is null")).ClusterBearings.Select(tp => 
                new DipsData.BearingData.Planar(new DipsData.BearingData.TrendPlunge(tp.Trend.AngleRadians, tp.Plunge.AngleRadians)));
        }


        /// <summary>
        /// Expose the two groups that the set entities are inserted into.
        /// </summary>
        public TypeGroupEntity<ISetWindowEntity> SetWindowGroupEntity { get => this.setWindowGroupEntity; }
        public TypeGroupEntity<SetEntity> SetGroupEntity { get => this.setGroupEntity; }



    }
}
