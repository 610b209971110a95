/*
 * Validates analysis settings for symbolic display with the same qualitative/quantitative split as
 * the chart validator but tighter limits: at most 20 allocated items, and a bin cap that depends
 * on whether a custom range is applied. Unlike the chart version, CustomRange has no non-null rule
 * here.
 */
using FluentValidation;
using DipsAPI;
using DipsAPI.CoreTypes;

namespace DipsProject.Validators
{
    public class SymbolicQualitativeQuantitativeAnalysisSettingsValidator : AbstractValidator<QualitativeQuantitativeAnalysisSettings>
    {
        public static readonly SymbolicQualitativeQuantitativeAnalysisSettingsValidator Instance = new();

        private SymbolicQualitativeQuantitativeAnalysisSettingsValidator()
        {
            When(settings => settings.AnalysisType == eAnalysisType.Qualitative, () =>
            {
                RuleFor(settings => settings.AllocatedItems)
                    .NotEmpty();
                RuleFor(settings => settings.AllocatedItems)
                    .Must(x => x?.Count <= 20)
                    .WithMessage("Allocated items count cannot exceed 20 selections.");
            });

            When(settings => settings.AnalysisType == eAnalysisType.Quantitative, () =>
            {
                RuleFor(settings => settings.CustomRange)
                    .SetValidator(CustomRangeValidator.Instance);
                RuleFor(settings => settings.NumBins)
                    .Must((settings, numBins) =>
                    {
                        // The cap is 18 when ApplyCustomRange is true and 20 otherwise, including
                        // when CustomRange is null; so 19 bins passes without a custom range and
                        // fails with one.
                        int max = settings.CustomRange?.ApplyCustomRange == true ? 18 : 20;
                        return numBins >= 1 && numBins <= max;
                    })
                    .WithMessage(settings =>
                    {
                        // Recomputes the same cap as the predicate so the message names the limit
                        // that was actually applied.
                        int max = settings.CustomRange?.ApplyCustomRange == true ? 18 : 20;
                        return settings.CustomRange?.ApplyCustomRange == true
                            ? $"Number of bins must be between 1 and {max} when using custom range."
                            : $"Number of bins must be between 1 and {max}.";
                    });
            });
        }
    }
}
