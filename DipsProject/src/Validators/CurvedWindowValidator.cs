using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators
{
    /// <summary>
    /// Validates a curved window.
    /// </summary>
    public class CurvedWindowValidator : AbstractValidator<CurvedWindow>
    {
        /// <summary>
        /// The <see cref="CurvedWindowValidator"/> singleton instance.
        /// </summary>
        public static readonly CurvedWindowValidator Instance = new CurvedWindowValidator();

        /// <summary>
        /// Instantiates a new <see cref="CurvedWindowValidator"/> instance.
        /// </summary>
        private CurvedWindowValidator()
        {
            // NotEmpty rejects the default identifier.
            RuleFor(window => window.ID).NotEmpty();
            RuleFor(window => window.FirstCorner).SetValidator(TrendPlungeValidator.Instance);
            RuleFor(window => window.SecondCorner).SetValidator(TrendPlungeValidator.Instance);
            // Equals is the static object.Equals, so it compares by the corner type's own
            // equality; two nulls count as equal and fail. Identical corners would leave the
            // window with no extent.
            RuleFor(window => window).Must(window => !Equals(window.FirstCorner, window.SecondCorner))
                .WithMessage("First corner must not equal second corner.");
        }
    }
}
