/*
 * Property validator for doubles that fails on NaN and on positive or negative infinity, so any
 * ordinary number passes, including zero and negatives.
 */
using FluentValidation;
using FluentValidation.Validators;

namespace DipsProject.Validators;

public class FiniteNonNanDouble<T> : PropertyValidator<T, double>
{
    public override bool IsValid(ValidationContext<T> context, double dVal) => !double.IsNaN(dVal) && !double.IsInfinity(dVal);

    public override string Name => "FiniteNonNanDouble";

    protected override string GetDefaultMessageTemplate(string errorCode) =>
        "{PropertyName} must finite and not NaN. {PropertyName} was assigned a value of {PropertyValue}.";
}
