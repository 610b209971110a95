using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsComputeFlow.Stereonet;
using LORRAVIA.CommonCode;
using System;
using System.Collections.ObjectModel;

namespace DipsProject.ViewModels.Legends;

public partial class RosettePropertiesLegendVM : ObservableObject, IDisposable
{
    #region Tracker Fields
    private readonly DynamicValueTracker<RosetteSettings> rosetteSettingsTracker;
    private readonly DynamicValueTracker<IPolesProvider> polesProviderTracker;
    private readonly DynamicValueTracker<bool> isWeightedTracker;
    private readonly DynamicValueTracker<RosettePlotResults> plotResultsTracker;
    private readonly DynamicValueTracker<int> numPlanesPerCircleIncrementTracker;
    #endregion

    #region Observable Property Fields

    private PropertyItemVM _plotData = new("Plot Data", "");
    private PropertyItemVM _viewFaceNormalTrend = new("View Face Normal Trend (°)", "");
    private PropertyItemVM _viewFaceNormalPlunge = new("View Face Normal Plunge (°)", "");
    private PropertyItemVM _minimumAngle = new("Minimum Angle (°)", "");
    private PropertyItemVM _maximumAngle = new("Maximum Angle (°)", "");
    private PropertyItemVM _binAngleSize = new("Bin Angle Size (°)", "");
    private PropertyItemVM _planesPerCircleIncrement = new("Planes Per Circle Increment", "");
    private PropertyItemVM _planesPlottedCount = new("Planes Plotted Count", "");
    #endregion

    public RosettePropertiesLegendVM(
        DynamicValue<RosetteSettings> rosetteSettings,
        DynamicValue<IPolesProvider> polesProvider,
        DynamicValue<bool> isWeighted,
        DynamicValue<RosettePlotResults> plotResults,
        DynamicValue<int> numPlanesPerCircleIncrement)
    {
        // The list order sets the display order of the property rows.
        this.PropertyVMs = [
            this._plotData,
            this._viewFaceNormalTrend,
            this._viewFaceNormalPlunge,
            this._minimumAngle,
            this._maximumAngle,
            this._binAngleSize,
            this._planesPerCircleIncrement,
            this._planesPlottedCount
        ];

        this.rosetteSettingsTracker = new(rosetteSettings, this.HandleRosetteSettingsChanged);
        this.polesProviderTracker = new(polesProvider, this.HandlePolesProviderChanged);
        this.isWeightedTracker = new(isWeighted, this.HandleIsWeightedChanged);
        this.plotResultsTracker = new(plotResults, this.HandlePlotResultsChanged);
        this.numPlanesPerCircleIncrementTracker = new(numPlanesPerCircleIncrement, this.HandleNumPlanesPerCircleIncrementChanged);

        // Initialize with current values
        this.HandleRosetteSettingsChanged(rosetteSettings.Value);
        this.HandlePolesProviderChanged(polesProvider.Value);
        this.HandleIsWeightedChanged(isWeighted.Value);
        this.HandlePlotResultsChanged(plotResults.Value);
        this.HandleNumPlanesPerCircleIncrementChanged(numPlanesPerCircleIncrement.Value);
    }

    public ObservableCollection<PropertyItemVM> PropertyVMs { get; }

    #region Tracker Event Handlers

    /// <summary>
    /// The planes plotted count depends on the poles provider, so a new provider refreshes that
    /// row.
    /// </summary>
    private void HandlePolesProviderChanged(IPolesProvider polesProvider)
    {
        this.UpdatePlanesPlottedCount(polesProvider);
    }

    #endregion

}
