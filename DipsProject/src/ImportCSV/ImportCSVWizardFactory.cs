using DipsAPI;
using DipsProject.ViewModels;
using ProtoBuf;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DipsProject.ImportCSV
{
    public static class ImportCSVWizardFactory
    {
        public class WizardConfiguration
        {
            public ImportCSVSettingsVM SettingsVM { get; set; }
            public ImportCSVTraverseDataVM TraverseVM { get; set; }
            public ImportCSVSurveyDataVM SurveyVM { get; set; }
            public ImportCSVDiscontinuitiesDataVM DiscontinuitiesVM { get; set; }
            public ObservableCollection<IWizardPageBase> WizardPages { get; set; }
        }
        /// <summary>
        /// Builds the wizard view models, links their page order and keeps the survey page present
        /// only for traverse types that support survey data.
        /// </summary>
        public static WizardConfiguration CreateWizard(Project project, IProvideDipsUnits units, IDialogLauncher dialogLauncher)
        {
            // The defaults are deep-cloned so that edits in the wizard never change the project's
            // shared default settings.
            var defaultTraverseSettings = Serializer.DeepClone(project.DefaultDataFactory.GetDefault<ImportCSVTraverseDataSettings>());
            var defaultSurveyData = Serializer.DeepClone(project.DefaultDataFactory.GetDefault<ImportCSVSurveyDataSettings>());
            var defaultDiscontinuitiesData = Serializer.DeepClone(project.DefaultDataFactory.GetDefault<ImportCSVDiscontinuitiesDataSettings>());

            // Create settings VM first so we can check the selected orientation type
            ImportCSVSettingsVM settingsVM = new ImportCSVSettingsVM(dialogLauncher, project);

            // Apply default conventions based on orientation type
            var orientationType = settingsVM.selectedTraverseType.orientationDataType;
            // Conventions from the orientation type override the cloned defaults before any view
            // model is built from them.
            if (orientationType.DefaultTraverseConvention.HasValue)
                defaultTraverseSettings.SelectedTraverseFormat = orientationType.DefaultTraverseConvention.Value;
            if (orientationType.DefaultDiscontinuityConvention.HasValue)
                defaultDiscontinuitiesData.SelectedOrientationConvention = orientationType.DefaultDiscontinuityConvention.Value;

            // Create VMs with the defaults
            var discontinuitiesVM = new ImportCSVDiscontinuitiesDataVM(defaultDiscontinuitiesData, units, orientationType);
            // The survey page always moves on to the discontinuities page.
            var surveyVM = new ImportCSVSurveyDataVM(defaultSurveyData, units) { GoToPage = discontinuitiesVM };
            // The traverse page skips the survey page when the current type has no survey data.
            var traverseVM = new ImportCSVTraverseDataVM(defaultTraverseSettings, units, orientationType) { GoToPage = ImportCSVSettingsVM.SurveyDataAvailable(orientationType) ? (IWizardPageBase)surveyVM : discontinuitiesVM };

            // Cross-wire once
            surveyVM.TraverseVM = traverseVM;
            // Both later pages read traverse settings through this shared instance, so it has to
            // be assigned before the handler below runs.
            discontinuitiesVM.TraverseVM = traverseVM;
            traverseVM.Project = project;

            settingsVM.GoToPage = traverseVM;

            // Initialize WizardPages
            var wizardPages = new ObservableCollection<IWizardPageBase>                
            {
                settingsVM,
                traverseVM,
            };

            // Conditionally add survey page if applicable
            if (ImportCSVSettingsVM.SurveyDataAvailable(settingsVM.selectedTraverseType.orientationDataType))
            {
                // Pages run settings, traverse, optional survey, then discontinuities, and the
                // handler below relies on that order.
                wizardPages.Add(surveyVM);
            }

            // Always add discontinuities page
            wizardPages.Add(discontinuitiesVM);

            // Handle traverse type changes
            settingsVM.traverseTypeChanged += () =>
            {
                // This reruns on every traverse type change and once at startup, so each step here
                // must be safe to repeat.
                var isSurveyDataAvailable = ImportCSVSettingsVM.SurveyDataAvailable(settingsVM.selectedTraverseType.orientationDataType);

                // Update navigation target
                traverseVM.GoToPage = isSurveyDataAvailable ? (IWizardPageBase)surveyVM : discontinuitiesVM;

                // Handle survey page visibility in wizard
                if (!isSurveyDataAvailable)
                {
                    // Remove does nothing when the page is absent, so repeated calls are harmless.
                    wizardPages.Remove(surveyVM);
                }
                else if (!wizardPages.Contains(surveyVM))
                {
                    // Insert survey page after traverse page (index 2 if in list)
                    wizardPages.Insert(2, surveyVM);
                }

                // Reset all VMs; the traverse page is reset for the new type, so its columns are
                // numbered for that type rather than keeping the old type's column numbers.
                traverseVM.SetOrientationType(settingsVM.selectedTraverseType.orientationDataType);
                traverseVM.ResetToDefaults();
                // Every page is reset, because values entered for the old traverse type may not
                // apply to the new one.
                surveyVM.ResetToDefaults();
                discontinuitiesVM.ResetToDefaults();

                // Apply new orientation type
                traverseVM.SetOrientationType(settingsVM.selectedTraverseType.orientationDataType);
                // The orientation type is applied after the reset, so the reset cannot overwrite
                // it.
                discontinuitiesVM.SetOrientationType(settingsVM.selectedTraverseType.orientationDataType);

                // Raised last so the settings page shows state that is already fully updated.
                settingsVM.RaiseAllPropertyChanges();
            };

            // Initialize default pages
            settingsVM.traverseTypeChanged?.Invoke();

            return new WizardConfiguration
            {
                SettingsVM = settingsVM,
                TraverseVM = traverseVM,
                SurveyVM = surveyVM,
                DiscontinuitiesVM = discontinuitiesVM,
                WizardPages = wizardPages,
            };
        }
    }
}
