/*
 * Checks a text format: the font size must be 1 to 72 inclusive, and the font name must not be
 * null, empty or whitespace.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators
{
    public class TextFormatValidator : AbstractValidator<TextFormat>
    {
        public static readonly TextFormatValidator Instance = new TextFormatValidator();

        private TextFormatValidator()
        {
            RuleFor(tf => tf.FontSize).InclusiveBetween(1, 72);
            RuleFor(tf => tf.FontName).NotNull().NotEmpty();
        }
    }
}
