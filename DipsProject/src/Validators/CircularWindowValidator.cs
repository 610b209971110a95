using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators
{
    /// <summary>
    /// Validates a circular window.
    /// </summary>
    public class CircularWindowValidator : AbstractValidator<CircularWindow>
    {
        /// <summary>
        /// The <see cref="CircularWindowValidator"/> singleton instance.
        /// </summary>
        public static readonly CircularWindowValidator Instance = new CircularWindowValidator();

        /// <summary>
        /// Instantiates a new <see cref="CircularWindowValidator"/> instance.
        /// </summary>
        private CircularWindowValidator()
        {
            // NotEmpty rejects the default identifier.
            RuleFor(window => window.ID).NotEmpty();
            RuleFor(window => window.Center).SetValidator(TrendPlungeValidator.Instance);
            // The cone angle reuses the lower-hemisphere plunge range check rather than a
            // dedicated radius rule.
            RuleFor(window => window.ConeAngle).SetValidator(LowerHemispherePlungeAngleValidator.Instance);
        }
    }
}
