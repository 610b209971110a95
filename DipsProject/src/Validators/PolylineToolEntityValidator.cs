/*
 * Validates a polyline tool entity: a non-empty name, a valid line format, and a non-empty point
 * list whose points are each checked against the drawable extents.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators
{
    public class PolylineToolEntityValidator : AbstractValidator<PolylineToolEntityInfo>
    {
        public static readonly PolylineToolEntityValidator Instance = new PolylineToolEntityValidator();

        private PolylineToolEntityValidator()
        {
            RuleFor(pte => pte.Name).NotNull().NotEmpty();
            RuleFor(pte => pte.LineFormat).NotNull().SetValidator(LineFormatValidator.Instance);
            // A single point passes, because no distinct-point minimum applies here.
            RuleFor(pte => pte.Points).NotNull().NotEmpty();
            RuleForEach(pte => pte.Points).SetValidator(Vector2DInDrawableExtentsValidator.Instance);
        }
    }
}
