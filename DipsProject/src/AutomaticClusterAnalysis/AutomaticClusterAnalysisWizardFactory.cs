/*
 * Builds the two view models of the cluster analysis wizard, links them and returns them with the
 * page list. The inputs page VM is created first because the results page VM takes it as a
 * constructor argument. The link back from inputs to results is set only after both exist. The
 * poles delegate and display options go to both pages, while the previous dialog state goes only
 * to the inputs page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using AppAPI;
using DipsAPI;
using DipsData.PoleData;
using LORRAVIA.CommonCode;

namespace DipsProject.AutomaticClusterAnalysis;

/// <summary>
/// Builds the Automatic Cluster Analysis wizard with its inputs and results pages.
/// The DipsProject host calls this once per dialog open, then runs the returned wizard.
/// </summary>
public static class AutomaticClusterAnalysisWizardFactory
{
    /// <summary>
    /// Return bundle with typed access to both page VMs next to the page list; every member is
    /// required, so the object initializer must set all three.
    /// </summary>
    public class WizardConfiguration
    {
        public required AutomaticClusterInputsPageVM InputsPageVM { get; set; }
        public required AutomaticClusterResultsPageVM ResultsPageVM { get; set; }
        public required ObservableCollection<IWizardPageBase> WizardPages { get; set; }
    }

    /// <summary>
    /// getPoles takes an optional filter reference and is shared by both pages, so both read poles
    /// through the same source.
    /// </summary>
    public static WizardConfiguration CreateWizard(
        Func<ProtoReference<DataFilter>?, IEnumerable<Pole>> getPoles,
        IEnumerable<FilterOption> filterOptions,
        IProvideColumnData columnDataProvider,
        AutomaticClusterDialogState previousState,
        AutomaticClusterAnalysisSettings defaultSettings,
        Stereonet2DDisplayOptions displayOptions,
        IDialogLauncher dialogLauncher,
        ILongActionHandler longActionHandler,
        DynamicValue<eOrientationConvention> reportingConventionDV,
        Color[] defaultClusterColors,
        bool hasExistingClusterSets,
        IStreamDefaultsProvider<Color[]> colorsDefaultsProvider,
        bool allowUsageTracking)
    {
        AutomaticClusterInputsPageVM inputsPageVM = new AutomaticClusterInputsPageVM(
            getPoles,
            filterOptions,
            columnDataProvider,
            previousState,
            displayOptions,
            longActionHandler,
            defaultClusterColors,
            allowUsageTracking);
        AutomaticClusterResultsPageVM resultsPageVM = new AutomaticClusterResultsPageVM(
            displayOptions, inputsPageVM, getPoles, reportingConventionDV, defaultClusterColors,
            dialogLauncher, hasExistingClusterSets, colorsDefaultsProvider);
        // Assigned here rather than in the constructor because the results page VM did not exist
        // yet when the inputs page VM was built.
        inputsPageVM.GoToPage = resultsPageVM;

        // Holds the same two instances as the returned typed properties, with the inputs page
        // listed ahead of the results page.
        ObservableCollection<IWizardPageBase> wizardPages = new ObservableCollection<IWizardPageBase>
        {
            inputsPageVM,
            resultsPageVM,
        };
        return new WizardConfiguration
        {
            InputsPageVM = inputsPageVM, ResultsPageVM = resultsPageVM, WizardPages = wizardPages,
        };
    }
}
