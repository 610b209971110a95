namespace DipsProject
{
    /// <summary>
    /// Where a value falls against a binned range: in one of the normal bins, below its minimum,
    /// above its maximum, or nowhere on it (no value, or not placeable on a logarithmic scale).
    /// </summary>
    public enum BinCategory
    {
        NormalBin,
        BelowMin,
        AboveMax,
        Other
    }
}
