/*
 * Keeps an ordered, index-addressed list of user-defined planes, passes inserts and removals
 * straight to one DynamicValueList and disposes it with this object; unlike the set and traverse
 * classes, it creates no compute tasks.
 */
using LORRAVIA.CommonCode;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.PoleData;
using static DipsData.FeatureAnalysis.SetStatistics;

namespace DipsComputeFlow.Data;

public class ComputeUserPlanes : IDisposable {
    // User Planes
    public readonly DynamicValueList<Plane, DynamicValue<Plane>> UserPlaneList;
    
    
    public ComputeUserPlanes() {
        UserPlaneList = new DynamicValueList<Plane, DynamicValue<Plane>>();
    }
    
    public void InsertAt(int index, DynamicValue<Plane> plane) {
        UserPlaneList.Insert(index, plane);
    }
    
    public void RemoveAt(int index) {
        UserPlaneList.RemoveAt(index);
    }

    public void Dispose() {
        UserPlaneList.Dispose();
    }
}
