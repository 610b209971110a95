/*
 * Validates general symbol display options. It bounds the overall scale percentage and applies the
 * same per-symbol setting validator to each of eight symbol categories.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class GeneralSymbolDisplayOptionsValidator : AbstractValidator<GeneralSymbolDisplayOptions>
{
    public static readonly GeneralSymbolDisplayOptionsValidator Instance = new();

    private GeneralSymbolDisplayOptionsValidator()
    {
        // Both ends are included: 25 and 200 pass, while 24 and 201 fail.
        RuleFor(options => options.AllSymbolScalePercentage).InclusiveBetween(25, 200);
        // A null setting skips its child validator, so only settings that are present have their
        // scale checked.
        RuleFor(options => options.PoleVectors).SetValidator(SymbolDisplaySettingValidator.Instance);
        RuleFor(options => options.DipVectors).SetValidator(SymbolDisplaySettingValidator.Instance);
        RuleFor(options => options.CriticalVectors).SetValidator(SymbolDisplaySettingValidator.Instance);
        RuleFor(options => options.IntersectionGrid).SetValidator(SymbolDisplaySettingValidator.Instance);
        RuleFor(options => options.CriticalIntersectionGrid).SetValidator(SymbolDisplaySettingValidator.Instance);
        RuleFor(options => options.IntersectionOther).SetValidator(SymbolDisplaySettingValidator.Instance);
        RuleFor(options => options.CriticalIntersectionOther).SetValidator(SymbolDisplaySettingValidator.Instance);
        RuleFor(options => options.Traverses).SetValidator(SymbolDisplaySettingValidator.Instance);
    }
}
