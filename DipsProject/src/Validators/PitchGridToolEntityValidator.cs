/*
 * Requires a pitch grid entity to have a non-empty name and a non-null pole that passes the
 * lower-sphere trend/plunge validator.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class PitchGridToolEntityValidator : AbstractValidator<PitchGridToolEntityInfo>
{
    public static readonly PitchGridToolEntityValidator Instance = new();

    private PitchGridToolEntityValidator()
    {
        RuleFor(pgte => pgte.Name).NotNull()
            .NotEmpty();

        RuleFor(pgte => pgte.Pole).NotNull().SetValidator(TrendPlungeInLowerSphereValidator.Instance);
    }
}
