/*
 * Bridges FluentValidation into the DipsAPI result types. Two extension methods attach the custom
 * property validators to rule chains. The rest turn a FluentValidation ValidationResult, or a
 * single property name and message, into ValidatableResult or ValidationError values, so callers
 * outside FluentValidation see one error shape.
 */
using DipsAPI;
using FluentValidation;
using FluentValidation.Results;

namespace DipsProject.Validators;

public static class CommonValidations
{
    public static IRuleBuilderOptions<T, double> FiniteNonNanDouble<T>(
        this IRuleBuilder<T, double> ruleBuilder)
    {
        return ruleBuilder.SetValidator(new FiniteNonNanDouble<T>());
    }

    /// <summary>
    /// Each call builds a new EqualOneOf, so the allowed set is fixed when the rule is declared.
    /// </summary>
    public static IRuleBuilderOptions<T, K> EqualOneOf<T, K>(this IRuleBuilder<T, K> ruleBuilder,
        params K[] oneOfThese) where K : notnull
    {
        return ruleBuilder.SetValidator(new EqualOneOf<T, K>(oneOfThese));
    }

    public static ValidatableResult ToValidatableResult(this ValidationResult validationResult)
    {
        // A valid result returns early, so the error mapping below only runs when Errors has
        // entries.
        if (validationResult.IsValid) return ValidatableResult.ValidResult();
        return new ValidatableResult
        {
            Errors = validationResult.Errors.Select(e => new ValidationError
            {
                PropertyName = e.PropertyName,
                ErrorMessage = e.ErrorMessage
            }).ToList()
        };
    }

    public static ValidatableResult<T> ToValidatableResult<T>(this ValidationResult validationResult, T? result = default)
    {
        // Both conditions must hold to take the ValidResult path; a valid validation with a null
        // result falls through and yields an object whose error list is empty and whose Result is
        // null.
        if (validationResult.IsValid && result is not null)
        {
            return ValidatableResult<T>.ValidResult(result);
        }
        return new ValidatableResult<T>
        {
            Errors = validationResult.Errors.Select(e => new ValidationError
            {
                PropertyName = e.PropertyName,
                ErrorMessage = e.ErrorMessage
            }).ToList(),
            Result = result
        };
    }

    /// <summary>
    /// The prefix nests child errors under a parent path: prefix "Options" and property "Scale"
    /// give "Options.Scale", while a null or empty prefix leaves the name unchanged. The Select is
    /// lazy, so the mapping runs again each time the sequence is enumerated.
    /// </summary>
    public static IEnumerable<ValidationError> ToValidationErrors(this ValidationResult validationResult,
        string? propertyPrefix = null) =>
        validationResult.Errors.Select(e => new ValidationError
        {
            PropertyName = string.IsNullOrEmpty(propertyPrefix) ? e.PropertyName : $"{propertyPrefix}.{e.PropertyName}",
            ErrorMessage = e.ErrorMessage
        });

    public static ValidatableResult ErrorResult(string propertyName, string errorMessage)
    {
        return new ValidatableResult
        {
            Errors =
            [
                new ValidationError
                {
                    PropertyName = propertyName,
                    ErrorMessage = errorMessage
                }
            ]
        };
    }

    public static ValidatableResult<T> ErrorResult<T>(string propertyName, string errorMessage)
    {
        return new ValidatableResult<T>
        {
            Errors =
            [
                new ValidationError
                {
                    PropertyName = propertyName,
                    ErrorMessage = errorMessage
                }
            ]
        };
    }
}
