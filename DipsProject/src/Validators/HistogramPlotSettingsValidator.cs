/*
 * Requires histogram bin counts in 1..500, and requires CustomOptions to be non-null and to pass
 * CustomHistogramOptionsValidator, which in turn checks its CustomRange.
 */
using FluentValidation;
using DipsAPI;

namespace DipsProject.Validators
{
    public class HistogramPlotSettingsValidator : AbstractValidator<HistogramPlotSettings>
    {
        public static readonly HistogramPlotSettingsValidator Instance = new();

        private HistogramPlotSettingsValidator()
        {
            RuleFor(settings => settings.NumBins)
                .InclusiveBetween(1, 500);
            RuleFor(settings => settings.CustomOptions)
                .NotNull();
            RuleFor(settings => settings.CustomOptions)
                .SetValidator(CustomHistogramOptionsValidator.Instance);        }
    }
}
