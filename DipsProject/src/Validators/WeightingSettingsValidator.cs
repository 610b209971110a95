/*
 * Validates weighting settings by applying the minimum bias angle rule to their MinimumBiasAngle,
 * through one shared instance.
 */
using DipsAPI;
using DipsAPI.CoreTypes;

using FluentValidation;

namespace DipsProject.Validators
{
    public class WeightingSettingsValidator : AbstractValidator<WeightingSettings>
    {
        private WeightingSettingsValidator()
        {
            RuleFor( options => options.MinimumBiasAngle ).SetValidator( MinimumBiasAngleValidator.Instance );
        }

        public static readonly WeightingSettingsValidator Instance = new WeightingSettingsValidator();
    }
}
