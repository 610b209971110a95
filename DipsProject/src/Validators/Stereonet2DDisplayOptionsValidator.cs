/*
 * Validates 2D stereonet display options with the same rules as the rosette plot: grid line
 * formats, the labels font, and a tick spacing limited to a fixed list.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class Stereonet2DDisplayOptionsValidator : AbstractValidator<Stereonet2DDisplayOptions>
{
    public static readonly Stereonet2DDisplayOptionsValidator Instance = new();

    private Stereonet2DDisplayOptionsValidator()
    {
        RuleFor(options => options.OuterGridLine).SetValidator(LineFormatValidator.Instance);
        RuleFor(options => options.InnerGridLine).SetValidator(LineFormatValidator.Instance);
        // Any value outside the list, such as 0 or 6, fails with the custom message instead of a
        // generated one.
        RuleFor(options => options.OuterTickSpacingInDegrees)
            .Must(v => v == 1 || v == 2 || v == 3 || v == 5 || v == 9 || v == 10 || v == 15 || v == 20 || v == 45 || v == 90)
            .WithMessage("Value must be 1, 2, 3, 5, 9, 10, 15, 20, 45, or 90-degree intervals.");
        RuleFor(options => options.LabelsFont).SetValidator(TextFormatValidator.Instance);
    }
}
