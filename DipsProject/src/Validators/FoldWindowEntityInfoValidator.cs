/*
 * Requires a fold window entity to have a wrapped freehand window and validates that window.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators;

public class FoldWindowEntityInfoValidator : AbstractValidator<FoldWindowEntityInfo>
{
    public static readonly FoldWindowEntityInfoValidator Instance = new();

    private FoldWindowEntityInfoValidator()
    {
        // This rule is needed because SetValidator skips a null child; without it, a missing
        // window would pass.
        RuleFor(ent => ent.WrappedFreehandFoldWindow).NotNull();
        RuleFor(ent => ent.WrappedFreehandFoldWindow).SetValidator(WrappedFreehandWindowValidator.Instance);
    }
}
