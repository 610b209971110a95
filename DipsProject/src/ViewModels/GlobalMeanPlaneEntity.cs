/*
 * Gives the global mean plane its display name. Plane choice, visibility and colour all come from
 * `GlobalPlaneEntity`, which receives every constructor argument in the same order.
 */
using System.Drawing;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsData.FeatureAnalysis;
using LORRAVIA.CommonCode;
using Plane = DipsData.FeatureAnalysis.Plane;

namespace DipsProject.ViewModels;

public class GlobalMeanPlaneEntity : GlobalPlaneEntity
{
    public GlobalMeanPlaneEntity(DynamicValue<Maybe<Plane>> unweightedGlobalMeanDV, DynamicValue<Maybe<Plane>> weightedGlobalMeanDV, DynamicValue<bool> weightedDV, SettableState<GlobalPlaneEntityVisibility> options, SettableState<Color> color) : base(unweightedGlobalMeanDV, weightedGlobalMeanDV, weightedDV, options, color)
    {
    }

    public override string Name => "Global Mean Plane";
}
