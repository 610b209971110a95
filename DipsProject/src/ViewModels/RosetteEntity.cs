/*
 * Exposes a rosette plot of pole strikes: it bins the poles from the tracked poles provider using
 * the current rosette settings, turns the bins into leaves and derives the circle increment. A
 * change of the poles provider or of the settings runs the same full recompute,
 * RefreshPlotResults, which replaces the results and raises their change notifications. A change
 * of display options only raises a notification. The settings handler is attached in the
 * constructor and detached by Dispose.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsComputeFlow.Stereonet;
using DipsComputeFlow.Data;
using DipsData.FeatureAnalysis;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;

namespace DipsProject.ViewModels
{
    public partial class RosetteEntity : ObservableObject, IVisibilityObject, IDisposable
    {
        /// <summary>
        /// Replaced with a new list on every refresh rather than changed in place, so bindings see
        /// the update only through the LeafData notification.
        /// </summary>
        public List<RosetteLeafData> LeafData { get; private set; } = new List<RosetteLeafData>();
        public record RosetteLeafData(double CenterAngle, double Count);

        readonly DynamicValueTracker<IPolesProvider> polesDVT;
        readonly DynamicValueTracker<RosettePlotDisplayOptions> rosetteDisplayOptionsDVT;
        readonly SettableState<RosetteSettings> rosetteSettings;
        /// <summary>
        /// Rebuilt from the current settings on every read, with each angle passed in radians, so
        /// it reflects the latest settings value without being cached.
        /// </summary>
        RosettePlotSettings plotSettings => new RosettePlotSettings(
            new DipsData.BearingData.TrendPlunge(
                rosetteSettings.Value.SightLineOrientation.Trend.AngleRadians,
                rosetteSettings.Value.SightLineOrientation.Plunge.AngleRadians),
            rosetteSettings.Value.MinAngle.AngleRadians,
            rosetteSettings.Value.MaxAngle.AngleRadians,
            rosetteSettings.Value.StartBinStrike.AngleRadians,
            rosetteSettings.Value.NumBins);

        public RosetteEntity(
            DynamicValue<IPolesProvider> polesProviderDV,
            SettableState<RosetteSettings> rosetteSettings,
            DynamicValue<RosettePlotDisplayOptions> rosetteDisplayOptionsDV)
        {
            this.rosetteSettings = rosetteSettings;
            this.rosetteSettings.ValueChanged += OnRosetteSettingsChanged;

            // The callback is only registered at construction; a new poles provider
            // triggers a full recompute of the binned results.
            polesDVT = new DynamicValueTracker<IPolesProvider>(polesProviderDV, (polesProv) => { RefreshPlotResults(); }, delayFirstCall: true);
            // Display options don't take part in the binning, so a change only raises a
            // notification and never recomputes the results.
            rosetteDisplayOptionsDVT = new DynamicValueTracker<RosettePlotDisplayOptions>(rosetteDisplayOptionsDV, (_) => { OnPropertyChanged("PlotDisplayOptions"); }, delayFirstCall: true);

            // Runs after both trackers are built because RefreshPlotResults reads
            // polesDVT.ValueToTrack.
            RefreshPlotResults();
        }

        private void OnRosetteSettingsChanged(RosetteSettings settings)
        {
            RefreshPlotResults();
        }

        public RosettePlotResults PlotResults { get; private set; }
        public bool AutomaticScaling { get; private set; }
        private int _numPlanesPerCircleIncrement;
        public int NumPlanesPerCircleIncrement
        {
            get => _numPlanesPerCircleIncrement;
            private set
            {
                if (_numPlanesPerCircleIncrement != value)
                {
                    _numPlanesPerCircleIncrement = value;
                    OnPropertyChanged(nameof(NumPlanesPerCircleIncrement));
                }
            }
        }

        public string Name => "Rosette Plot";
        [ObservableProperty] private bool isVisible = true;

        /// <summary>
        /// Without automatic scaling the stored increment is used as is. Otherwise the largest bin
        /// count is truncated, 6 or 7 is raised to 8, anything below 4 is raised to 4, and the
        /// result is divided by 4 and rounded up. A max of 7.5 gives 7, then 8, then 2; a max of 2
        /// gives 4, then 1; a max of 13 gives ceil(3.25) = 4.
        /// </summary>
        static int GetEffectiveIncrement(
            int storedIncrement,
            bool isAutomaticScaling,
            double binnedStrikeFrequencyMax)
        {
            if (!isAutomaticScaling)
                return storedIncrement;

            int dynamicPlanesPerCircle = (int)binnedStrikeFrequencyMax;

            if (dynamicPlanesPerCircle < 8 && dynamicPlanesPerCircle > 5)
                dynamicPlanesPerCircle = 8; // 2nd case
            else if (dynamicPlanesPerCircle < 4)
                dynamicPlanesPerCircle = 4; // 3rd case

            return (int)Math.Ceiling(dynamicPlanesPerCircle / 4.0);
        }


        /// <summary>
        /// Bins the poles' apparent strikes with the current settings and publishes the results, the
        /// leaves (each bin's centre strike and count) and the circle increment to use.
        /// </summary>
        private void RefreshPlotResults()
        {
            RosetteSettings settings = rosetteSettings.Value;
            PlotResults = ComputeRosettePlot.GetRosettePlotResults(polesDVT.ValueToTrack, plotSettings, settings.IsWeighted);

            // The binning gives each bin's centre strike (RadialHistogramBinningStrategy.GetBinValue),
            // whatever the tuple's name says, so it is the leaf's centre as it is.
            LeafData = PlotResults.BinnedStrikeFrequencies
                .Select(bin => new RosetteLeafData(bin.BinStartStrike, bin.Frequency))
                .ToList();

            // CustomScaling turns automatic scaling off, so the stored increment is then used
            // unchanged.
            AutomaticScaling = !settings.CustomScaling;
            // The maximum is read only when there are bins, since it throws on an empty list.
            double max = PlotResults.BinnedStrikeFrequencies.Count > 0 ? PlotResults.BinnedStrikeFrequencyMax : 0;
            // With no bins the max is taken as 0, which under automatic scaling is lifted to 4 and
            // gives an increment of 1.
            NumPlanesPerCircleIncrement = GetEffectiveIncrement(settings.NumPlanesPerCircleIncrement, AutomaticScaling, max);

            // These three have plain private setters, so their notifications are raised here;
            // NumPlanesPerCircleIncrement raises its own, and only when its value changes.
            OnPropertyChanged(nameof(PlotResults));
            OnPropertyChanged(nameof(LeafData));
            OnPropertyChanged(nameof(AutomaticScaling));
        }

        public void Dispose()
        {
            rosetteSettings.ValueChanged -= OnRosetteSettingsChanged;
        }
    }
}
