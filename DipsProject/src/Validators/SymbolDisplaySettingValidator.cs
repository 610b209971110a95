/*
 * Bounds a symbol's scale to 0.1 through 10 inclusive, so 0.1 and 10 pass while 0.05 or 12 fail.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class SymbolDisplaySettingValidator : AbstractValidator<SymbolDisplaySetting>
{
    public static readonly SymbolDisplaySettingValidator Instance = new();

    private SymbolDisplaySettingValidator()
    {
        RuleFor(options => options.SymbolScale).InclusiveBetween(0.1d, 10d);
    }
}
