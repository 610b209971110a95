/*
 * Checks manual cluster analysis settings through one shared instance, handing each property to
 * another singleton validator: the cluster size as a plunge angle, each guess as a lower-sphere
 * coordinate, and the statistics interval.
 */
using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators
{
    /// <summary>
    /// Validates a <see cref="ManualClusterAnalysisSettings"/> object.
    /// </summary>
    public class ManualClusterAnalysisSettingsValidator : AbstractValidator<ManualClusterAnalysisSettings>
    {
        /// <summary>
        /// The <see cref="ManualClusterAnalysisSettingsValidator"/> singleton instance.
        /// </summary>
        public static readonly ManualClusterAnalysisSettingsValidator Instance =
            new ManualClusterAnalysisSettingsValidator();

        /// <summary>
        /// Instantiates a new <see cref="ManualClusterAnalysisSettingsValidator"/> instance.
        /// </summary>
        private ManualClusterAnalysisSettingsValidator()
        {
            RuleFor(settings => settings.MaximumClusterSize).SetValidator(LowerHemispherePlungeAngleValidator.Instance);
            // NotEmpty fails a null or empty list, so at least one initial guess is required.
            RuleFor(settings => settings.InitialGuesses).NotEmpty().ForEach(guess =>
            {
                guess.SetValidator(TrendPlungeInLowerSphereValidator.Instance);
            });
            // NotNull is needed because FluentValidation skips a child validator when the value is
            // null.
            RuleFor(settings => settings.SetStatisticsSettings).NotNull()
                .SetValidator(SetStatisticsSettingsValidator.Instance);
        }
    }
}
