/*
 * Runs the last page of the automatic clustering wizard. It takes the clustering results from the
 * inputs page and lets the user pick a cluster option. It then redraws a stereonet with colored
 * poles, confidence cones, mean-set poles and a statistics table. Each redraw fetches the poles
 * again through the injected filter delegate and matches them by index to the selected option's
 * label array. The results view model calls back here for refreshes and visibility toggles. A
 * stored handler also redraws on selection changes, and Dispose detaches it. OnFinish checks the
 * selection and may ask for confirmation; GetClusterSets then builds one set per non-negative
 * label.
 */
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.PoleData;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SetStatistics = DipsData.FeatureAnalysis.SetStatistics;
using Cone = DipsData.FeatureAnalysis.Cone;

namespace DipsProject.AutomaticClusterAnalysis
{
    public class AutomaticClusterResultsPageVM : ObservableObject, IWizardPageBase, IWizardFinish, IDisposable
    {
        #region Private Members

        /// <summary>
        /// Returns the poles that pass a filter reference. It is called again on every redraw,
        /// finish check and set build, and labels are matched to its result by position.
        /// </summary>
        readonly Func<ProtoReference<DataFilter>, IEnumerable<Pole>> _getPoles;
        readonly AutomaticClusterInputsPageVM _inputsPageVM;
        readonly DynamicValue<eOrientationConvention> _reportingConventionDV;
        readonly System.ComponentModel.PropertyChangedEventHandler _selectedClusterOptionChangedHandler;
        readonly IDialogLauncher _dialogLauncher;
        /// <summary>
        /// When true, OnFinish asks the user before it completes, because the existing automatic
        /// cluster sets will be replaced.
        /// </summary>
        readonly bool _hasExistingClusterSets;

        #endregion

        #region Public Properties

        public string Description => "Review clustering analysis results";
        public string Header => "Cluster results";

        // Wizard navigation
        public bool CanBack { get; } = true;
        public bool CanCancel { get; } = true;
        public bool CanFinish { get; } = true;
        /// <summary>
        /// Next is disabled and hidden because this page ends the wizard through OnFinish.
        /// </summary>
        public bool CanNext { get; } = false;
        public bool ShowBack { get; } = true;
        public bool ShowCancel { get; } = true;
        public bool ShowFinish { get; } = true;
        public bool ShowNext { get; } = false;
        public object GoToPage { get; } = null;

        public AutomaticClusterResultsVM ResultsViewModel { get; }
        public AutomaticClusterStereonetVM StereonetViewModel { get; }
        /// <summary>
        /// Becomes true only after OnFinish passes every check, and stays false when finish is
        /// cancelled.
        /// </summary>
        public bool DidFinish { get; private set; } = false;

        #endregion

        #region Constructor

