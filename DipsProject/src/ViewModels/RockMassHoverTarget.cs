using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;

namespace DipsProject.ViewModels
{
    /// <summary>
    /// Base type for the things a hover can point at.
    /// Closed set of hover kinds; records give value equality, so an unchanged hover compares
    /// equal.
    /// </summary>
    public abstract record RockMassHoverTarget;

    public sealed record RockMassHoverPole(int PoleIndex, RockMassUCViewModel.PolePlane Pole) : RockMassHoverTarget;

    public sealed record RockMassHoverTraverse(int TraverseIndex, TraverseEntity Traverse) : RockMassHoverTarget;

    /// <summary>
    /// OverallSetIndex counts sets across the realization, not within SetEntity's own parent.
    /// </summary>
    public sealed record RockMassHoverDfnSet(int OverallSetIndex, DFNRealizationTemplateEntity DfnEntity, DFNSetRealizationTemplateEntity SetEntity) : RockMassHoverTarget;
}
