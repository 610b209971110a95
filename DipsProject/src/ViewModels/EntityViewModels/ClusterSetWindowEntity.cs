/*
 * Set window entity whose pole window is a cluster window built from the planar poles given to the
 * constructor. All other arguments pass unchanged to the base set window.
 */
using System.Drawing;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using LORRAVIA.CommonCode;
using eVectorMode = DipsAPI.eVectorMode;
using ClusterWindow = DipsData.FeatureAnalysis.ClusterWindow;

namespace DipsProject.ViewModels.EntityViewModels;

public class ClusterSetWindowEntity : SetWindowEntity
{
    private readonly ClusterWindow _clusterWindow;
    
    public ClusterSetWindowEntity(ITrackableSetItem<SetEntityInfo> objectReference, SettableState<Color> color,
        SettableState<SetWindowEntityVisibility> options, IVisibilityObjectManager manager,
        DynamicValue<eVectorMode> vectorMode, IEnumerable<Planar> polesInThisCluster) : base(objectReference, color,
        options, manager, vectorMode)
    {
        // The window is built once here. Window returns the same instance for the life of the
        // entity.
        _clusterWindow = new ClusterWindow(polesInThisCluster);
    }

    public override IPoleWindow Window => _clusterWindow;
}
