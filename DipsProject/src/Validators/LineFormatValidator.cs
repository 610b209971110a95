/*
 * Checks that a line format's width is between 1 and 10 inclusive, so widths of 0 or 11 fail.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators
{
    public class LineFormatValidator : AbstractValidator<LineFormat>
    {
        public static readonly LineFormatValidator Instance = new LineFormatValidator();

        private LineFormatValidator()
        {
            RuleFor(lf => lf.LineWidth).InclusiveBetween(1, 10);
        }
    }
}
