/*
 * Turns the CSV import view models (settings, traverse, survey, discontinuities) into one
 * ImportCSVTemplate snapshot. BuildTemplate first creates the template with empty standard and
 * custom column lists for every section. It then runs one populate helper per section, and each
 * helper copies that view model's columns and options into the matching settings object. The
 * survey helper runs only when the selected traverse type allows survey data; otherwise the survey
 * section keeps its empty lists and default values. Within each section, columns keep their
 * view-model order but are split into two lists by their custom flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using System.Collections.Generic;
using System.Linq;

namespace DipsProject.ImportCSV
{
    public static class ImportCSVTemplateBuilder
    {
        public static ImportCSVTemplate BuildTemplate(ImportCSVSettingsVM settingsVM, ImportCSVTraverseDataVM traverseVM, ImportCSVSurveyDataVM surveyVM,
                                                       ImportCSVDiscontinuitiesDataVM discontinuitiesVM)
        {
            // The lists are created up front so the populate helpers can call AddRange without
            // null checks, and so a skipped survey section holds empty lists rather than null.
            var template = new ImportCSVTemplate{
                TraverseType = settingsVM.selectedTraverseType.orientationDataType.enumValue,
                TraverseSettings = new ImportCSVTraverseDataSettings{
                    Columns = new List<CSVColumnSetup>(),
                    CustomColumns = new List<CSVColumnSetup>()
                },
                SurveySettings = new ImportCSVSurveyDataSettings{
                    Columns = new List<CSVColumnSetup>(),
                    CustomColumns = new List<CSVColumnSetup>()
                },
                DiscontinuitiesSettings = new ImportCSVDiscontinuitiesDataSettings{
                    Columns = new List<CSVColumnSetup>(),
                    CustomColumns = new List<CSVColumnSetup>()
                }
            };

            PopulateTraverseSettings(template, traverseVM);
            
            // This checks the same orientation data type that set TraverseType above; when it
            // returns false, the survey view model is never read.
            if (ImportCSVSettingsVM.SurveyDataAvailable(settingsVM.selectedTraverseType.orientationDataType))
                PopulateSurveySettings(template, surveyVM, settingsVM); 

            PopulateDiscontinuitiesSettings(template, discontinuitiesVM); 

            return template;
        }

        private static void PopulateTraverseSettings(ImportCSVTemplate template, ImportCSVTraverseDataVM traverseVM)
        {
            // Columns are split by their custom flag into the traverse section's standard and
            // custom lists.
            template.TraverseSettings.Columns.AddRange(traverseVM.columns
                .Where(c => !c.isCustom)
                .Select(c => c.GetModel()));

            template.TraverseSettings.CustomColumns.AddRange(traverseVM.columns
                .Where(c => c.isCustom)
                .Select(c => c.GetModel()));

            // A missing format selection falls back to trend/plunge rather than leaving the enum
            // at its default value.
            template.TraverseSettings.SelectedTraverseFormat = traverseVM.selectedTraverseFormat?.enumValue ?? eOrientationConvention.TrendPlungeOrientation;
            template.TraverseSettings.FirstRowWithData = traverseVM.startRow;
            // When no delimiter is selected, an empty string is stored, never null.
            template.TraverseSettings.Delimiter = traverseVM.selectedDelimiter?.Character ?? string.Empty;
            template.TraverseSettings.IncludeXYZ = traverseVM.IncludeXYZ;
            template.TraverseSettings.IncludeComments = traverseVM.IncludeComments;
        }

        private static void PopulateSurveySettings(ImportCSVTemplate template, ImportCSVSurveyDataVM surveyVM, ImportCSVSettingsVM settingsVM)
        {
            // This uses the same custom-flag split as the traverse section, so each column model
            // lands in exactly one of the two lists.
            template.SurveySettings.Columns.AddRange(surveyVM.columns
                .Where(c => !c.isCustom)
                .Select(c => c.GetModel()));

            template.SurveySettings.CustomColumns.AddRange(surveyVM.columns
                .Where(c => c.isCustom)
                .Select(c => c.GetModel()));

            // The view model's start row is copied unchanged as the first data row, with no offset
            // applied.
            template.SurveySettings.FirstRowWithData = surveyVM.startRow;
            template.SurveySettings.Delimiter = surveyVM.selectedDelimiter?.Character ?? string.Empty;
            // The desurvey option is stored by its display name, or as an empty string when
            // nothing is selected.
            template.SurveySettings.SelectedDesurveyOptionName = surveyVM.selectedDesurveyOption?.DisplayName ?? string.Empty;
        }

        private static void PopulateDiscontinuitiesSettings(ImportCSVTemplate template, ImportCSVDiscontinuitiesDataVM discontinuitiesVM)
        {
            template.DiscontinuitiesSettings.Columns.AddRange(discontinuitiesVM.columns
                .Where(c => !c.isCustom)
                .Select(c => c.GetModel()));

            template.DiscontinuitiesSettings.CustomColumns.AddRange(discontinuitiesVM.columns
                .Where(c => c.isCustom)
                .Select(c => c.GetModel()));

            // This applies the same trend/plunge fallback as the traverse format when no
            // convention is chosen.
            template.DiscontinuitiesSettings.SelectedOrientationConvention = discontinuitiesVM.selectedOrientationConvention?.enumValue ?? eOrientationConvention.TrendPlungeOrientation;
            template.DiscontinuitiesSettings.FirstRowWithData = discontinuitiesVM.startRow;
            template.DiscontinuitiesSettings.Delimiter = discontinuitiesVM.selectedDelimiter?.Character ?? string.Empty;
            template.DiscontinuitiesSettings.IncludeXYZ = discontinuitiesVM.IncludeXYZ;
            template.DiscontinuitiesSettings.IncludeQuantity = discontinuitiesVM.IncludeQuantity;
            template.DiscontinuitiesSettings.IncludePersistence = discontinuitiesVM.IncludePersistence;
        }
    }
}
