/*
 * Manages user plane entities for the entity tree. Permanent planes go into the user plane group
 * and the flat visibility list. A temporary plane goes only into the flat list and becomes the
 * tracker's active temporary entity. Each PlaneEntity receives this manager, the entity manager's
 * UserPlanes, the operation and undo/redo managers, the reporting orientation convention and an
 * edit permission. Removing a permanent plane finds it by tracked set item, removes it from both
 * lists and disposes it.
 */
using DipsAPI;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DipsProject.ViewModels.EntityViewModels
{
    public class UserPlaneManager
    {
        private readonly EntityManager entityManager;
        private readonly ObservableCollection<IVisibilityObject> flatEntityListWritable;
        private readonly TypeGroupEntity<IPlaneEntity> userPlaneGroupEntity;
		private readonly Func<EntityManager.UserPlaneInfo, SettableState<PlaneEntityVisibility>> getVisibilityState;
		private readonly IOperationManager operationManager;
		private readonly IUndoRedoManager undoRedoManager;
		private readonly DynamicValue<eOrientationConvention> reportingOrientationConvention;
        private readonly ITempEntityTracker tempEntityTracker;

		public UserPlaneManager(EntityManager entityManager, ObservableCollection<IVisibilityObject> flatEntityListWritable,
            TypeGroupEntity<IPlaneEntity> userPlaneGroupEntity, Func<EntityManager.UserPlaneInfo, SettableState<PlaneEntityVisibility>> getVisibilityState, IOperationManager operationManager, IUndoRedoManager undoRedoManager, 
            DynamicValue<eOrientationConvention> reportingOrientationConvention, 
            ITempEntityTracker tempEntityTracker)
        {
            this.entityManager = entityManager;
            this.flatEntityListWritable = flatEntityListWritable;
            this.userPlaneGroupEntity = userPlaneGroupEntity;
            this.getVisibilityState = getVisibilityState;
            this.operationManager = operationManager;
            this.undoRedoManager = undoRedoManager;
            this.reportingOrientationConvention = reportingOrientationConvention;
            this.tempEntityTracker = tempEntityTracker;
        }

        public TempPlaneEntity AddTempUserPlane(EntityManager.TempUserPlaneInfo userPlaneInfo)
        {
            var tempPlaneEntity = new TempPlaneEntity(userPlaneInfo.Color, userPlaneInfo.ID, userPlaneInfo.Plane);

            flatEntityListWritable.Add(tempPlaneEntity);

            tempEntityTracker.SetActiveTempEntity(tempPlaneEntity);

            return tempPlaneEntity;
        }

        /// <summary>
        /// The temporary plane is not disposed here, only taken out of the flat list.
        /// </summary>
        public void RemoveTempUserPlane(TempPlaneEntity tempPlaneEntity)
        {
            flatEntityListWritable.Remove(tempPlaneEntity);

            // The active temporary entity is cleared to null whatever it was, not only when it is
            // this plane.
            tempEntityTracker.SetActiveTempEntity(null);
        }

        public void AddUserPlane(EntityManager.UserPlaneInfo userPlaneInfo, int ind, bool canEdit)
        {
            var userPlane = new PlaneEntity(userPlaneInfo.TrackedSetItem, userPlaneInfo.ColorDV, getVisibilityState(userPlaneInfo), operationManager, undoRedoManager, this, reportingOrientationConvention, entityManager.UserPlanes, canEdit)
            {
                IsParentVisible = userPlaneGroupEntity.IsVisible
            };

            // The group receives the plane at position ind, while the flat list below only
            // appends.
            userPlaneGroupEntity.ChildEntities.Insert(ind, userPlane);

            flatEntityListWritable.Add(userPlane);
        }

        public void RemoveUserPlane(EntityManager.UserPlaneInfo userPlaneInfo, int ind)
        {
            // The match decides whether anything is removed. The group entry removed is then the
            // one at ind, while the flat list removal and Dispose act on the matched entity.
            var matchingChild = userPlaneGroupEntity.ChildEntities.FirstOrDefault(x => Object.Equals(x.TrackableSetItem, userPlaneInfo.TrackedSetItem));

            if (matchingChild != null)
            {
                userPlaneGroupEntity.ChildEntities.RemoveAt(ind);

                flatEntityListWritable.Remove(matchingChild);

                matchingChild.Dispose();
            }
        }

        public TypeGroupEntity<IPlaneEntity> UserPlaneGroupEntity => userPlaneGroupEntity;
    }
}
