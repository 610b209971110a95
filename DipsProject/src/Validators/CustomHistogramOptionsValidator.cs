/*
 * Requires a custom histogram's CustomRange to be present, then passes it to the shared
 * CustomRangeValidator; these are separate rules, so each reports its own error.
 */
using FluentValidation;
using DipsAPI;
using DipsAPI.CoreTypes;

namespace DipsProject.Validators
{
    public class CustomHistogramOptionsValidator : AbstractValidator<CustomHistogramOptions>
    {
        public static readonly CustomHistogramOptionsValidator Instance = new();

        private CustomHistogramOptionsValidator()
        {
            RuleFor(settings => settings.CustomRange)
                .NotNull();
            RuleFor(settings => settings.CustomRange)
                .SetValidator(CustomRangeValidator.Instance);
        }
    }
}
