/*
 * Offers the four trend label modes as shared instances, each pairing an eStereonetTrendLabelMode
 * value with its display label.
 */
namespace DipsProject;

using DipsAPI;

public class TrendLabelModeVM : EnumViewModel<eStereonetTrendLabelMode, TrendLabelModeVM>
{
    /// <summary>
    /// The constructor is protected, so code outside this class and its subclasses cannot create
    /// modes beyond the four static fields.
    /// </summary>
    protected TrendLabelModeVM(eStereonetTrendLabelMode enumValue, string displayName)
        : base(enumValue, displayName)
    {
    }

    protected override TrendLabelModeVM convertToSelf() => this;

    public static readonly TrendLabelModeVM NSEW = new TrendLabelModeVM(eStereonetTrendLabelMode.NSEW, "NSEW");
    public static readonly TrendLabelModeVM North = new TrendLabelModeVM(eStereonetTrendLabelMode.North, "North");
    public static readonly TrendLabelModeVM Degrees = new TrendLabelModeVM(eStereonetTrendLabelMode.Degrees, "Degrees");
    public static readonly TrendLabelModeVM None = new TrendLabelModeVM(eStereonetTrendLabelMode.NoLabel, "None");
}
