using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators
{
    /// <summary>
    /// Validates a <see cref="Vector2D"/>.
    /// </summary>
    public class Vector2DValidator : AbstractValidator<Vector2D>
    {
        /// <summary>
        /// The <see cref="Vector2DValidator"/> singleton instance.
        /// </summary>
        public static readonly Vector2DValidator Instance = new Vector2DValidator();

        /// <summary>
        /// Instantiates a new <see cref="Vector2DValidator"/> instance.
        /// </summary>
        private Vector2DValidator()
        {
            // X and Y are checked separately, so a vector with both bad reports two errors. No
            // range is imposed; see the drawable-extents validator for bounds.
            CommonValidations.FiniteNonNanDouble(RuleFor(vec => vec.X));
            CommonValidations.FiniteNonNanDouble(RuleFor(vec => vec.Y));
        }
    }
}
