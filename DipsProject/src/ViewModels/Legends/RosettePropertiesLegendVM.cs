/*
 * Shows eight labelled rows in the properties legend of a rose diagram, fed by five tracked
 * values. PropertyVMs lists the rows in display order. The trackers are created with
 * delayFirstCall, and each handler is then called directly with its current value, so every row is
 * filled during construction. Two sources write the planes-plotted row: new plot results format
 * their total quantity, while a new poles provider either sets it to "0" when there are no poles
 * or reformats the plot results the tracker holds.
 */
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
        // Built from the row fields, which field initializers have already created, so the list
        // and the handlers share the same instances.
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

        this.rosetteSettingsTracker = new(rosetteSettings, this.HandleRosetteSettingsChanged, delayFirstCall: true);
        this.polesProviderTracker = new(polesProvider, this.HandlePolesProviderChanged, delayFirstCall: true);
        this.isWeightedTracker = new(isWeighted, this.HandleIsWeightedChanged, delayFirstCall: true);
        this.plotResultsTracker = new(plotResults, this.HandlePlotResultsChanged, delayFirstCall: true);
        this.numPlanesPerCircleIncrementTracker = new(numPlanesPerCircleIncrement, this.HandleNumPlanesPerCircleIncrementChanged, delayFirstCall: true);

        // Initialize with current values
        this.HandleRosetteSettingsChanged(rosetteSettings.Value);
        // plotResultsTracker is assigned above, so UpdatePlanesPlottedCount can read its value
        // here.
        this.HandlePolesProviderChanged(polesProvider.Value);
        this.HandleIsWeightedChanged(isWeighted.Value);
        // Runs after the poles handler, so during construction the planes-plotted row ends with
        // the formatted plot total even when there are no poles.
        this.HandlePlotResultsChanged(plotResults.Value);
        this.HandleNumPlanesPerCircleIncrementChanged(numPlanesPerCircleIncrement.Value);
    }

    public ObservableCollection<PropertyItemVM> PropertyVMs { get; }

    #region Tracker Event Handlers

    private void HandlePolesProviderChanged(IPolesProvider polesProvider)
    {
        this.UpdatePlanesPlottedCount(polesProvider);
    }

    #endregion



    /// <summary>
    /// Angles are shown in degrees with one decimal; the bin size is the full strike circle over the
    /// number of bins, so 36 bins give 10.0.
    /// </summary>
    private void HandleRosetteSettingsChanged(RosetteSettings settings)
    {
        _viewFaceNormalTrend.PropertyValue = $"{settings.SightLineOrientation.Trend.Degrees:F1}";
        _viewFaceNormalPlunge.PropertyValue = $"{settings.SightLineOrientation.Plunge.Degrees:F1}";
        _minimumAngle.PropertyValue = $"{settings.MinAngle.Degrees:F1}";
        _maximumAngle.PropertyValue = $"{settings.MaxAngle.Degrees:F1}";
        // A bin count of zero or less leaves the row blank instead of dividing 360 by it.
        _binAngleSize.PropertyValue = settings.NumBins > 0 ? $"{360.0 / settings.NumBins:F1}" : string.Empty;
    }

    private void HandleIsWeightedChanged(bool isWeighted)
    {
        _plotData.PropertyValue = isWeighted ? "Weighted" : "Unweighted";
    }

    /// <summary>
    /// The binned total is the number of planes the rose diagram shows; weighted totals keep one
    /// decimal.
    /// </summary>
    private void HandlePlotResultsChanged(RosettePlotResults results)
    {
        double total = results.TotalQuantity;
        // Whole totals print with no decimals and others with one, so 12.0 shows as "12" and 12.46
        // as "12.5".
        _planesPlottedCount.PropertyValue = total == Math.Floor(total) ? $"{total:F0}" : $"{total:F1}";
    }

    private void HandleNumPlanesPerCircleIncrementChanged(int increment)
    {
        _planesPerCircleIncrement.PropertyValue = increment.ToString();
    }

    /// <summary>
    /// With no poles nothing is binned, whatever the last results held.
    /// </summary>
    private void UpdatePlanesPlottedCount(IPolesProvider polesProvider)
    {
        // A null provider counts as having no poles; Any stops at the first pole it finds.
        if (polesProvider is null || !polesProvider.GetAllPoles().Any())
            _planesPlottedCount.PropertyValue = "0";
        else
            HandlePlotResultsChanged(plotResultsTracker.ValueToTrack);
    }

    public void Dispose()
    {
        // The tracked values belong to the view and may feed other legends, so the trackers are
        // left as they are.
    }
}
