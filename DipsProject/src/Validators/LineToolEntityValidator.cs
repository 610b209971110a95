/*
 * Validates a line tool entity with the same rules as the arrow entity: a non-empty name, two
 * anchor points checked by the anchor validator, and a valid line format.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators
{
    public class LineToolEntityValidator : AbstractValidator<LineToolEntityInfo>
    {
        public static readonly LineToolEntityValidator Instance = new LineToolEntityValidator();

        private LineToolEntityValidator()
        {
            RuleFor(lte => lte.Name).NotNull().NotEmpty();
            RuleFor(lte => lte.AnchorPoint).NotNull().SetValidator(AnchorPointValidator.Instance);
            RuleFor(lte => lte.AnchorPointSecondary).NotNull().SetValidator(AnchorPointValidator.Instance);
            RuleFor(lte => lte.LineFormat).NotNull().SetValidator(LineFormatValidator.Instance);
        }
    }
}
