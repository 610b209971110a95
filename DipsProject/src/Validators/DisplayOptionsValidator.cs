/*
 * Validates a DisplayOptions by handing each of its four option groups to that group's shared
 * validator, so the whole display tree is checked from this one entry point.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class DisplayOptionsValidator : AbstractValidator<DisplayOptions>
{
    /// <summary>
    /// Single shared instance; the private constructor keeps callers on it.
    /// </summary>
    public static readonly DisplayOptionsValidator Instance = new();

    private DisplayOptionsValidator()
    {
        RuleFor(options => options.Stereonet2DDisplayOptions)
            .SetValidator(Stereonet2DDisplayOptionsValidator.Instance);
        RuleFor(options => options.RosettePlotOptions).SetValidator(RosettePlotDisplayOptionsValidator.Instance);
        RuleFor(options => options.KinematicAnalysisOptions)
            .SetValidator(KinematicAnalysisDisplayOptionsValidator.Instance);
        RuleFor(options => options.GeneralSymbolDisplayOptions)
            .SetValidator(GeneralSymbolDisplayOptionsValidator.Instance);
    }
}
