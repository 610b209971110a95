/*
 * Validates a polygon tool entity: a non-empty name, a valid line format, and a point list passed
 * whole to the polygon validator for its extents and distinct-point checks.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators
{
    public class PolygonToolEntityValidator : AbstractValidator<PolygonToolEntityInfo>
    {
        public static readonly PolygonToolEntityValidator Instance = new PolygonToolEntityValidator();

        private PolygonToolEntityValidator()
        {
            RuleFor(pte => pte.Name).NotNull().NotEmpty();
            RuleFor(pte => pte.LineFormat).NotNull().SetValidator(LineFormatValidator.Instance);
            RuleFor(pte => pte.Points).NotNull().SetValidator(Polygon2DInDrawableExtentsValidator.Instance);
        }
    }
}
