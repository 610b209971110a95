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
        /// Lazily filters every tracked state each time it is enumerated. Only the five traverse
        /// types whose discontinuities lie at a distance along the traverse count: the linear
        /// scanline and the linear and curved boreholes; any other type is excluded.
        /// </summary>
        public IEnumerable<ITrackableSetItem<OrientationDataSet>> SetsWithDistance =>
            GetAllTrackedStates.Where(x =>
                    x.GetValueRaw().OrientationDataType == eOrientationDataType.LinearScanline
                    || x.GetValueRaw().OrientationDataType == eOrientationDataType.LinearBoreholeOrientedCore
                    || x.GetValueRaw().OrientationDataType == eOrientationDataType.LinearBoreholeTeleviewer
                    || x.GetValueRaw().OrientationDataType == eOrientationDataType.CurvedBoreholeOrientedCore
                    || x.GetValueRaw().OrientationDataType == eOrientationDataType.CurvedBoreholeTeleviewer
                    );

        
    }
}
