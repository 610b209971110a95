/*
 * Requires a trend line entity to have a non-empty name and a non-null trend that passes the
 * compass trend angle validator.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class TrendLineToolEntityValidator : AbstractValidator<TrendLineToolEntityInfo>
{
    public static readonly TrendLineToolEntityValidator Instance = new();

    private TrendLineToolEntityValidator()
    {
        RuleFor(tlte => tlte.Name).NotNull()
            .NotEmpty();

        RuleFor(tlte => tlte.Trend).NotNull().SetValidator(CompassTrendAngleValidator.Instance);
    }
}
