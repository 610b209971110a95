namespace StereonetWPF;

/// <summary>
/// Context of a region handle that passes nothing beyond the region itself (hover highlight, mouse
/// down).
/// </summary>
public sealed class NoneContext
{
    public static readonly NoneContext Instance = new();

    private NoneContext()
    {
    }
}