        public AutomaticClusterResultsPageVM(
            Stereonet2DDisplayOptions displayOptions,
            AutomaticClusterInputsPageVM inputsPageVM,
            Func<ProtoReference<DataFilter>, IEnumerable<Pole>> getPoles,
            DynamicValue<eOrientationConvention> reportingConventionDV,
            Color[] defaultClusterColors,
            IDialogLauncher dialogLauncher,
            bool hasExistingClusterSets,
            IStreamDefaultsProvider<Color[]> colorsDefaultsProvider)
        {
            _inputsPageVM = inputsPageVM;
            _getPoles = getPoles;
            _reportingConventionDV = reportingConventionDV;
            _dialogLauncher = dialogLauncher;
            _hasExistingClusterSets = hasExistingClusterSets;

            // The stereonet view model is built first because ResultsViewModel takes it as a
            // constructor argument.
            StereonetViewModel = new AutomaticClusterStereonetVM(displayOptions, reportingConventionDV, defaultClusterColors);

            // The callbacks are lambdas that reach back into this instance, so toggles in the
            // results view go straight to the stereonet flags.
            ResultsViewModel = new AutomaticClusterResultsVM(
                onVisualizationRefresh: () => RefreshVisualization(),
                onLegendVisibilityChanged: isVisible => HandleLegendVisibilityChanged(isVisible),
                onConfidenceConeVisibilityChanged: isVisible => HandleConfidenceConeVisibilityChanged(isVisible),
                onMeanSetVisibilityChanged: isVisible => HandleMeanSetVisibilityChanged(isVisible),
                stereonetVM: StereonetViewModel,
                colorsDefaultsProvider: colorsDefaultsProvider);

            // Store handler for cleanup
            _selectedClusterOptionChangedHandler = (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
            {
                // Only a change to the selected option triggers a redraw; other property
                // notifications from the results view model are ignored.
                if (e.PropertyName == nameof(AutomaticClusterResultsVM.SelectedClusterOption))
                {
                    UpdateResultVisualization();
                }
            };
            
            // The same delegate instance is kept in a field so that Dispose can remove it; a new
            // lambda would not match the subscription.
            ResultsViewModel.PropertyChanged += _selectedClusterOptionChangedHandler;
        }

        #endregion

        #region Page Lifecycle

        public void OnPageNavigatedTo()
        {
            // With no results on the inputs page, nothing is updated and the stereonet keeps
            // whatever it showed before.
            if (_inputsPageVM.ClusteringResults != null)
            {
                // UpdateResults runs before the redraw, so the redraw reads whatever selection the
                // new results leave.
                ResultsViewModel.UpdateResults(_inputsPageVM.ClusteringResults);
                UpdateResultVisualization();
            }
        }

        /// <summary>
        /// Passed to the results view model as its refresh callback; it redraws with the current
        /// selection.
        /// </summary>
        private void RefreshVisualization()
        {
            UpdateResultVisualization();
        }

        private void HandleLegendVisibilityChanged(bool isVisible)
        {
            StereonetViewModel.IsLegendVisible = isVisible;
        }

        private void HandleConfidenceConeVisibilityChanged(bool isVisible)
        {
            StereonetViewModel.IsConfidenceConeVisible = isVisible;
        }

        private void HandleMeanSetVisibilityChanged(bool isVisible)
        {
            StereonetViewModel.IsMeanSetVisible = isVisible;
        }

        #endregion

        #region Visualization

        /// <summary>
        /// Has three outcomes. No poles clears the stereonet. A missing label array, or one whose
        /// length differs from the pole count, plots plain poles. For example, 120 poles with a
        /// 118-entry label array fall back to UpdateWithPoles. Otherwise the clustered view is
        /// drawn. A null filter option passes a null filter reference to the delegate.
        /// </summary>
        private void UpdateResultVisualization()
        {
            var poles = _getPoles(_inputsPageVM.InputsViewModel.SelectedFilterOption?.Filter).Cast<Pole>().ToList();
            
            if (poles.Count > 0)
            {
                var selectedCluster = ResultsViewModel.SelectedClusterOption;
                
                if (selectedCluster?.ClusterLabels != null && selectedCluster.ClusterLabels.Length == poles.Count)
                {
                    var confidenceCones = CalculateConfidenceCones(poles, selectedCluster.ClusterLabels);
                    
                    var meanSetPoles = CalculateMeanSetPoles(poles, selectedCluster.ClusterLabels);
                    
                    // This step fills the statistics table and pushes mean-set info to the
                    // stereonet before the clustered update below runs.
                    CalculateClusterStatistics(poles, selectedCluster.ClusterLabels);
                    
                    StereonetViewModel.UpdateWithClusteredPolesConesAndMeans(poles, selectedCluster.ClusterLabels, confidenceCones, meanSetPoles);
                }
                else
                {
                    StereonetViewModel.UpdateWithPoles(poles);
                }
            }
            else
            {
                StereonetViewModel.Clear();
            }
        }

        /// <summary>
        /// Gets poles for a cluster with proper orientation applied (same as set creation logic).
        /// </summary>
        private IList<Pole> GetOrientedPolesForCluster(List<Pole> polesInCluster)
        {
            // A cluster of fewer than two poles is returned as is, without building a
            // ClusterWindow and Set.
            if (polesInCluster.Count < 2)
            {
                return polesInCluster;
            }

            var clusterWindow = new DipsData.FeatureAnalysis.ClusterWindow(polesInCluster);
            var set = new Set(clusterWindow);
            // ComputePolesInside writes into the out list the oriented versions of the poles that
            // were used to build the window.
            set.ComputePolesInside(polesInCluster, out var orientedPoles);
            return orientedPoles;
        }

        /// <summary>
        /// Builds at most one cone per non-negative label, in ascending label order. Negative
        /// labels are excluded. A cluster yields a cone only if it has at least two poles and both
        /// its mean plane and its confidence angle exist. So the list can be shorter than the
        /// number of clusters, and each cone keeps the zero-based label.
        /// </summary>
        private List<ClusterCone> CalculateConfidenceCones(List<Pole> poles, int[] clusterLabels)
        {
            var settings = _inputsPageVM.InputsViewModel.GetModel();
            var coneDictionary = new List<ClusterCone>();
            
            // Group poles by cluster
            var uniqueClusterIds = clusterLabels.Distinct().Where(c => c >= 0).OrderBy(c => c);
            
            foreach (var clusterID in uniqueClusterIds)
            {
                // The index-based Where pairs each pole with the label at the same position, so
                // the two sequences must stay in the same order.
                var polesInCluster = poles.Where((pole, index) => clusterLabels[index] == clusterID).ToList();
                
                if (polesInCluster.Count >= 2) // Need at least 2 poles for mean calculations
                {
                    // Apply proper orientation (same as set creation)
                    var orientedPolesInCluster = GetOrientedPolesForCluster(polesInCluster);
                    
                    // Compute mean pole plane using SetStatistics
                    var meanPolePlaneMaybe = SetStatistics.ComputeMeanPolePlane(orientedPolesInCluster, settings.IsWeighted);
                    
                    if (meanPolePlaneMaybe.HasValue)
                    {
                        var meanPolePlane = meanPolePlaneMaybe.Value;
                        
                        // Compute confidence angle using SetStatistics
                        var confidenceAngleMaybe = SetStatistics.ComputeConfidenceAngle(
                            orientedPolesInCluster, 
                            settings.ConfidenceInterval, 
                            settings.IsWeighted);
                        
                        if (confidenceAngleMaybe.HasValue)
                        {
                            var confidenceAngle = confidenceAngleMaybe.Value;
                            
                            // Create Cone model and convert to ClusterCone for visualization
                            var cone = new Cone(meanPolePlane, confidenceAngle);
                            coneDictionary.Add(new ClusterCone(cone, clusterID));
                        }
                    }
                }
            }
            
            return coneDictionary;
        }

        /// <summary>
        /// Rebuilds the statistics table in ascending label order. A one-pole cluster gets a row
        /// from its own trend and plunge, with FisherK and ConfidenceLimit set to 0, and no
        /// mean-set entry. Larger clusters get a row and a mean-set entry only when a mean plane
        /// exists; a missing Fisher k or confidence angle becomes 0. IDs are label plus one, so
        /// label 0 appears as cluster 1.
        /// </summary>
        private void CalculateClusterStatistics(List<Pole> poles, int[] clusterLabels)
        {
            var settings = _inputsPageVM.InputsViewModel.GetModel();
            var statistics = new List<ClusterStatistics>();
            var meanSetInfo = new Dictionary<int, MeanSetInfo>();
            
            // Group poles by cluster
            var uniqueClusterIds = clusterLabels.Distinct().Where(c => c >= 0).OrderBy(c => c).ToList();
            
            foreach (var clusterID in uniqueClusterIds)
            {
                var polesInCluster = poles.Where((pole, index) => clusterLabels[index] == clusterID).ToList();
                
                if (polesInCluster.Count == 1)
                {
                    // Single pole case - just use the pole itself
                    var pole = polesInCluster[0];
                    // The single pole is converted from trend and plunge into dip and dip
                    // direction, as the mean pole is in the branch below.
                    var (meanDip, meanDipDirection) = SphericalConverter.ConvertFromTrendPlunge(
                        new DipsData.BearingData.TrendPlunge(pole.Trend, pole.Plunge), 
                        eOrientationConvention.DipDipDirectionOrientation);
                    
                    var stat = new ClusterStatistics
                    {
                        ClusterID = clusterID + 1,
                        Count = 1,
                        FisherK = 0,
                        MeanDip = meanDip,
                        MeanDipDirection = meanDipDirection,
                        ConfidenceLimit = 0
                    };
                    
                    statistics.Add(stat);
                }
                else if (polesInCluster.Count >= 2)
                {
                    // Multiple poles - calculate statistics
                    var orientedPolesInCluster = GetOrientedPolesForCluster(polesInCluster);
                    
                    // Calculate Fisher k
                    var fisherK = SetStatistics.ComputeFisherK(orientedPolesInCluster, settings.IsWeighted);
                    
                    // Calculate mean pole plane (mean set) using SetStatistics
                    var meanPolePlaneMaybe = SetStatistics.ComputeMeanPolePlane(orientedPolesInCluster, settings.IsWeighted);
                    
                    // Calculate confidence angle using SetStatistics
                    var confidenceAngleMaybe = SetStatistics.ComputeConfidenceAngle(
                        orientedPolesInCluster, 
                        settings.ConfidenceInterval, 
                        settings.IsWeighted);
                    
                    if (meanPolePlaneMaybe.HasValue)
                    {
                        var meanPolePlane = meanPolePlaneMaybe.Value;
                        // The mean pole's trend and plunge are turned into the dip and dip
                        // direction shown in the table and stored in the mean-set info.
                        var (meanDip, meanDipDirection) = SphericalConverter.ConvertFromTrendPlunge(
                            new DipsData.BearingData.TrendPlunge(meanPolePlane.Trend, meanPolePlane.Plunge), 
                            eOrientationConvention.DipDipDirectionOrientation);
                        
                        // The confidence angle is converted from radians to degrees; for example,
                        // 0.1 rad becomes about 5.73.
                        var stat = new ClusterStatistics
                        {
                            ClusterID = clusterID + 1, // 1-based for display
                            Count = polesInCluster.Count,
                            FisherK = fisherK.HasValue ? fisherK.Value : 0,
                            MeanDip = meanDip,
                            MeanDipDirection = meanDipDirection,
                            ConfidenceLimit = confidenceAngleMaybe.HasValue ? confidenceAngleMaybe.Value * 180.0 / Math.PI : 0
                        };
                        
                        statistics.Add(stat);
                        
                        // Store mean set info for visualization
                        meanSetInfo[clusterID + 1] = new MeanSetInfo(clusterID + 1, meanDip, meanDipDirection);
                    }
                }
            }
            
            // Update results view model
            ResultsViewModel.ClusterStatisticsTable.Clear();
            // The table is cleared and refilled, so rows from a previous selection never remain.
            foreach (var stat in statistics)
            {
                ResultsViewModel.ClusterStatisticsTable.Add(stat);
            }
            
            // Update stereonet with mean set information
            StereonetViewModel.UpdateMeanSetInfo(meanSetInfo);
        }

        /// <summary>
        /// Builds one colored mean pole for each cluster with at least two poles and a computable
        /// mean plane. The color comes from the stereonet's lookup for the zero-based label, so it
        /// matches that cluster's plotted poles.
        /// </summary>
        private List<ColoredPole> CalculateMeanSetPoles(List<Pole> poles, int[] clusterLabels)
        {
            var settings = _inputsPageVM.InputsViewModel.GetModel();
            var meanSetPoles = new List<ColoredPole>();
            
            // Group poles by cluster
            var uniqueClusterIds = clusterLabels.Distinct().Where(c => c >= 0).OrderBy(c => c).ToList();
            
            foreach (var clusterID in uniqueClusterIds)
            {
                var polesInCluster = poles.Where((pole, index) => clusterLabels[index] == clusterID).ToList();
                
                if (polesInCluster.Count >= 2) // Need at least 2 poles for mean calculations
                {
                    // Apply proper orientation (same as set creation)
                    var orientedPolesInCluster = GetOrientedPolesForCluster(polesInCluster);
                    
                    // Compute mean pole plane using SetStatistics
                    var meanPolePlaneMaybe = SetStatistics.ComputeMeanPolePlane(orientedPolesInCluster, settings.IsWeighted);
                    
                    if (meanPolePlaneMaybe.HasValue)
                    {
                        var meanPolePlane = meanPolePlaneMaybe.Value;
                        
                        var clusterColor = StereonetViewModel.GetClusterColor(clusterID);
                        
                        // Create Pole model and convert to ColoredPole for visualization
                        var meanPole = new Pole(meanPolePlane, 1, 1, Maybe<Vector3D>.None, Maybe<double>.None);
                        var coloredMeanPole = new ColoredPole(meanPole, clusterColor, clusterID);
                        meanSetPoles.Add(coloredMeanPole);
                    }
                }
            }
            
            return meanSetPoles;
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Detaches the selection handler so that the results view model no longer calls into this
        /// page.
        /// </summary>
        public void Dispose()
        {
            if (ResultsViewModel != null)
            {
                ResultsViewModel.PropertyChanged -= _selectedClusterOptionChangedHandler;
            }
        }

        #endregion

        #region IWizardFinish Implementation

        /// <summary>
        /// Cancels the finish when no option or label array is selected, when the filter yields no
        /// poles, or when the user declines replacing existing sets. In each case DidFinish is left
        /// unchanged. Label count against pole count is not compared here; GetClusterSets returns
        /// an empty sequence in that case.
        /// </summary>
        public void OnFinish(System.ComponentModel.CancelEventArgs e)
        {
            // Check if user selected a cluster option
            var selectedCluster = ResultsViewModel.SelectedClusterOption;
            if (selectedCluster == null || selectedCluster.ClusterLabels == null)
            {
                // No cluster option selected, cancel the finish operation
                e.Cancel = true;
                return;
            }

            // Check if we have poles to work with
            var poles = _getPoles(_inputsPageVM.InputsViewModel.SelectedFilterOption?.Filter).Cast<Pole>().ToList();
            if (poles.Count == 0)
            {
                // No poles available, cancel the finish operation
                e.Cancel = true;
                return;
            }

            // Check if confirmation is needed for existing cluster sets
            if (_hasExistingClusterSets)
            {
                if (!ShowExistingClusterSetsConfirmation())
                {
                    // User cancelled, stay on this page
                    e.Cancel = true;
                    return;
                }
            }

            // Mark that finish was allowed - the wizard host will get cluster sets separately
            DidFinish = true;
        }

        /// <summary>
        /// Shows confirmation dialog when existing automatic cluster sets will be deleted.
        /// </summary>
        /// <returns>True if user confirms deletion, false if cancelled</returns>
        bool ShowExistingClusterSetsConfirmation()
        {
            // The final argument and the out flag are passed straight to the dialog launcher, and
            // both feed the result check below.
            var result = _dialogLauncher.ShowYesNoMessageBox(
                "Replace Existing Automatic Cluster Sets",
                "Existing automatic cluster sets will be deleted and replaced with the new sets. Do you want to continue?",
                out var dialogFlag,
                false);

            // Continues only when the dialog returned true and the out flag is false.
            return result && !dialogFlag;
        }

        /// <summary>
        /// Creates and returns the cluster sets from the finishing results.
        /// </summary>
        /// <returns>New SetEntityInfo objects for clustered poles, or empty collection if nothing is selected</returns>
        public IEnumerable<SetEntityInfo> GetClusterSets()
        {
            // The checks in OnFinish are repeated here, plus the label-length match, because this
            // method can be called on its own; poles and settings are read again at call time.
            var selectedCluster = ResultsViewModel.SelectedClusterOption;
            if (selectedCluster == null || selectedCluster.ClusterLabels == null)
            {
                return Enumerable.Empty<SetEntityInfo>();
            }

            var poles = _getPoles(_inputsPageVM.InputsViewModel.SelectedFilterOption?.Filter).Cast<Pole>().ToList();
            if (poles.Count == 0)
            {
                return Enumerable.Empty<SetEntityInfo>();
            }

            var clusterLabels = selectedCluster.ClusterLabels;
            if (clusterLabels.Length != poles.Count)
            {
                return Enumerable.Empty<SetEntityInfo>();
            }
            var settings = _inputsPageVM.InputsViewModel.GetModel();
            
            return CreateClusterSets(poles, clusterLabels, settings);
        }

        /// <summary>
        /// Creates ClusterSet objects from clustered poles.
        /// </summary>
        /// <param name="poles">The input poles that were clustered</param>
        /// <param name="clusterLabels">Cluster labels for each pole</param>
        /// <param name="settings">Clustering settings used</param>
        /// <returns>SetEntityInfo objects to be added to the session</returns>
        private IEnumerable<SetEntityInfo> CreateClusterSets(List<Pole> poles, int[] clusterLabels, AutomaticClusterAnalysisSettings settings)
        {
            // Produces one set per non-negative label, in ascending order. Negative labels get no
            // set.
            var clusterSets = new List<SetEntityInfo>();
            var filterProtoRef = _inputsPageVM.InputsViewModel.SelectedFilterOption?.Filter;
            // The extra column headers are read once and shared by every cluster window built
            // below.
            var usedFullHeaders = _inputsPageVM.InputsViewModel.GetSelectedExtraColumnHeaders().ToList();

            // Group poles by cluster (ignore noise points with label -1)
            var uniqueClusterIds = clusterLabels.Distinct().Where(c => c >= 0).OrderBy(c => c).ToList();

            foreach (var clusterID in uniqueClusterIds)
            {
                var polesInCluster = poles.Where((pole, index) => clusterLabels[index] == clusterID).ToList();
                if (polesInCluster.Count == 0)
                    continue;

                 // Get the same color that's used in the stereonet visualization
                 var clusterColor = StereonetViewModel.GetClusterColor(clusterID);
                 // The name is label plus one, so label 2 becomes "Set 3". It serves as the ID of
                 // both the set and its cluster window.
                 var setName = $"Set {clusterID + 1}";
                 
                 // Create cluster window
                 var clusterWindow = new DipsData.FeatureAnalysis.ClusterWindow(polesInCluster);
                 
                 // Create cluster window using DipsAPI
                 var clusterSetWindow = new DipsAPI.ClusterWindow
                 {
                     ID = setName,
                     ClusterID = clusterID,
                     ClusterLabels = clusterLabels.ToList(),
                     ClusterSettings = settings,
                     ClusterFilter = filterProtoRef,
                     UsedColumnHeaders = usedFullHeaders,
                     ClusterBearings = polesInCluster.Select(p => new DipsAPI.TrendPlunge 
                     { 
                         Trend = DipsAPI.CoreTypes.AngleData.FromRadians(p.GetPoleBearing().Trend),
                         Plunge = DipsAPI.CoreTypes.AngleData.FromRadians(p.GetPoleBearing().Plunge)
                     }).ToList(),
                     ClusterCenter = new DipsAPI.TrendPlunge 
                     { 
                         Trend = DipsAPI.CoreTypes.AngleData.FromRadians(clusterWindow.GetClusterCenter().Trend),
                         Plunge = DipsAPI.CoreTypes.AngleData.FromRadians(clusterWindow.GetClusterCenter().Plunge)
                     },
                     IsWrappedCluster = clusterWindow.IsWrapped()
                 };
                 
                 // Create set entity info
                 var setEntityInfo = new SetEntityInfo
                 {
                     ID = setName,
                     Color = clusterColor,
                     SetWindowEntityInfo = new SetWindowEntityInfo
                     {
                         Color = clusterColor,
                         SetWindowType = DipsAPI.eSetWindowType.Cluster,
                         ClusterSetWindow = clusterSetWindow,
                         StatisticsSettings = new DipsAPI.SetStatisticsSettings
                         {
                             OneStdDev = true,
                             TwoStdDev = true,
                             ThreeStdDev = true,
                             UseCustomInterval = false,
                             CustomInterval = 0.95
                         }
                     }
                 };
                 
                 clusterSets.Add(setEntityInfo);
            }
            
            return clusterSets;
        }

        #endregion
    }
}
