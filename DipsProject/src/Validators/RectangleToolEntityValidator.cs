/*
 * Requires a rectangle entity to have a non-empty name, a valid line format and two corners each
 * within the drawable extents.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class RectangleToolEntityValidator : AbstractValidator<RectangleToolEntityInfo>
{
    public static readonly RectangleToolEntityValidator Instance = new();

    /// <summary>
    /// Rules are built once here and reused through Instance.
    /// </summary>
    private RectangleToolEntityValidator()
    {
        RuleFor(rte => rte.Name).NotNull()
            .NotEmpty();

        RuleFor(rte => rte.LineFormat).NotNull().SetValidator(LineFormatValidator.Instance);

        RuleFor(rte => rte.FirstCorner).NotNull().SetValidator(Vector2DInDrawableExtentsValidator.Instance);

        RuleFor(rte => rte.SecondCorner).NotNull().SetValidator(Vector2DInDrawableExtentsValidator.Instance);
    }
}
