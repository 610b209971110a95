/*
 * Validates an arrow tool entity by requiring a non-empty name and passing both anchor points and
 * the line format to their shared singleton validators.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators
{
    public class ArrowToolEntityValidator : AbstractValidator<ArrowToolEntityInfo>
    {
        public static readonly ArrowToolEntityValidator Instance = new ArrowToolEntityValidator();

        private ArrowToolEntityValidator()
        {
            // NotEmpty also rejects whitespace-only names.
            RuleFor(ate => ate.Name).NotNull().NotEmpty();
            RuleFor(ate => ate.AnchorPoint).NotNull().SetValidator(AnchorPointValidator.Instance);
            RuleFor(ate => ate.AnchorPointSecondary).NotNull().SetValidator(AnchorPointValidator.Instance);
            RuleFor(ate => ate.LineFormat).NotNull().SetValidator(LineFormatValidator.Instance);
        }
    }
}
