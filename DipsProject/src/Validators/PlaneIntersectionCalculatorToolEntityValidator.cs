/*
 * Requires a non-empty name and two non-null poles, each passing the lower-sphere trend/plunge
 * validator.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class PlaneIntersectionCalculatorToolEntityValidator : AbstractValidator<
    PlaneIntersectionCalculatorToolEntityInfo>
{
    public static readonly PlaneIntersectionCalculatorToolEntityValidator Instance = new();

    private PlaneIntersectionCalculatorToolEntityValidator()
    {
        RuleFor(picte => picte.Name).NotNull()
            .NotEmpty();

        // NotNull is what flags a missing pole, since the child validator skips null.
        RuleFor(picte => picte.Pole1).NotNull().SetValidator(TrendPlungeInLowerSphereValidator.Instance);

        RuleFor(picte => picte.Pole2).NotNull().SetValidator(TrendPlungeInLowerSphereValidator.Instance);
    }
}
