/*
 * Requires a non-empty name and two poles, each passing the lower-sphere trend/plunge validator.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class MeasureAngleToolEntityValidator : AbstractValidator<MeasureAngleToolEntityInfo>
{
    public static readonly MeasureAngleToolEntityValidator Instance = new();

    private MeasureAngleToolEntityValidator()
    {
        RuleFor(mate => mate.Name).NotNull()
            .NotEmpty();

        // Both poles go through the same rules; nothing here relates them.
        RuleFor(mate => mate.Pole1).NotNull().SetValidator(TrendPlungeInLowerSphereValidator.Instance);

        RuleFor(mate => mate.Pole2).NotNull().SetValidator(TrendPlungeInLowerSphereValidator.Instance);
    }
}
