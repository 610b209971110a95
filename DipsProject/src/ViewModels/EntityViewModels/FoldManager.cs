/*
 * Builds and tears down the view-model entities for folds: a temporary window while one is being
 * drawn, and for each tracked fold a freehand fold window paired with a fold result entity. Each
 * permanent entity goes into its typed group's child list at a caller-given index and is also
 * appended to a flat entity collection passed in by the owner, so both lists must be changed
 * together on add and remove. Temporary windows are made the active entity in the temp-entity
 * tracker, and the tracker is cleared when they are removed. Fold results read the compute output
 * by finding the fold's position among the tracked folds.
 */
using System.Collections.ObjectModel;
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsComputeFlow.Data;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.EntityViewModels
{
    public class FoldManager
    {
        private readonly EntityManager entityManager;
        /// <summary>
        /// Flat collection that receives every entity this class creates, alongside the group
        /// lists; it is handed in through the constructor and only added to or removed from here.
        /// </summary>
        private readonly ObservableCollection<IVisibilityObject> flatEntityListWritable;
        private readonly TypeGroupEntity<IFoldWindowEntity> foldWindowGroupEntity;
        private readonly TypeGroupEntity<FoldEntity> foldGroupEntity;


        /// <summary>
        /// Supply the visibility state for a fold's window and for its result entity; each is
        /// called once, when that entity is created.
        /// </summary>
        private readonly Func<EntityManager.FoldInfo, SettableState<FoldWindowEntityVisibility>> getFoldWindowVisibilityState;
        private readonly Func<EntityManager.FoldInfo, SettableState<FoldEntityVisibility>> getFoldEntityVisibilityState;

        /// <summary>
        /// Compute output whose unweighted and weighted fold lists are indexed by each fold's
        /// position among the tracked folds, so those lists are expected to follow the tracked
        /// order.
        /// </summary>
        private readonly DynamicValue<ComputeFolds> foldsDV;
        private readonly DynamicValue<bool> isWeightedDV;

        private readonly IOperationManager operationManager;
        private readonly IUndoRedoManager undoRedoManager;

        private readonly DynamicValue<eOrientationConvention> reportingOrientationConvention;
        private readonly DynamicValue<eVectorMode> vectorMode;

        private readonly ITempEntityTracker tempEntityTracker;

        public FoldManager(EntityManager entityManager,
            ObservableCollection<IVisibilityObject> flatEntityListWritable,
            TypeGroupEntity<IFoldWindowEntity> foldWindowGroupEntity,
            TypeGroupEntity<FoldEntity> foldGroupEntity,
            Func<EntityManager.FoldInfo, SettableState<FoldWindowEntityVisibility>> getFoldWindowVisibilityState,
            Func<EntityManager.FoldInfo, SettableState<FoldEntityVisibility>> getFoldEntityVisibilityState,
            DynamicValue<ComputeFolds> foldsDV,
            DynamicValue<bool> isWeightedDV,
            IOperationManager operationManager,
            IUndoRedoManager undoRedoManager,
            DynamicValue<eOrientationConvention> reportingOrientationConvention,
            DynamicValue<eVectorMode> vectorMode,
            ITempEntityTracker tempEntityTracker)
        {
            this.entityManager = entityManager;
            this.flatEntityListWritable = flatEntityListWritable;
            this.foldWindowGroupEntity = foldWindowGroupEntity;
            this.foldGroupEntity = foldGroupEntity;
            this.getFoldWindowVisibilityState = getFoldWindowVisibilityState;
            this.getFoldEntityVisibilityState = getFoldEntityVisibilityState;
            this.foldsDV = foldsDV;
            this.isWeightedDV = isWeightedDV;
            this.operationManager = operationManager;
            this.undoRedoManager = undoRedoManager;
            this.reportingOrientationConvention = reportingOrientationConvention;
            this.vectorMode = vectorMode;
            this.tempEntityTracker = tempEntityTracker;
        }


        /// <summary>
        /// Adds the temp window to the flat list and makes it the active temp entity; the
        /// DrawingStarted callback makes it active again whenever drawing on it restarts.
        /// </summary>
        public TempWindowEntity AddTempFoldWindow(EntityManager.TempFoldWindowInfo foldWindowInfo)
        {
            TempWindowEntity tempFoldWindowEntity = new TempWindowEntity(foldWindowInfo.Color, foldWindowInfo.ID, foldWindowInfo.FoldWindow);
            tempFoldWindowEntity.DrawingStarted = () => {tempEntityTracker.SetActiveTempEntity(tempFoldWindowEntity);};
            flatEntityListWritable.Add(tempFoldWindowEntity);
            tempEntityTracker.SetActiveTempEntity(tempFoldWindowEntity);
            return tempFoldWindowEntity;
        }
        /// <summary>
        /// Sets the tracker's active temp entity to null whichever temp entity was active at the
        /// time.
        /// </summary>
        public void RemoveTempFoldWindow(TempWindowEntity tempFoldWindowEntity)
        {
            flatEntityListWritable.Remove(tempFoldWindowEntity);
            tempEntityTracker.SetActiveTempEntity(null);
        }



        /// <summary>
        /// Inserts at ind in both group lists, so a fold's window and its result keep the same
        /// position in their groups; the flat list only appends. The result entity is given the
        /// window's VisibilityObjectManager, tying the two together.
        /// </summary>
        public void AddFoldWindowAndFoldResults(EntityManager.FoldInfo foldInfo, int ind)
        {
            IFoldWindowEntity foldWindowEntity = new FreehandFoldWindowEntity
            (foldInfo.TrackedSetItem,
            foldInfo.FoldWindowColorDV,
            getFoldWindowVisibilityState(foldInfo),
            new GroupedVisibilityObjectManager(),
            operationManager,
            undoRedoManager,
            this,
            reportingOrientationConvention,
            entityManager.Folds,
            vectorMode
            );
            // A new child takes the group's current visibility as its parent state.
            foldWindowEntity.IsParentVisible = foldWindowGroupEntity.IsVisible;

            foldWindowGroupEntity.ChildEntities.Insert(ind, foldWindowEntity);
            flatEntityListWritable.Add(foldWindowEntity);

            // Each binding recomputes the index whenever the folds value changes: it projects the
            // tracked folds to proto references and finds this fold's reference. For example, if
            // this fold is the third tracked fold, index 2 selects the third unweighted and
            // weighted outputs.
            FoldEntity foldEntity = new FoldEntity
            (foldInfo.TrackedSetItem,
            foldInfo.BestFitFoldPlaneColorDV,
            foldsDV.Bind(x => x.UnweightedFoldAnalysisOutputs[entityManager.Folds.GetAllTrackedStates.Select(item => item.GetProtoReference()).ToList().IndexOf(foldInfo.TrackedSetItem.GetProtoReference())]),
            foldsDV.Bind(x => x.WeightedFoldAnalysisOutputs[entityManager.Folds.GetAllTrackedStates.Select(item => item.GetProtoReference()).ToList().IndexOf(foldInfo.TrackedSetItem.GetProtoReference())]),
            isWeightedDV,
            getFoldEntityVisibilityState(foldInfo),
            foldWindowEntity.VisibilityObjectManager) { IsParentVisible = foldGroupEntity.IsVisible};

            foldGroupEntity.ChildEntities.Insert(ind, foldEntity);
            flatEntityListWritable.Add(foldEntity);
        }
        /// <summary>
        /// Looks up each entity by its tracked item; if no match is found that half is skipped, so
        /// repeating the call for a fold that is already removed does nothing. The result entity is
        /// removed before the window.
        /// </summary>
        public void RemoveFoldWindowAndFoldResults(EntityManager.FoldInfo foldInfo, int ind)
        {
            FoldEntity? foldEntityToNull = foldGroupEntity.ChildEntities.FirstOrDefault(x => Equals(x.TrackableSetItem, foldInfo.TrackedSetItem));
            if (foldEntityToNull != null) 
            {
                foldGroupEntity.ChildEntities.Remove(foldEntityToNull);
                flatEntityListWritable.Remove(foldEntityToNull);
                // Disposed only after it has left both the group list and the flat list.
                foldEntityToNull.Dispose();
            }

            IFoldWindowEntity? foldWindowEntityToNull = foldWindowGroupEntity.ChildEntities.FirstOrDefault(x => Equals(x.TrackableSetItem, foldInfo.TrackedSetItem));
            if (foldWindowEntityToNull != null)
            {
                foldWindowGroupEntity.ChildEntities.Remove(foldWindowEntityToNull);
                flatEntityListWritable.Remove(foldWindowEntityToNull);
                foldWindowEntityToNull.Dispose();
            }
        }


        public TypeGroupEntity<IFoldWindowEntity> FoldWindowGroupEntity { get => this.foldWindowGroupEntity; }
        public TypeGroupEntity<FoldEntity> FoldGroupEntity { get => this.foldGroupEntity;}
    }

}
