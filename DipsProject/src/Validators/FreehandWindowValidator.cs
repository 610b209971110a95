using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators
{
    /// <summary>
    /// Validates a freehand window.
    /// </summary>
    public class FreehandWindowValidator : AbstractValidator<FreehandWindow>
    {
        /// <summary>
        /// The <see cref="FreehandWindowValidator"/> singleton instance.
        /// </summary>
        public static readonly FreehandWindowValidator Instance = new FreehandWindowValidator();

        /// <summary>
        /// Instantiates a new <see cref="FreehandWindowValidator"/> instance.
        /// </summary>
        private FreehandWindowValidator()
        {
            // Null is rejected first; FluentValidation skips child validators for a null property,
            // so without NotNull a missing polygon would pass. An empty polygon still passes,
            // because the polygon validator only checks non-empty lists.
            RuleFor(window => window.Polygon).NotNull().SetValidator(TrendPlungePolygonValidator.Instance);
        }
    }
}
