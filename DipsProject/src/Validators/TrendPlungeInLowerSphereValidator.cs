/*
 * Checks a trend and plunge: the trend must be 0 to 360 degrees and the plunge 0 to 90, both
 * inclusive. Anchor points use it for spherical coordinates.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators
{
    public class TrendPlungeInLowerSphereValidator : AbstractValidator<TrendPlunge>
    {
        public static readonly TrendPlungeInLowerSphereValidator Instance = new TrendPlungeInLowerSphereValidator();

        private TrendPlungeInLowerSphereValidator()
        {
            RuleFor(tp => tp.Trend).SetValidator(CompassTrendAngleValidator.Instance);
            RuleFor(tp => tp.Plunge).SetValidator(LowerHemispherePlungeAngleValidator.Instance);
        }
    }
}
