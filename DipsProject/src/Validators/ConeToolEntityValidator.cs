/*
 * Requires a non-empty name and a non-null cone whose angle and centre pass their shared
 * validators.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class ConeToolEntityValidator : AbstractValidator<ConeToolEntityInfo>
{
    public static readonly ConeToolEntityValidator Instance = new();

    private ConeToolEntityValidator()
    {
        RuleFor(cte => cte.Name).NotNull()
            .NotEmpty();

        RuleFor(cte => cte.Cone).NotNull();

        // The When guard keeps these accessors off a null Cone, which the rule above already
        // reports.
        RuleFor(cte => cte.Cone.ConeAngle).NotNull().SetValidator(ConeAngleValidator.Instance)
            .When(cte => cte.Cone != null);

        RuleFor(cte => cte.Cone.Center).NotNull().SetValidator(TrendPlungeInLowerSphereValidator.Instance)
            .When(cte => cte.Cone != null);
    }
}
