/*
 * Adds and removes temporary kinematic analysis entities in a flat entity collection supplied by
 * the owner; unlike the temp windows in the fold and set managers, these are never registered with
 * a temp-entity tracker.
 */
using System.Collections.ObjectModel;
using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.EntityViewModels
{
    public class KinematicAnalysisManager
    {
        private readonly ObservableCollection<IVisibilityObject> flatEntityListWritable;

        public KinematicAnalysisManager(ObservableCollection<IVisibilityObject> flatEntityListWritable)
        {
            this.flatEntityListWritable = flatEntityListWritable;
        }

        public TempKinematicAnalysisEntity AddTempKinematicAnalysis(bool isVisible, KinematicAnalysisSettings settings, eVectorMode vectorMode)
        {
            TempKinematicAnalysisEntity tempEntity = new TempKinematicAnalysisEntity(isVisible, settings, vectorMode);
            flatEntityListWritable.Add(tempEntity);
            return tempEntity;
        }
        /// <summary>
        /// Removes the entity from the flat collection; nothing else is cleared.
        /// </summary>
        public void RemoveTempKinematicAnalysis(TempKinematicAnalysisEntity tempEntity)
        {
            flatEntityListWritable.Remove(tempEntity);
        }
    }
}
