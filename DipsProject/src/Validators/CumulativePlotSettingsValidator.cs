/*
 * Checks that a cumulative plot's bin count lies between 1 and 500 inclusive, so 0 and 501 both
 * fail.
 */
using FluentValidation;
using DipsAPI;

namespace DipsProject.Validators
{
    public class CumulativePlotSettingsValidator : AbstractValidator<CumulativePlotSettings>
    {
        public static readonly CumulativePlotSettingsValidator Instance = new();

        private CumulativePlotSettingsValidator()
        {
            RuleFor(settings => settings.NumBins)
                .InclusiveBetween(1, 500);
        }
    }
}
