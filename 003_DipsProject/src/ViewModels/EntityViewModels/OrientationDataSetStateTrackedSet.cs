using DipsAPI;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsProject.ViewModels.EntityViewModels
{
    /// <summary>
    /// Undo/redo-tracked collection of orientation data sets, with a filter for the sets whose data
    /// type carries position along a line.
    /// </summary>
    public class OrientationDataSetStateTrackedSet : StateTrackedSet<OrientationDataSet>
    {
        public OrientationDataSetStateTrackedSet(string nameOfSet, IList<AppAPI.ProtoReference<DipsAPI.OrientationDataSet>> listOfStateToTrack, Func<OrientationDataSet, OrientationDataSet> cloneState, Func<OrientationDataSet, string> stateNameBuilder, IUndoRedoManager undoRedoManager, Action toFollowWith = null) : base(nameOfSet, listOfStateToTrack, cloneState, stateNameBuilder, undoRedoManager, toFollowWith)
        {

        }

        /// <summary>
        /// Lazily filters every tracked state each time it is enumerated. Only these five types
        /// count: distance, field and spacing lines, multiline distance and scanline; any other
        /// type is excluded.
        /// </summary>
        public IEnumerable<ITrackableSetItem<OrientationDataSet>> SetsWithDistance =>
            GetAllTrackedStates.Where(x =>
                    x.GetValueRaw().OrientationDataType == eOrientationDataType.LineWithDistanceData
                    || x.GetValueRaw().OrientationDataType == eOrientationDataType.LineWithFieldData
                    || x.GetValueRaw().OrientationDataType == eOrientationDataType.LineWithSpacingData
                    || x.GetValueRaw().OrientationDataType == eOrientationDataType.MultilineWithDistanceData
                    || x.GetValueRaw().OrientationDataType == eOrientationDataType.ScanLine
                    );

        
    }
}
