/*
 * Drives the cluster results panel. UpdateResults turns a map from cluster count to model results
 * into ClusterOption entries, selects the lowest count, and marks the option with the highest
 * silhouette score as optimal. Changing the selection raises notifications for the derived cluster
 * number, score and optimal flag. Visibility toggles and color edits are passed on through
 * constructor callbacks and the shared stereonet view model, which holds per-cluster colors, and
 * each color change ends with the refresh callback. The display options dialog edits colors for
 * the selected option's non-negative labels and can save or restore palette defaults through the
 * defaults provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using IxroLia;
using LORRAVIA.CommonCode;
using System.Collections.ObjectModel;
using System.Drawing;
using DipsProject.ViewModels;
using DipsProject.Validators;

namespace DipsProject.AutomaticClusterAnalysis
{
    /// <summary>
    /// ViewModel for the Cluster Results Panel.
    /// Handles display of clustering statistics and the plane statistics table.
    /// </summary>
    public partial class AutomaticClusterResultsVM : ObservableObject
    {
        #region Stereonet Callbacks

        /// <summary>
        /// Invoked after every applied, restored or reset color change so the stereonet redraws.
        /// </summary>
        private readonly Action _onVisualizationRefresh;
        private readonly Action<bool> _onLegendVisibilityChanged;
        private readonly Action<bool> _onConfidenceConeVisibilityChanged;
        private readonly Action<bool> _onMeanSetVisibilityChanged;
        /// <summary>
        /// Shared stereonet view model that holds the current, custom and default-scheme colors for
        /// each cluster ID.
        /// </summary>
        private readonly AutomaticClusterStereonetVM _stereonetVM;
        /// <summary>
        /// Reads, resets and saves the persisted chart palette when the dialog restores or saves
        /// defaults.
        /// </summary>
        private readonly IStreamDefaultsProvider<System.Drawing.Color[]> _colorsDefaultsProvider;

        #endregion

        #region Observable Properties

        /// <summary>
        /// Also raises IsOptimalCluster, since that flag depends on HasResults. The SelectOptimal
        /// command state is refreshed separately in UpdateResults.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsOptimalCluster))]
        private bool hasResults;

        [ObservableProperty]
        private ObservableCollection<ClusterStatistics> clusterStatisticsTable = new();

        [ObservableProperty]
        private ObservableCollection<ClusterOption> clusterOptions;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsOptimalCluster))]
        private ClusterOption optimalClusterOption;

        [ObservableProperty]
        private bool showLegend = true;

        [ObservableProperty]
        private bool showConfidenceCone = true;

        [ObservableProperty]
        private bool showMeanSet = true;

        /// <summary>
        /// The generated hook runs only when the value actually changes. Because of that, the
        /// initial true values never reach the callbacks.
        /// </summary>
        partial void OnShowLegendChanged(bool value)
        {
            _onLegendVisibilityChanged.Invoke(value);
        }

        partial void OnShowConfidenceConeChanged(bool value)
        {
            _onConfidenceConeVisibilityChanged.Invoke(value);
        }

        partial void OnShowMeanSetChanged(bool value)
        {
            _onMeanSetVisibilityChanged.Invoke(value);
        }

        #endregion

        #region Fields

        private ClusterOption _selectedClusterOption;

        /// <summary>
        /// The initializer runs before the constructor body and asks the messenger for a dialog
        /// launcher. A recipient must already be registered to answer, because Response is read
        /// immediately.
        /// </summary>
        private IDialogLauncher _dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

        #endregion

        #region Constructor

        public AutomaticClusterResultsVM(Action onVisualizationRefresh, Action<bool> onLegendVisibilityChanged, Action<bool> onConfidenceConeVisibilityChanged, Action<bool> onMeanSetVisibilityChanged, AutomaticClusterStereonetVM stereonetVM, IStreamDefaultsProvider<System.Drawing.Color[]> colorsDefaultsProvider)
        {
            ClusterOptions = new ObservableCollection<ClusterOption>();
            _onVisualizationRefresh = onVisualizationRefresh;
            _onLegendVisibilityChanged = onLegendVisibilityChanged;
            _onConfidenceConeVisibilityChanged = onConfidenceConeVisibilityChanged;
            _onMeanSetVisibilityChanged = onMeanSetVisibilityChanged;
            _stereonetVM = stereonetVM;
            _colorsDefaultsProvider = colorsDefaultsProvider;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the panel with new clustering results.
        /// </summary>
        public void UpdateResults(IDictionary<int, ModelResults> clusteringResults)
        {
            // Cleared first so options from an earlier run never remain, even when the new results
            // are null or empty.
            ClusterOptions.Clear();
            if (clusteringResults != null && clusteringResults.Count > 0)
            {
                // Populate ClusterOptions from clustering results
                var options = clusteringResults
                    .OrderBy(kvp => kvp.Key) // Sort by cluster number ascending
                    .Select(kvp => new ClusterOption
                    {
                        ClusterNumber = kvp.Key,
                        ClusterLabels = kvp.Value.LabelsOutliers,
                        SilhouetteScore = kvp.Value.SilhouetteScoreOutliers
                    })
                    .ToList();

                foreach (var option in options)
                {
                    ClusterOptions.Add(option);
                }

                // Select the first option and mark the one with the highest Silhouette Score as optimal
                SelectedClusterOption = options.First();
                // The stable sort followed by Last picks the highest score, and on a tie the
                // higher cluster count wins. For example, counts 2, 3 and 4 scoring 0.5, 0.7 and
                // 0.7 make 4 optimal.
                OptimalClusterOption = options.OrderBy(opt => opt.SilhouetteScore).Last();
                HasResults = true;
            }
            else
            {
                // Resetting both options to null makes SelectedClusterNumber and SilhouetteScore
                // fall back to 0.
                SelectedClusterOption = null;
                OptimalClusterOption = null;
                HasResults = false;
            }

            // CanExecute is bound to HasResults, but the generated property does not notify the
            // command. The command's enabled state is therefore refreshed by hand.
            SelectOptimalCommand.NotifyCanExecuteChanged();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The currently selected cluster option.
        /// </summary>
        public ClusterOption SelectedClusterOption
        {
            get => _selectedClusterOption;
            set
            {
                // A hand-written setter lets one assignment raise notifications for all three
                // properties derived from the selection.
                if (_selectedClusterOption != value)
                {
                    _selectedClusterOption = value;
                    OnPropertyChanged(nameof(SelectedClusterOption));
                    OnPropertyChanged(nameof(IsOptimalCluster));
                    OnPropertyChanged(nameof(SelectedClusterNumber));
                    OnPropertyChanged(nameof(SilhouetteScore));
                }
            }
        }

        /// <summary>
        /// The number of clusters for the selected option.
        /// </summary>
        public int SelectedClusterNumber => SelectedClusterOption?.ClusterNumber ?? 0;

        /// <summary>
        /// The silhouette score for the selected option.
        /// </summary>
        public double SilhouetteScore => SelectedClusterOption?.SilhouetteScore ?? 0.0;

        /// <summary>
        /// Compares cluster numbers rather than object references, so any option with the optimal
        /// cluster count counts as optimal.
        /// </summary>
        public bool IsOptimalCluster => HasResults && SelectedClusterOption != null && OptimalClusterOption != null && SelectedClusterOption.ClusterNumber == OptimalClusterOption.ClusterNumber;

        #endregion

        #region Commands

        /// <summary>
        /// Selects the optimal cluster based on the algorithm's recommendation.
        /// </summary>
        [RelayCommand(CanExecute = nameof(HasResults))]
        private void SelectOptimal()
        {
            // Guards the empty-results state, where no optimal option exists.
            if (OptimalClusterOption != null)
            {
                SelectedClusterOption = OptimalClusterOption;
            }
        }

        /// <summary>
        /// Opens the Display Options dialog for cluster color customization.
        /// </summary>
        [RelayCommand]
        private void OpenDisplayOptions()
        {
            if (SelectedClusterOption == null)
            {
                _dialogLauncher.ShowErrorMessageBox("Display Options", "No clustering results available.");
                return;
            }

            // Get unique cluster IDs from the selected cluster option (excluding outliers/noise, which have negative labels)
            var clusterLabels = SelectedClusterOption.ClusterLabels;
            // Negative labels mark outliers and are dropped. For example, labels 1, -1, 0, 1 give
            // 0 and 1. Each dialog row index maps to this list.
            var uniqueClusters = clusterLabels.Distinct().Where(c => c >= 0).OrderBy(c => c).ToList();
            if (uniqueClusters.Count == 0)
            {
                _dialogLauncher.ShowErrorMessageBox("Display Options", "No clusters found.");
                return;
            }

            // Build list of colors: use custom color if present, else default
            var colorList = uniqueClusters.Select(clusterID => _stereonetVM.GetClusterColor(clusterID)).ToList();
            // Holds each cluster's default-scheme color and is passed to the dialog alongside the
            // current colors.
            var customColors = uniqueClusters.Select(clusterID => _stereonetVM.GetDefaultSchemeColor(clusterID)).ToList();

            // Prepare Action<bool> for restore/save logic
            CustomColorsDialogVM dialogVM = null;
            // Created before dialogVM exists so the dialog can receive it. The closure reads the
            // variable later, which is why it checks for null. True restores the program defaults;
            // false saves the dialog colors as the new defaults.
            Action<bool> colorActions = (isRestore) =>
            {
                if (isRestore)
                {
                    _colorsDefaultsProvider.ResetDefaultsToProgramDefaults();
                    Color[] defaultChartColors = _colorsDefaultsProvider.Defaults();
                    _stereonetVM.RestoreDefaultColors(defaultChartColors);
                    var defaultSchemeColors = uniqueClusters.Select(clusterID => _stereonetVM.GetDefaultSchemeColor(clusterID)).ToList();
                    if (dialogVM != null)
                    {
                        // Bounded by both counts so a dialog list shorter than the cluster list
                        // cannot cause an index error.
                        for (int i = 0; i < uniqueClusters.Count && i < dialogVM.ColorList.Count; i++)
                        {
                            dialogVM!.ColorList[i].Color = defaultSchemeColors[i];
                        }
                    }
                    _onVisualizationRefresh();
                }
                else
                {
                    if (dialogVM is not null)
                    {
                        Color[] chartColors = dialogVM.ColorList
                        .Take(10)
                        .Select(item => item.Color)
                        .ToArray();

                        // Pads toward ten colors using the stored defaults at the same positions.
                        // For example, with four clusters the dialog supplies colors 0–3 and the
                        // defaults supply 4–9.
                        if (chartColors.Length < 10)
                        {
                            Color[] colors = _colorsDefaultsProvider.Defaults();
                            chartColors = chartColors.Concat(colors.Skip(chartColors.Length)).Take(10).ToArray();
                        }

                        // Saving only persists the palette. Stereonet colors change only when the
                        // dialog is accepted.
                        _colorsDefaultsProvider.SaveDefaultsToFile(chartColors);
                    }
                }
            };

            dialogVM = new CustomColorsDialogVM(colorList, CustomColorsValidator.Instance, "Cluster", false, customColors, colorActions);

            // Show the dialog
            _dialogLauncher.ShowDialog(dialogVM, true, false);

            // Apply changes if dialog was accepted
            if (dialogVM.DialogResult)
            {
                // Row i of the dialog corresponds to uniqueClusters[i], so each edited color lands
                // on the cluster ID it was shown for.
                for (int i = 0; i < uniqueClusters.Count; i++)
                {
                    int clusterID = uniqueClusters[i];
                    Color newColor = dialogVM.ColorList[i].Color;
                    _stereonetVM.SetCustomClusterColor(clusterID, newColor);
                }

                // Refresh visualization
                _onVisualizationRefresh();
            }
        }

        /// <summary>
        /// Resets cluster colors to defaults.
        /// </summary>
        [RelayCommand]
        private void ResetClusterColors()
        {
            // Dropping the custom colors makes the stereonet fall back to its default colors
            // before the redraw.
            _stereonetVM.ClearCustomColors();
            _onVisualizationRefresh();
        }

        #endregion
    }
}
