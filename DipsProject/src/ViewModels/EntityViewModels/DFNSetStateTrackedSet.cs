/*
 * Binds the generic state-tracked set to DFN set realization templates and adds no members of its
 * own.
 */
using DipsAPI;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;

namespace DipsProject.ViewModels.EntityViewModels
{
    public class DFNSetStateTrackedSet : StateTrackedSet<DFNSetRealizationTemplate>
    {
        /// <summary>
        /// Passes all six arguments unchanged to the base constructor; a caller may omit
        /// toFollowWith, which then passes null.
        /// </summary>
        public DFNSetStateTrackedSet(string nameOfSet, IList<AppAPI.ProtoReference<DipsAPI.DFNSetRealizationTemplate>> listOfStateToTrack, Func<DFNSetRealizationTemplate, DFNSetRealizationTemplate> cloneState, Func<DFNSetRealizationTemplate, string> stateNameBuilder, IUndoRedoManager undoRedoManager, Action toFollowWith = null) : base(nameOfSet, listOfStateToTrack, cloneState, stateNameBuilder, undoRedoManager, toFollowWith)
        {

        }
    }
}
