/*
 * Runs automatic cluster analysis on the active 2D stereonet document: it checks a feature gate,
 * resolves the document, its stereonet view model and project, builds filter options and a pole
 * selector, then shows a wizard dialog. Wizard inputs are seeded from _lastUsedDialogState, which
 * is captured again after the dialog closes, whether or not the wizard finished. Cluster sets
 * reach the project only when the results page reports it finished. When preferences ask for it, a
 * usage-tracking notice is queued on the dispatcher before the dialog opens and shown once the
 * dispatcher is idle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AppAPI;
using LORRAVIA.CommonCode;
using System.Drawing;
using DipsAPI;
using DipsData.PoleData;
using UnitsNet;
using UnitsNet.Units;

using DipsProject;
using DipsProject.ViewModels;

namespace DipsProject
{
    public sealed partial class StereonetCommands : CommandList
    {
        [RelayCommand(CanExecute = nameof(CanUseAutomaticClusterAnalysis))]
        void AutomaticClusterAnalysis()
        {
            // A true result stops the command before any document state is read or changed.
            if (FeatureGateUi.TryNotifyBlocked(dialogLauncher, "Automatic Cluster Analysis", DipsFeatureGateFeatures.AutomaticClusterAnalysis))
                return;

            // Each of these three checks returns silently, so nothing happens unless the active
            // view is a document with 2D stereonet content and a Project.
            var document = avr?.ActiveDocumentView as DipsDocumentViewModel;
            if (document is null)
                return;

            var stereonet2DVM = document.ContentViewModel as DipsStereonet2DUCViewModel;
            if (stereonet2DVM is null)
                return;

            var dipsProject = document.Project as Project;
            if (dipsProject is null)
                return;

            var reportingConvention = stereonet2DVM.ReportingConvention;

            // The matching SetIdleState call is at the end; the early returns above all happen
            // before this operation is set, so they need no cleanup.
            avr?.OperationManager?.SetOperation(new Operation("Automatic cluster analysis"));

            var storedSettings = dipsProject.DefaultDataFactory.GetDefault<AutomaticClusterAnalysisSettings>();
            var displayOptions = dipsProject.Stereonet2DDisplayOptions.Value;

            var orientationColors = dipsProject.DefaultDataFactory.GetDefault<Color[]>();
            var clusterColorProvider = dipsProject.DefaultClusterColors;

            // On the first run the state comes from stored project defaults with no filter and no
            // extra columns; later runs reuse what the inputs page returned last time.
            if (_lastUsedDialogState == null)
            {
                _lastUsedDialogState = new AutomaticClusterAnalysis.AutomaticClusterDialogState
                {
                    ClusterSettings = storedSettings,
                    SelectedFilter = null,
                    SelectedExtraColumnHeaders = []
                };
            }

            // The null entry means unfiltered data and is always first; each tracked data filter
            // adds one option holding its reference and name.
            var filterOptions = new List<AutomaticClusterAnalysis.FilterOption>
            {
                new(null, "Unfiltered (all data)")
            };

            foreach (var filterState in dipsProject.dataFilterManager.DataFilters.GetAllTrackedStates)
                filterOptions.Add(new(filterState.GetProtoReference(), filterState.Value.Name));

            // A null filter yields the unfiltered processed poles; otherwise the filter's string
            // is applied. Each PlanarInfo is cast to Pole and the list is materialized, and a null
            // result becomes an empty sequence.
            IEnumerable<Pole> selector(ProtoReference<DataFilter>? filter)
            {
                if (filter == null)
                    return document.processedDataVM.GetUnfilteredProcessedPoles()?.Select(x => x.PlanarInfo).Cast<Pole>().ToList() ?? Enumerable.Empty<Pole>();

                var filterStr = filter.Value().FilterString;
                return document.processedDataVM.GetFilteredProcessedPoles(filterStr)?.Select(x => x.PlanarInfo).Cast<Pole>().ToList() ?? Enumerable.Empty<Pole>();
            }

            // Computed once before the wizard runs and passed both to the wizard and to the
            // add-or-replace step, so both see the set state from before this run.
            var hasSets = dipsProject.entityManager.Sets.GetAllTrackedStates.Any();
            var showTrackingNotice = DipsApplicationPreferences.ShouldShowAutomaticClusterAnalysisTrackingNotice();
            var wizard = DipsProject.AutomaticClusterAnalysis.AutomaticClusterAnalysisWizardFactory.CreateWizard(
                selector,
                filterOptions,
                document.processedDataVM,
                _lastUsedDialogState,
                storedSettings,
                displayOptions,
                dialogLauncher,
                longActionHandler,
                stereonet2DVM.ReportingConventionDV,
                orientationColors,
                hasSets,
                clusterColorProvider,
                dipsProject.GetAllowAutomaticClusterAnalysisUsageTracking());

            var wizardDialog = new WizardUCVM("Automatic Cluster Analysis", wizard.WizardPages)
            {
                SelectedItem = wizard.InputsPageVM,
                DialogWidth = 950,
                DialogHeight = 650,
                isResizable = true
            };

            // The results page is told whenever it becomes the selected page, so it can update
            // each time it is reached.
            wizardDialog.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(WizardUCVM.SelectedItem) && wizardDialog.SelectedItem == wizard.ResultsPageVM)
                    wizard.ResultsPageVM.OnPageNavigatedTo();
            };

            if (showTrackingNotice)
                ScheduleAutomaticClusterAnalysisTrackingNotice();

            dialogLauncher.ShowDialog(wizardDialog);

            // Cancelling leaves the project unchanged, and an empty cluster list adds nothing.
            if (wizard.ResultsPageVM.DidFinish)
            {
                var clusterSets = wizard.ResultsPageVM.GetClusterSets().ToList();
                if (clusterSets.Any())
                    ClusterSetFactory.AddOrReplaceAutomaticClusterSetsInProject(dipsProject.entityManager, clusterSets, hasSets);
            }

            // The state is saved and both pages are disposed on the finish path and the cancel
            // path alike.
            _lastUsedDialogState = wizard.InputsPageVM.GetDialogState();
            wizard.InputsPageVM?.Dispose();
            wizard.ResultsPageVM?.Dispose();
            avr?.OperationManager?.SetIdleState();
        }

        private static void ScheduleAutomaticClusterAnalysisTrackingNotice()
        {
            // With no current WPF application there is no dispatcher, so the notice is skipped and
            // the preference is not marked as shown.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null)
                return;

            dispatcher.BeginInvoke(new Action(ShowAutomaticClusterAnalysisTrackingNotice), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private static void ShowAutomaticClusterAnalysisTrackingNotice()
        {
            // The owner is the last window that is both visible and active, falling back to the
            // main window; with neither, the box is shown without an owner.
            var owner = System.Windows.Application.Current?.Windows
                .OfType<System.Windows.Window>()
                .LastOrDefault(w => w.IsVisible && w.IsActive)
                ?? System.Windows.Application.Current?.MainWindow;

            if (owner != null)
            {
                System.Windows.MessageBox.Show(owner,
                    "By default, DIPS collects anonymous usage statistics of the Automatic Cluster Analysis feature. To opt out of this anonymous tracking, go to File -> Preferences.",
                    "Automatic Cluster Analysis Usage Tracking",
                    System.Windows.MessageBoxButton.OK);
            }
            else
            {
                System.Windows.MessageBox.Show(
                    "By default, DIPS collects anonymous usage statistics of the Automatic Cluster Analysis feature. To opt out of this anonymous tracking, go to File -> Preferences.",
                    "Automatic Cluster Analysis Usage Tracking",
                    System.Windows.MessageBoxButton.OK);
            }

            // Reached only after the box is closed, because MessageBox.Show blocks until the user
            // dismisses it.
            DipsApplicationPreferences.MarkAutomaticClusterAnalysisTrackingNoticeShown();
        }
    }
}
