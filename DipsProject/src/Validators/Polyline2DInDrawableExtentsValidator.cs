using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators
{
    /// <summary>
    /// Validates a 2D polyline is within the stereonet drawable graphical extents.
    /// </summary>
    public class Polyline2DInDrawableExtentsValidator : AbstractValidator<List<Vector2D>>
    {
        /// <summary>
        /// The <see cref="Polyline2DInDrawableExtentsValidator"/> singleton instance.
        /// </summary>
        public static readonly Polyline2DInDrawableExtentsValidator Instance = new Polyline2DInDrawableExtentsValidator();

        /// <summary>
        /// Instantiates a new <see cref="Polyline2DInDrawableExtentsValidator"/> instance.
        /// </summary>
        private Polyline2DInDrawableExtentsValidator()
        {
            // Each vertex is checked alone; segments between in-range points are not checked, and
            // an empty list passes.
            RuleForEach(coords => coords).SetValidator(Vector2DInDrawableExtentsValidator.Instance);
        }
    }
}
