/*
 * Requires a line intersection calculator entity to have a non-empty name and two poles that each
 * pass the lower-sphere trend/plunge validator.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class LineIntersectionCalculatorToolEntityValidator : AbstractValidator<LineIntersectionCalculatorToolEntityInfo
>
{
    /// <summary>
    /// Single shared instance; the private constructor builds the rules once.
    /// </summary>
    public static readonly LineIntersectionCalculatorToolEntityValidator Instance = new();

    private LineIntersectionCalculatorToolEntityValidator()
    {
        RuleFor(licte => licte.Name).NotNull()
            .NotEmpty();

        RuleFor(licte => licte.Pole1).NotNull().SetValidator(TrendPlungeInLowerSphereValidator.Instance);

        RuleFor(licte => licte.Pole2).NotNull().SetValidator(TrendPlungeInLowerSphereValidator.Instance);
    }
}
