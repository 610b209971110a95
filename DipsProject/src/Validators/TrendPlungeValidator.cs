/*
 * Applies the same general angle bounds to both trend and plunge, without the compass or
 * hemisphere limits of the other trend-plunge validators.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators
{
    public class TrendPlungeValidator : AbstractValidator<TrendPlunge>
    {
        public static readonly TrendPlungeValidator Instance = new TrendPlungeValidator();

        private TrendPlungeValidator()
        {
            RuleFor(tp => tp.Trend).SetValidator(AngleValidator.Instance);
            RuleFor(tp => tp.Plunge).SetValidator(AngleValidator.Instance);
        }
    }
}
