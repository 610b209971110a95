/*
 * Checks one survey station: its trend and plunge angles go through the shared CommonValidations
 * check, and its distance must be zero or more.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators {
    public class SurveyDataValidator : AbstractValidator<SurveyData> {
        public static readonly SurveyDataValidator Instance = new SurveyDataValidator();

        protected SurveyDataValidator() {
            CommonValidations.FiniteNonNanDouble(RuleFor(sd => sd.Orientation.Trend.AngleRadians));
            CommonValidations.FiniteNonNanDouble(RuleFor(sd => sd.Orientation.Plunge.AngleRadians));
            RuleFor(sd => sd.Distance).GreaterThanOrEqualTo(0);
        }
    }
}
