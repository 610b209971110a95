using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators
{
    /// <summary>
    /// Validates a <see cref="Vector2D"/> is within stereonet drawable graphical extents.
    /// </summary>
    public class Vector2DInDrawableExtentsValidator : AbstractValidator<Vector2D>
    {
        /// <summary>
        /// The <see cref="Vector2DInDrawableExtentsValidator"/> singleton instance.
        /// </summary>
        public static readonly Vector2DInDrawableExtentsValidator Instance = new Vector2DInDrawableExtentsValidator();

        /// <summary>
        /// Instantiates a new <see cref="Vector2DInDrawableExtentsValidator"/> instance.
        /// </summary>
        private Vector2DInDrawableExtentsValidator()
        {
            // We don't do the most exact check here. We just check between -4.0 and +4.0 for extents because the control
            // is not necessarily a perfect square in terms of actual pixel width/height.
            CommonValidations.FiniteNonNanDouble(RuleFor(vec => vec.X)).InclusiveBetween(-4.0, +4.0);
            // The range check chains after the finite check, so NaN or infinity fail the finite
            // rule; for example, 4.0 passes and 4.01 fails. The same bounds apply to both axes.
            CommonValidations.FiniteNonNanDouble(RuleFor(vec => vec.Y)).InclusiveBetween(-4.0, +4.0);
        }
    }
}
