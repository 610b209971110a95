/*
 * Keeps the traverse group's child list and the flat visibility list in step as traverses are
 * added and removed. AddTraverse builds a TraverseEntity from the traverse info, a visibility
 * state from the supplied factory, the shared weighting settings and the traverse part of the
 * symbol display options. RemoveTraverse finds the child by its tracked set item, removes it from
 * both lists and disposes it.
 */
using DipsAPI;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DipsProject.ViewModels.EntityViewModels
{
    public class TraverseManager
    {
        private readonly ObservableCollection<IVisibilityObject> flatEntityListWritable;
        private readonly TypeGroupEntity<TraverseEntity> traverseGroupEntity;
		/// <summary>
		/// Called once for each added traverse to obtain its visibility state.
		/// </summary>
		private readonly Func<EntityManager.TraverseInfo, SettableState<TraverseEntityVisibility>> getVisibilityState;
        private readonly DynamicValue<WeightingSettings> weightingSettingsDV;
        private readonly DynamicValue<GeneralSymbolDisplayOptions> generalSymbolDisplayOptionsDV;

		public TraverseManager(ObservableCollection<IVisibilityObject> flatEntityListWritable,
            TypeGroupEntity<TraverseEntity> traverseGroupEntity, Func<EntityManager.TraverseInfo, SettableState<TraverseEntityVisibility>> getVisibilityState,
            DynamicValue<WeightingSettings> weightingSettingsDV, DynamicValue<GeneralSymbolDisplayOptions> generalSymbolDisplayOptionsDV)
        {
            this.flatEntityListWritable = flatEntityListWritable;
            this.traverseGroupEntity = traverseGroupEntity;
            this.getVisibilityState = getVisibilityState;
            this.weightingSettingsDV = weightingSettingsDV;
            this.generalSymbolDisplayOptionsDV = generalSymbolDisplayOptionsDV;
        }

        public void AddTraverse(EntityManager.TraverseInfo traverseInfo, int ind)
        {
            var newTraverse = new TraverseEntity(traverseInfo.TrackedSetItem, traverseInfo.TraverseDV,
                getVisibilityState(traverseInfo),
                weightingSettingsDV, generalSymbolDisplayOptionsDV.Map(x => x.Traverses))
            {
                IsParentVisible = traverseGroupEntity.IsVisible
            };

            traverseGroupEntity.ChildEntities.Insert(ind, newTraverse);

            // Appended rather than inserted, so the flat list follows the order of addition, not
            // the position in the group.
            flatEntityListWritable.Add(newTraverse);
        }

        public void RemoveTraverse(EntityManager.TraverseInfo traverseInfo, int ind)
        {
            // Matching uses Object.Equals, so a null tracked item matches a child whose item is
            // also null; the index argument is not used here.
            var matchingChild = traverseGroupEntity.ChildEntities.FirstOrDefault(x => Object.Equals(x.TrackableSetItem, traverseInfo.TrackedSetItem));

            // With no match, neither list changes and nothing is disposed.
            if (matchingChild != null)
            {
                traverseGroupEntity.ChildEntities.Remove(matchingChild);

                flatEntityListWritable.Remove(matchingChild);

                matchingChild.Dispose();
            }
        }

        public TypeGroupEntity<TraverseEntity> TraverseGroupEntity => traverseGroupEntity;
    }
}
