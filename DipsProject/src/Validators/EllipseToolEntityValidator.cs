/*
 * Requires a non-empty name, a valid line format and two corners each within the drawable extents.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class EllipseToolEntityValidator : AbstractValidator<EllipseToolEntityInfo>
{
    public static readonly EllipseToolEntityValidator Instance = new();

    private EllipseToolEntityValidator()
    {
        RuleFor(ete => ete.Name).NotNull()
            .NotEmpty();

        // NotNull reports a missing value, since a child validator set with SetValidator skips
        // null.
        RuleFor(ete => ete.LineFormat).NotNull().SetValidator(LineFormatValidator.Instance);

        RuleFor(ete => ete.FirstCorner).NotNull().SetValidator(Vector2DInDrawableExtentsValidator.Instance);

        RuleFor(ete => ete.SecondCorner).NotNull().SetValidator(Vector2DInDrawableExtentsValidator.Instance);
    }
}
