/*
 * Derives the global best-fit plane from unweighted and weighted eigenvector analysis results and
 * hands both, with the weighting flag, visibility options and color, to the shared global plane
 * entity base.
 */
using System.Drawing;
using System.Linq;
using LORRAVIA.CommonCode;
using CSharpFunctionalExtensions;
using DipsAPI;
using static DipsComputeFlow.Data.ComputeFolds;
using DipsData.FeatureAnalysis;
using Plane = DipsData.FeatureAnalysis.Plane;

namespace DipsProject.ViewModels;

public class GlobalBestFitPlaneEntity : GlobalPlaneEntity {
    /// <summary>
    /// Each result maps to a Plane built from the last entry of EigenPlanes, but only when the list
    /// and that entry both have values; otherwise it yields Maybe&lt;Plane&gt;.None.
    /// </summary>
    public GlobalBestFitPlaneEntity(
        DynamicValue<EigenVectorAnalysisResults> unweightedGlobalBestFitDV,
        DynamicValue<EigenVectorAnalysisResults> weightedGlobalBestFitDV,
        DynamicValue<bool> weightedDV,
        SettableState<GlobalPlaneEntityVisibility> options,
        SettableState<Color> color
        )
        : base(
            unweightedGlobalBestFitDV.Map(x =>                 x.EigenPlanes.HasValue && x.EigenPlanes.Value.Last().HasValue
                    ? new Plane(x.EigenPlanes.Value.Last().Value)
                    : Maybe<Plane>.None),
            weightedGlobalBestFitDV.Map(x => x.EigenPlanes.HasValue && x.EigenPlanes.Value.Last().HasValue
                    ? new Plane(x.EigenPlanes.Value.Last().Value)
                    : Maybe<Plane>.None),
            weightedDV,
            options,
            color) { }

    /// <summary>
    /// Fixed label, the same for weighted and unweighted.
    /// </summary>
    public override string Name => "Global Best Fit Plane";
}
