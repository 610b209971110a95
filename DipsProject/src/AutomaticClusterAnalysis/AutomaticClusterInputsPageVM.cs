/*
 * Drives the first wizard page of automatic cluster analysis, which collects clustering settings,
 * a data filter and extra columns, then runs fuzzy clustering when the user moves forward. The
 * constructor builds the inputs view model and refreshes a preview stereonet whenever the selected
 * filter changes. OnGoForward validates the inputs, fetches the filtered poles, and offers to drop
 * rows with missing extra-column values. It then either reuses results whose input snapshot is
 * unchanged or runs clustering for every cluster count in the configured range through the
 * long-action handler. Results computed on a subset are expanded back to the full pole list, and
 * Dispose detaches the event handlers the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using IxroLia;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.PoleData;
using FluentValidation.Results;
using LORRAVIA.CommonCode;

namespace DipsProject.AutomaticClusterAnalysis
{
    public partial class AutomaticClusterInputsPageVM : ObservableObject, IWizardPageBase, IWizardNext, IDisposable
    {
        /// <summary>
        /// The ObservableProperty attribute makes the toolkit generate a notifying GoToPage
        /// property from this field.
        /// </summary>
        [ObservableProperty]
        private object goToPage;
        public string Description => "Configure clustering settings and select data filters";
        public string Header => "Analysis setup";
        public bool CanBack => false;
        public bool CanCancel => true;
        public bool CanFinish => false;
        /// <summary>
        /// This value changes whenever the inputs report a change in errors, so it is re-announced
        /// from the ErrorsChanged handler set up in the constructor.
        /// </summary>
        public bool CanNext => !InputsViewModel.HasErrors;
        public bool ShowBack => false;
        public bool ShowCancel => true;
        public bool ShowFinish => false;
        public bool ShowNext => true;
        /// <summary>
        /// Mirrors CanNext, but only a CanNext change is announced when errors change.
        /// </summary>
        public bool CanGoForward => CanNext;
        public AutomaticClusterInputsVM InputsViewModel { get; }
        public AutomaticClusterStereonetVM PreviewStereonetViewModel { get; }
        /// <summary>
        /// Keyed by cluster count. The value is null until the first successful run, and
        /// OnGoForward relies on that to decide whether to recompute.
        /// </summary>
        public IDictionary<int, ModelResults> ClusteringResults { get; private set; }
        /// <summary>
        /// Resolved once, when the instance is created, by sending a request through the default
        /// weak-reference messenger and taking its response.
        /// </summary>
        private IDialogLauncher _dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;
        private readonly Func<ProtoReference<DataFilter>, IEnumerable<Pole>> _getPoles;
        private readonly ILongActionHandler _longActionHandler;
        private readonly bool _allowUsageTracking;
        /// <summary>
        /// The handlers are kept in fields so that Dispose can remove the same delegate instances
        /// that were added.
        /// </summary>
        private readonly PropertyChangedEventHandler _inputsPropertyChangedHandler;
        private readonly EventHandler<DataErrorsChangedEventArgs> _inputsErrorsChangedHandler;
        /// <summary>
        /// Snapshot of the inputs behind the current ClusteringResults. It lets an unchanged return
        /// to this page skip reclustering.
        /// </summary>
        private AutomaticClusterDialogState _lastComputedState = null;

        public AutomaticClusterInputsPageVM(
            Func<ProtoReference<DataFilter>, IEnumerable<Pole>> getPoles,
            IEnumerable<FilterOption> filterOptions,
            IProvideColumnData columnDataProvider,
            AutomaticClusterDialogState previousState,
            Stereonet2DDisplayOptions displayOptions,
            ILongActionHandler longActionHandler,
            Color[] defaultClusterColors,
            bool allowUsageTracking)
        {
            _getPoles = getPoles;
            _longActionHandler = longActionHandler;
            _allowUsageTracking = allowUsageTracking;

            var previousClusterSettings = previousState?.ClusterSettings;
            // The previous state is optional, and each part of it is passed as null when there is
            // no previous state.
            InputsViewModel = new AutomaticClusterInputsVM(
                previousClusterSettings,
                DipsProject.Validators.AutomaticClusterAnalysisSettingsValidator.Instance,
                filterOptions,
                columnDataProvider,
                getPoles,
                previousState?.SelectedFilter,
                previousState?.SelectedExtraColumnHeaders);

            // Only a change of the selected filter redraws the preview. Other input edits leave it
            // as it is.
            _inputsPropertyChangedHandler = (sender, e) =>
            {
                if (e.PropertyName == nameof(AutomaticClusterInputsVM.SelectedFilterOption))
                {
                    UpdateStereonetPreview();
                }
            };
            // Raising CanNext here makes the wizard re-read it after validation errors appear or
            // clear.
            _inputsErrorsChangedHandler = (sender, e) => OnPropertyChanged(nameof(CanNext));
            InputsViewModel.PropertyChanged += _inputsPropertyChangedHandler;
            InputsViewModel.ErrorsChanged += _inputsErrorsChangedHandler;

            PreviewStereonetViewModel = new AutomaticClusterStereonetVM(displayOptions, null, defaultClusterColors);
            // Draws the preview once at construction so it matches the initially selected filter.
            UpdateStereonetPreview();
        }

        /// <summary>
        /// Shows the poles that pass the selected filter, or clears the preview when none pass. A
        /// null filter option passes a null filter to the pole source.
        /// </summary>
        private void UpdateStereonetPreview()
        {
            var poles = _getPoles(InputsViewModel.SelectedFilterOption?.Filter).Cast<Pole>().ToList();
            if (poles.Count > 0)
            {
                PreviewStereonetViewModel.UpdateWithPoles(poles);
            }
            else
            {
                PreviewStereonetViewModel.Clear();
            }
        }

        /// <summary>
        /// Setting e.Cancel keeps the wizard on this page. Every failure, empty result or user
        /// refusal below sets it before returning.
        /// </summary>
        public void OnGoForward(CancelEventArgs e)
        {
            // Full model validation runs here as well, and its messages are shown in the error
            // box.
            var validationResult = InputsViewModel.RunValidateModel();
            if (!validationResult.IsValid)
            {
                _dialogLauncher.ShowErrorMessageBox("Validation Error", validationResult.ToString());
                e.Cancel = true;
                return;
            }

            var allPoles = _getPoles(InputsViewModel.SelectedFilterOption?.Filter).ToList();

            if (allPoles.Count == 0)
            {
                // An unfiltered option with no poles and a named filter with no poles get
                // different messages. A null option falls into the filtered message with an empty
                // name.
                string message = (InputsViewModel.SelectedFilterOption?.IsUnfiltered ?? false)
                    ? "No poles available for automatic cluster analysis."
                    : $"No poles available after applying filter '{InputsViewModel.SelectedFilterOption?.DisplayName}' for automatic cluster analysis.";
                _dialogLauncher.ShowErrorMessageBox("No Data", message);
                e.Cancel = true;
                return;
            }

            List<Pole> polesToCluster;
            // Finds which selected extra columns lack values on some poles, using the same value
            // readers that later build the clustering data.
            IReadOnlyList<string> missingDataFieldNames = AutomaticClusterAnalysisMissingData.GetMissingDataFieldNames(
                allPoles,
                InputsViewModel.NumericExtraColumns,
                InputsViewModel.CategoricalExtraColumns,
                GetNumericValueFromPole,
                GetStringValueFromPole);

            // By default the whole list is clustered and no index mapping is needed. Both change
            // only when incomplete rows are dropped.
            var fullOrderForMapping = allPoles;
            polesToCluster = fullOrderForMapping;
            List<int> subsetToFullOriginalIndices = null;

            if (missingDataFieldNames.Count > 0)
            {
                // Item1 holds the poles with complete data and Item2 their positions in allPoles,
                // which are used later to map results back.
                var completeSet = AutomaticClusterAnalysisMissingData.GetCompletePolesForClustering(
                    allPoles,
                    InputsViewModel.NumericExtraColumns,
                    InputsViewModel.CategoricalExtraColumns,
                    GetNumericValueFromPole,
                    GetStringValueFromPole);

                var candidate = completeSet.Item1;
                var indices = completeSet.Item2;

                if (candidate.Count == 0)
                {
                    _dialogLauncher.ShowErrorMessageBox("No Data", "No poles available after excluding incomplete rows for automatic cluster analysis.");
                    e.Cancel = true;
                    return;
                }

                var promptMessage = AutomaticClusterAnalysisMissingData.BuildMissingDataProceedPrompt(
                    missingDataFieldNames, allPoles.Count, candidate.Count);

                // Proceeding requires a Yes answer that was not cancelled. Closing the prompt or
                // answering No keeps the user on the page.
                if (!_dialogLauncher.ShowYesNoMessageBox("Missing Data", promptMessage, out var cancelled, false) || cancelled)
                {
                    e.Cancel = true;
                    return;
                }

                polesToCluster = candidate;
                subsetToFullOriginalIndices = indices;
            }

            // The snapshot is taken after the missing-data prompt, so that prompt appears again
            // even when the cached results end up being reused.
            var currentState = GetDialogStateSnapshot();

            if (_lastComputedState != null && ClusteringResults != null)
            {
                // If the inputs are unchanged, the earlier ClusteringResults are kept and
                // navigation goes ahead without recomputing.
                if (AreStatesEqual(currentState, _lastComputedState))
                {
                    return;
                }
            }

            if (!RunClusteringWithProgress(polesToCluster, allPoles.Count, subsetToFullOriginalIndices))
            {
                e.Cancel = true;
                return;
            }

            // The snapshot is recorded only after a successful run, so a failed run forces a
            // recompute next time.
            _lastComputedState = currentState;
        }

        /// <summary>
        /// Two states are treated as equal when the five settings that GetDialogStateSnapshot
        /// copies match, the filters are both null or Equals each other, and the extra columns pair
        /// up by data name and data format. Column comparison checks the counts and then looks up
        /// each header of the first state in the second.
        /// </summary>
        private bool AreStatesEqual(AutomaticClusterDialogState state1, AutomaticClusterDialogState state2)
        {
            // Compare cluster settings
            if (state1.ClusterSettings.IsWeighted != state2.ClusterSettings.IsWeighted ||
                state1.ClusterSettings.MinNumClusters != state2.ClusterSettings.MinNumClusters ||
                state1.ClusterSettings.MaxNumClusters != state2.ClusterSettings.MaxNumClusters ||
                state1.ClusterSettings.MinimumMembershipDegreePercent != state2.ClusterSettings.MinimumMembershipDegreePercent ||
                state1.ClusterSettings.ConfidenceInterval != state2.ClusterSettings.ConfidenceInterval)
            {
                return false;
            }

            // Compare filters
            if (state1.SelectedFilter != null || state2.SelectedFilter != null)
            {
                // Exactly one null filter means one state is unfiltered and the other is not.
                if (state1.SelectedFilter == null || state2.SelectedFilter == null)
                {
                    return false;
                }
                if (!state1.SelectedFilter.Equals(state2.SelectedFilter))
                {
                    return false;
                }
            }

            // Compare extra columns
            if (state1.SelectedExtraColumnHeaders.Count != state2.SelectedExtraColumnHeaders.Count)
            {
                return false;
            }
            foreach (var format1 in state1.SelectedExtraColumnHeaders)
            {
                // The data names are compared as strings, so two header objects that are different
                // instances but share a name and format still match.
                var found = state2.SelectedExtraColumnHeaders.Any(format2 =>
                    (string)format2.Descriptor.DataName == (string)format1.Descriptor.DataName &&
                    format2.Format.DataFormat == format1.Format.DataFormat);
                if (!found)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies the settings into a new object and the headers into a new HashSet, so later edits
        /// to the inputs cannot change the stored snapshot.
        /// </summary>
        private AutomaticClusterDialogState GetDialogStateSnapshot()
        {
            var modelCopy = InputsViewModel.GetModel();
            var settingsCopy = new AutomaticClusterAnalysisSettings
            {
                IsWeighted = modelCopy.IsWeighted,
                MinNumClusters = modelCopy.MinNumClusters,
                MaxNumClusters = modelCopy.MaxNumClusters,
                MinimumMembershipDegreePercent = modelCopy.MinimumMembershipDegreePercent,
                ConfidenceInterval = modelCopy.ConfidenceInterval
            };

            return new AutomaticClusterDialogState
            {
                ClusterSettings = settingsCopy,
                SelectedFilter = InputsViewModel.SelectedFilterOption?.Filter,
                SelectedExtraColumnHeaders = new HashSet<FullDataFormat>(InputsViewModel.GetSelectedExtraColumnHeaders())
            };
        }

        /// <summary>
        /// Returns true only when results were produced and stored in ClusteringResults. Any
        /// missing handler, exception or empty outcome returns false after showing an error where
        /// there is one.
        /// </summary>
        private bool RunClusteringWithProgress(List<Pole> polesToCluster, int fullPoleCount, IReadOnlyList<int> subsetToFullOriginalIndices)
        {
            if (_longActionHandler == null)
            {
                _dialogLauncher.ShowErrorMessageBox("Error", "Long action handler not available.");
                return false;
            }

            // The model is read once here, before the background action starts, and the lambda
            // uses that captured settings object.
            var settings = InputsViewModel.GetModel();
            Exception error = null;
            IDictionary<int, ModelResults> computedResults = null;

            bool allowUsageTracking = _allowUsageTracking;
            _longActionHandler.SetupLongAction("Running automatic cluster analysis...", true, false, null);

            // The error and result variables are read right after this call, so the code depends
            // on the action having finished by the time DoLongAction returns.
            _longActionHandler.DoLongAction(
                (sender, e) =>
                {
                    var worker = sender as IBackgroundWorker;
                    try
                    {
                        // Each pole is reduced to its 3D pole vector as an X, Y, Z triple, in the
                        // same order as polesToCluster.
                        var polesVectors = polesToCluster.Select(pole =>
                        {
                            Vector3D poleVector = pole.GetPoleVector3D();
                            return new double[] { poleVector.X, poleVector.Y, poleVector.Z };
                        }).ToList();

                        var selectedNumericData = GetSelectedNumericData(polesToCluster);
                        var selectedCategoricalData = GetSelectedCategoricalData(polesToCluster);

                        var (numericMinList, numericMaxList) = GetNumericMinMax(selectedNumericData);

                        // Each pole's weight comes from GetQuantity, with the IsWeighted setting
                        // passed through to it.
                        var allWeights = polesToCluster.Select(pole => pole.GetQuantity(settings.IsWeighted)).ToList();

                        // Converts the percent setting to a fraction. For example, 30 becomes 0.3.
                        double minMembershipDegree = settings.MinimumMembershipDegreePercent / 100.0;

                        var results = new Dictionary<int, ModelResults>();
                        // For example, a range of 2 to 5 clusters gives 5 - 2 + 1 = 4 runs.
                        int totalRuns = settings.MaxNumClusters - settings.MinNumClusters + 1;
                        int currentRun = 0;

                        for (int numClusters = settings.MinNumClusters; numClusters <= settings.MaxNumClusters; numClusters++)
                        {
                            double? nullScalingFactor = null;

                            ModelResults result = FuzzyClustering.Run(
                                numClusters,
                                settings.FuzzinessParameter,
                                settings.NumberOfRuns,
                                settings.ConvergenceTolerance,
                                settings.MaxIterations,
                                settings.RandomSeed,
                                allWeights,
                                minMembershipDegree,
                                nullScalingFactor,
                                polesVectors,
                                selectedNumericData,
                                numericMinList,
                                numericMaxList,
                                selectedCategoricalData);

                            results.Add(numClusters, result);
                            currentRun++;

                            // With 4 runs, the first one reports 1 / 4 * 100 = 25 percent and the
                            // last reports 100.
                            int progressPercentage = (int)((double)currentRun / totalRuns * 100);

                            if (worker != null)
                            {
                                worker.ReportProgress(progressPercentage, $"Analyzing {currentRun} of {totalRuns} cluster configurations...");
                            }
                        }

                        if (allowUsageTracking)
                        {
                            // The two flags record whether numeric data and categorical data were
                            // used. A null list means no columns of that kind were selected.
                            ClusterAnalysisUsageCounter.TryRecord(selectedNumericData != null, selectedCategoricalData != null);
                        }

                        computedResults = results;

                        worker.Result = true;
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                        worker.Result = false;
                    }
                },
                null);

            if (error != null)
            {
                _dialogLauncher.ShowErrorMessageBox("Clustering Error", $"Automatic cluster analysis failed: {error.Message}");
                return false;
            }

            if (computedResults == null)
            {
                return false;
            }

            // When only complete poles were clustered, the results are expanded to the full pole
            // count using the subset-to-full index list, so they line up with all the filtered
            // poles.
            ClusteringResults = subsetToFullOriginalIndices == null
                ? computedResults
                : AutomaticClusterAnalysisMissingData.ExpandClusteringResultsToFullPoleList(
                    computedResults, fullPoleCount, subsetToFullOriginalIndices);
            return true;
        }

        /// <summary>
        /// Builds one row per pole, with one entry per selected numeric column in selection order.
        /// It returns null instead of an empty list when no numeric column is selected.
        /// </summary>
        private IList<double[]> GetSelectedNumericData(List<Pole> poles)
        {
            var selectedColumns = InputsViewModel.NumericExtraColumns
                .Where(c => c.IsSelected)
                .Select(c => c.Column)
                .ToList();

            if (!selectedColumns.Any()) return null;

            var numericData = new List<double[]>();

            foreach (var pole in poles)
            {
                var row = new double[selectedColumns.Count];
                for (int i = 0; i < selectedColumns.Count; i++)
                {
                    var column = selectedColumns[i];
                    var value = GetNumericValueFromPole(pole, column);
                    // A value that cannot be read or parsed becomes 0.0, so every row keeps the
                    // same width.
                    row[i] = value ?? 0.0;
                }
                numericData.Add(row);
            }

            return numericData;
        }

        /// <summary>
        /// Works like GetSelectedNumericData, but missing text becomes an empty string and no
        /// selected column yields null.
        /// </summary>
        private IList<string[]> GetSelectedCategoricalData(List<Pole> poles)
        {
            var selectedColumns = InputsViewModel.CategoricalExtraColumns
                .Where(c => c.IsSelected)
                .Select(c => c.Column)
                .ToList();

            if (!selectedColumns.Any()) return null;

            var categoricalData = new List<string[]>();

            foreach (var pole in poles)
            {
                var row = new string[selectedColumns.Count];
                for (int i = 0; i < selectedColumns.Count; i++)
                {
                    var column = selectedColumns[i];
                    var value = GetStringValueFromPole(pole, column);
                    row[i] = value ?? string.Empty;
                }
                categoricalData.Add(row);
            }

            return categoricalData;
        }

        /// <summary>
        /// Returns null for a non-numeric column, for a pole without extra data, and for a value
        /// that is neither a double nor parseable text. For example, the text "2.5" parses to 2.5
        /// under the current culture.
        /// </summary>
        private double? GetNumericValueFromPole(Pole pole, IColumnVM column)
        {
            if (!ColumnHelpers.IsColumnNumeric(column)) return null;

            if (pole is PoleWithExtraData poleWithExtraData)
            {
                var value = column.GetDataFromPole(poleWithExtraData);
                if (value is double d) return d;
                if (value != null && double.TryParse(value.ToString(), out double parsed)) return parsed;
            }

            return null;
        }

        /// <summary>
        /// Any non-null value is turned into its string form, whatever the column's type.
        /// </summary>
        private string GetStringValueFromPole(Pole pole, IColumnVM column)
        {
            if (pole is PoleWithExtraData poleWithExtraData)
            {
                var value = column.GetDataFromPole(poleWithExtraData);
                return value?.ToString();
            }

            return null;
        }

        /// <summary>
        /// Computes the minimum and maximum of each feature column across all rows. For example,
        /// rows [1,5] and [3,2] give a minimum of [1,2] and a maximum of [3,5].
        /// </summary>
        private (IList<double> numericMin, IList<double> numericMax) GetNumericMinMax(IList<double[]> numericData)
        {
            if (numericData == null || !numericData.Any()) return (null, null);

            // The first row's length is used for every row, which holds because all rows are built
            // from the same column list.
            int numFeatures = numericData[0].Length;
            var numericMin = new double[numFeatures];
            var numericMax = new double[numFeatures];

            for (int i = 0; i < numFeatures; i++)
            {
                numericMin[i] = numericData.Min(row => row[i]);
                numericMax[i] = numericData.Max(row => row[i]);
            }

            return (numericMin.ToList(), numericMax.ToList());
        }

        /// <summary>
        /// Gets the current dialog state for persistence
        /// </summary>
        public AutomaticClusterDialogState GetDialogState()
        {
            // The model and header collection are passed directly, without the copying done by
            // GetDialogStateSnapshot.
            return new AutomaticClusterDialogState
            {
                ClusterSettings = InputsViewModel.GetModel(),
                SelectedFilter = InputsViewModel.SelectedFilterOption?.Filter,
                SelectedExtraColumnHeaders = InputsViewModel.GetSelectedExtraColumnHeaders()
            };
        }

        public void Dispose()
        {
            // Removes the constructor's subscriptions so the inputs view model no longer calls
            // back into this page.
            if (InputsViewModel != null)
            {
                InputsViewModel.PropertyChanged -= _inputsPropertyChangedHandler;
                InputsViewModel.ErrorsChanged -= _inputsErrorsChangedHandler;
            }
        }
    }

    /// <summary>
    /// Represents a filter option that can be selected in the UI.
    /// </summary>
    public class FilterOption
    {
        public ProtoReference<DataFilter> Filter { get; }
        public string DisplayName { get; } = string.Empty;

        /// <summary>
        /// A null filter stands for the unfiltered option, which OnGoForward uses to choose its
        /// no-data message.
        /// </summary>
        public bool IsUnfiltered => Filter == null;

        public FilterOption(ProtoReference<DataFilter> filter, string displayName)
        {
            Filter = filter;
            DisplayName = displayName;
        }
    }

    /// <summary>
    /// Represents an extra column option with selection state for UI binding.
    /// </summary>
    public partial class ExtraColumnOption : ObservableObject
    {
        public IColumnVM Column { get; set; }
        [ObservableProperty]
        private bool isSelected;
        public string DisplayName { get; set; }
        public bool IsNumeric { get; set; }

        /// <summary>
        /// The display name is taken from the column header, and new options start unselected.
        /// </summary>
        public ExtraColumnOption(IColumnVM column)
        {
            Column = column;
            DisplayName = column.Header;
            IsSelected = false;
            // Determine if numeric by UnitType data type
            IsNumeric = column.UnitType.Descriptor.DataType is not (eDataType.String or eDataType.Text);
        }
    }
}
