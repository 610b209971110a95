/*
 * Validates chart analysis settings with one of two rule sets chosen by AnalysisType, and any
 * other type passes unchecked. Nested range checks go to the shared CustomRangeValidator
 * singleton.
 */
using FluentValidation;
using DipsAPI;
using DipsAPI.CoreTypes;

namespace DipsProject.Validators
{
    public class ChartQualitativeQuantitativeAnalysisSettingsValidator : AbstractValidator<QualitativeQuantitativeAnalysisSettings>
    {
        public static readonly ChartQualitativeQuantitativeAnalysisSettingsValidator Instance = new();

        private ChartQualitativeQuantitativeAnalysisSettingsValidator()
        {
            When(settings => settings.AnalysisType == eAnalysisType.Qualitative, () =>
            {
                RuleFor(settings => settings.AllocatedItems)
                    .NotEmpty();
                // A null list makes x?.Count null, and a lifted comparison with null is false, so
                // null fails here as well as in NotEmpty.
                RuleFor(settings => settings.AllocatedItems)
                    .Must(x => x?.Count <= 500)
                    .WithMessage("Allocated items count cannot exceed 500 selections.");
            });

            When(settings => settings.AnalysisType == eAnalysisType.Quantitative, () =>
            {
                RuleFor(settings => settings.CustomRange)
                    .NotNull();
                RuleFor(settings => settings.CustomRange)
                    .SetValidator(CustomRangeValidator.Instance);
                RuleFor(settings => settings.NumBins)
                    .InclusiveBetween(1, 500);
            });
        }
    }
}
