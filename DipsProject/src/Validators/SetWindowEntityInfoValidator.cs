/*
 * Validates set window entity info: the statistics interval always, then, by SetWindowType, only
 * the matching window property, which must be present and valid.
 */
using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators
{
    /// <summary>
    /// Validates a <see cref="SetWindowEntityInfo"/>.
    /// </summary>
    public class SetWindowEntityInfoValidator : AbstractValidator<SetWindowEntityInfo>
    {
        /// <summary>
        /// The <see cref="SetWindowEntityInfoValidator"/> singleton instance.
        /// </summary>
        public static readonly SetWindowEntityInfoValidator Instance = new SetWindowEntityInfoValidator();

        /// <summary>
        /// Instantiates a new <see cref="SetWindowEntityInfoValidator"/> instance.
        /// </summary>
        private SetWindowEntityInfoValidator()
        {
            // The child validator keeps CustomInterval within 0 to 100 inclusive, so 95 passes and
            // 100.5 fails.
            RuleFor(ent => ent.StatisticsSettings).SetValidator(SetStatisticsSettingsValidator.Instance);
            // Each When block adds its rules only for that type; any other SetWindowType value
            // gets just the statistics check.
            When(ent => ent.SetWindowType == eSetWindowType.Circular, () =>
            {
                // NotNull is a separate rule because FluentValidation skips a child validator when
                // the property is null.
                RuleFor(ent => ent.CircularSetWindow).NotNull();
                RuleFor(ent => ent.CircularSetWindow).SetValidator(CircularWindowValidator.Instance);
            });

            When(ent => ent.SetWindowType == eSetWindowType.Curved, () =>
            {
                RuleFor(ent => ent.CurvedSetWindow).NotNull();
                RuleFor(ent => ent.CurvedSetWindow).SetValidator(CurvedWindowValidator.Instance);
            });

            When(ent => ent.SetWindowType == eSetWindowType.WrappedFreehand, () => 
            {
                RuleFor(ent => ent.WrappedFreehandSetWindow).NotNull();
                RuleFor(ent => ent.WrappedFreehandSetWindow).SetValidator(WrappedFreehandWindowValidator.Instance);
            });
        }
    }
}
