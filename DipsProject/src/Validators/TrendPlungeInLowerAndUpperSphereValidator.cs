/*
 * Accepts a trend and plunge when the trend is 0 to 360 degrees and the plunge is -90 to 90, both
 * inclusive, by passing each angle to its range validator.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators
{
    public class TrendPlungeInLowerAndUpperSphereValidator : AbstractValidator<TrendPlunge>
    {
        public static readonly TrendPlungeInLowerAndUpperSphereValidator Instance = new TrendPlungeInLowerAndUpperSphereValidator();

        private TrendPlungeInLowerAndUpperSphereValidator()
        {
            RuleFor(tp => tp.Trend).SetValidator(CompassTrendAngleValidator.Instance);
            RuleFor(tp => tp.Plunge).SetValidator(UpperAndLowerHemispherePlungeAngleValidator.Instance);
        }
    }
}
