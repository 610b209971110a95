/*
 * Validates rosette plot display options by checking both grid lines, the labels font and the
 * outer tick spacing, with the formats handed to shared validators.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class RosettePlotDisplayOptionsValidator : AbstractValidator<RosettePlotDisplayOptions>
{
    public static readonly RosettePlotDisplayOptionsValidator Instance = new();

    private RosettePlotDisplayOptionsValidator()
    {
        RuleFor(options => options.OuterGridLine).SetValidator(LineFormatValidator.Instance);
        RuleFor(options => options.InnerGridLine).SetValidator(LineFormatValidator.Instance);
        // Only the ten listed values pass; for example, 5 passes while 4 or 30 fail with the
        // message below.
        RuleFor(options => options.OuterTickSpacingInDegrees)
            .Must(v => v == 1 || v == 2 || v == 3 || v == 5 || v == 9 || v == 10 || v == 15 || v == 20 || v == 45 || v == 90)
            .WithMessage("Value must be 1, 2, 3, 5, 9, 10, 15, 20, 45, or 90-degree intervals.");
        RuleFor(options => options.LabelsFont).SetValidator(TextFormatValidator.Instance);
    }
}
