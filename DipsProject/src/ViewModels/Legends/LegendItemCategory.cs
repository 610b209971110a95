namespace DipsProject.ViewModels.Legends;

/// <summary>
/// The kind of a symbol legend row. Rows are listed in the order of these values, so the
/// "Other Objects" header falls between the symbolic poles and everything else.
/// </summary>
public enum LegendItemCategory
{
    PolesSymbolic,
    SeparatorHeader,
    PoleVectors,
    Traverses,
    Intersections,
    CriticalPoleVectors,
    CriticalIntersections
}
