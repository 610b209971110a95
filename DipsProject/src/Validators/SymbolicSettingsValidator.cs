/*
 * Requires the analysis settings and the legend symbol list, then hands the analysis settings to
 * the symbolic analysis validator and each legend entry to SymbolDisplaySettingValidator.
 */
using FluentValidation;
using DipsAPI;
using DipsAPI.CoreTypes;

namespace DipsProject.Validators
{
    public class SymbolicSettingsValidator : AbstractValidator<SymbolicSettings>
    {
        public static readonly SymbolicSettingsValidator Instance = new();

        private SymbolicSettingsValidator()
        {
                    RuleFor(settings => settings.QualitativeQuantitativeAnalysisSettings)
            .NotNull();
        RuleFor(settings => settings.QualitativeQuantitativeAnalysisSettings)
            .SetValidator(SymbolicQualitativeQuantitativeAnalysisSettingsValidator.Instance);

        // LegendSymbols - Not null + all valid
        RuleFor(settings => settings.LegendSymbols)
            .NotNull();

        // Each element is validated on its own, so errors are reported per legend entry.
        RuleForEach(settings => settings.LegendSymbols)
            .SetValidator(SymbolDisplaySettingValidator.Instance);
    }
}
}
