/*
 * Validates a wrapped freehand window as an ID plus two freehand windows, each of which must exist
 * and hold a valid polygon.
 */
using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators
{
    public class WrappedFreehandWindowValidator : AbstractValidator<WrappedFreehandWindow>
    {
        /// <summary>
        /// The <see cref="WrappedFreehandWindowValidator"/> singleton instance.
        /// </summary>
        public static readonly WrappedFreehandWindowValidator Instance = new WrappedFreehandWindowValidator();

        /// <summary>
        /// Instantiates a new <see cref="WrappedFreehandWindowValidator"/> instance.
        /// </summary>
        private WrappedFreehandWindowValidator()
        {
            RuleFor(window => window.ID).NotEmpty();
            // The same rules apply to both windows; each is checked on its own, so neither polygon
            // is compared with the other.
            RuleFor(window => window.PrimaryWindow).NotNull().SetValidator(FreehandWindowValidator.Instance);
            RuleFor(window => window.SecondaryWindow).NotNull().SetValidator(FreehandWindowValidator.Instance);
        }
    }
}
