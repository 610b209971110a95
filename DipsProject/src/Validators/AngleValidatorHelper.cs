/*
 * Adds range rules to an angle validator, checking both its degree and radian fields against the
 * matching fields of the bounds.
 */
using DipsAPI.CoreTypes;
using FluentValidation;

namespace DipsProject.Validators;

public static class AngleValidatorHelper
{
    public static void DefineInclusiveBetweenRules(AbstractValidator<AngleData> validator, AngleData min, AngleData max)
    {
        // Inclusive bounds admit the ends: with min 0 and max 90 degrees, 90 passes here but fails
        // the exclusive rule below.
        validator.RuleFor(angle => angle.Degrees).FiniteNonNanDouble().InclusiveBetween(min.Degrees, max.Degrees);
        validator.RuleFor(angle => angle.AngleRadians).FiniteNonNanDouble()
            .InclusiveBetween(min.AngleRadians, max.AngleRadians);
    }

    public static void DefineExclusiveBetweenRules(AbstractValidator<AngleData> validator, AngleData min, AngleData max)
    {
        validator.RuleFor(angle => angle.Degrees).FiniteNonNanDouble().ExclusiveBetween(min.Degrees, max.Degrees);
        validator.RuleFor(angle => angle.AngleRadians).FiniteNonNanDouble()
            .ExclusiveBetween(min.AngleRadians, max.AngleRadians);
    }
}
