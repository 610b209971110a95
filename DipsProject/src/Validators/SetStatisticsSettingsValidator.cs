using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators
{
    /// <summary>
    /// Validates set statistics settings; only the custom interval is constrained.
    /// </summary>
    public class SetStatisticsSettingsValidator : AbstractValidator<SetStatisticsSettings>
    {
        /// <summary>
        /// The <see cref="SetStatisticsSettingsValidator"/> singleton instance.
        /// </summary>
        public static readonly SetStatisticsSettingsValidator Instance = new SetStatisticsSettingsValidator();

        /// <summary>
        /// Instantiates a new <see cref="SetStatisticsSettingsValidator"/> instance.
        /// </summary>
        private SetStatisticsSettingsValidator()
        {
            // Both bounds are inclusive, so 0.0 and 100.0 are accepted; NaN fails because it is
            // not between them.
            RuleFor(stats => stats.CustomInterval).InclusiveBetween(0.0, 100.0);
        }
    }
}
