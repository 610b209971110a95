/*
 * Pairs each eHemisphereDrawOption value with a display label, giving two shared instances, Upper
 * and Lower, that a selection list can bind to.
 */
namespace DipsProject;

using DipsAPI;

public class HemisphereDrawOptionVM : EnumViewModel<eHemisphereDrawOption, HemisphereDrawOptionVM>
{
    public HemisphereDrawOptionVM(eHemisphereDrawOption enumValue, string displayName)
        : base(enumValue, displayName)
    {
    }

    protected override HemisphereDrawOptionVM convertToSelf() => this;

    public static readonly HemisphereDrawOptionVM Upper = new HemisphereDrawOptionVM(eHemisphereDrawOption.Upper, "Upper Hemisphere");
    public static readonly HemisphereDrawOptionVM Lower = new HemisphereDrawOptionVM(eHemisphereDrawOption.Lower, "Lower Hemisphere");
}
