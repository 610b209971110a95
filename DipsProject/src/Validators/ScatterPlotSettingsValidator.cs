/*
 * Requires both axis column selections of a scatter plot to be set; each is a separate rule, so a
 * settings object with neither column reports two errors.
 */
using FluentValidation;
using DipsAPI;

namespace DipsProject.Validators
{
    public class ScatterPlotSettingsValidator : AbstractValidator<ScatterPlotSettings>
    {
        public static readonly ScatterPlotSettingsValidator Instance = new();

        private ScatterPlotSettingsValidator()
        {
            RuleFor(settings => settings.SelectedColumnX)
                
                .NotNull();
            RuleFor(settings => settings.SelectedColumnY)
                
                .NotNull();
        }
    }
}
