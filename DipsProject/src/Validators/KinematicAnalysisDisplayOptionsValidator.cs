/*
 * Validates kinematic analysis display options. The critical zone transparency must lie in 0 to
 * 100 inclusive, and each of the three line formats goes through the shared line format validator.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class KinematicAnalysisDisplayOptionsValidator : AbstractValidator<KinematicAnalysisDisplayOptions>
{
    public static readonly KinematicAnalysisDisplayOptionsValidator Instance = new();

    private KinematicAnalysisDisplayOptionsValidator()
    {
        RuleFor(options => options.CriticalZoneTransparencyPercentage).InclusiveBetween(0, 100);
        RuleFor(options => options.ConstructionLine).SetValidator(LineFormatValidator.Instance);
        RuleFor(options => options.SlopePlaneLine).SetValidator(LineFormatValidator.Instance);
        RuleFor(options => options.CriticalZoneLine).SetValidator(LineFormatValidator.Instance);
    }
}
