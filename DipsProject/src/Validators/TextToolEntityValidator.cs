/*
 * Validates a text tool entity: a non-empty name, one anchor point checked by the anchor
 * validator, and a line format and a text format, each checked by its own validator.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators
{
    public class TextToolEntityValidator : AbstractValidator<TextToolEntityInfo>
    {
        public static readonly TextToolEntityValidator Instance = new TextToolEntityValidator();

        private TextToolEntityValidator()
        {
            RuleFor(tte => tte.Name).NotNull().NotEmpty();
            RuleFor(tte => tte.AnchorPoint).NotNull().SetValidator(AnchorPointValidator.Instance);
            RuleFor(tte => tte.LineFormat).NotNull().SetValidator(LineFormatValidator.Instance);
            RuleFor(tte => tte.TextFormat).NotNull().SetValidator(TextFormatValidator.Instance);
        }
    }
}
