/*
 * Turns a contour entity's live properties into legend content: a list of labelled property rows
 * and a list of colored value ranges. Each relevant entity property is wrapped in a DynamicValue
 * that re-reads it through a getter. Trackers call handlers when those values change. Type and
 * settings changes rewrite the property texts and their visibility, and result and option changes
 * rebuild the range list. The constructor runs all four update methods once so the legend starts
 * filled from the entity's current state, and ContourLevelItemVM carries one range with its
 * bounds, its color and a hex form of that color.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using IxroLia;
using DipsData.BinningStrategy;
using LORRAVIA.CommonCode;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DipsProject.ViewModels.Legends;
/// <summary>
/// Represents one density concentration range with its color
/// </summary>
public class ContourLevelItemVM
{
    public ContourLevelItemVM(string range, Color color, double minValue = 0, double maxValue = 0)
    {
        Range = range;
        Color = color;
        MinValue = minValue;
        MaxValue = maxValue;
        // The hex text is in ARGB order with two uppercase hex digits per channel, so an opaque
        // color with R 0, G 128 and B 255 gives "#FF0080FF".
        ColorHex = $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
    }

    public string Range { get; }
    public Color Color { get; }
    public string ColorHex { get; }
    /// <summary>
    /// MinValue and MaxValue default to 0; the open-ended boundary entries built in
    /// GenerateLegendRanges put double.MinValue or double.MaxValue here instead.
    /// </summary>
    public double MinValue { get; }
    public double MaxValue { get; }
}

/// <summary>
/// View model for the contour legend, providing data and properties for display
/// </summary>
public partial class ContourLegendVM : ObservableObject, IDisposable
{
    #region Fields

    /// <summary>
    /// Kept so UpdateValueColumnHeader can read SelectedColumn, which has no DynamicValue of its
    /// own.
    /// </summary>
    private readonly ContourEntity _contourEntity;
    private readonly DynamicValue<eContourType> _contourType;
    private readonly DynamicValue<string> _contourTypeName;
    private readonly DynamicValue<double> _maxDensity;
    /// <summary>
    /// No tracker watches this value; HandleMaxDensityChanged reads it at the moment of a change to
    /// choose between plain and percentage formatting.
    /// </summary>
    private readonly DynamicValue<bool> _isQuantitative;
    /// <summary>
    /// No tracker watches this value either; the level values are read only when the range list is
    /// rebuilt after an options or results change.
    /// </summary>
    private readonly DynamicValue<ContourLevels> _contourLevels;
    private readonly DynamicValue<ContourOptions> _contourOptions;
    private readonly DynamicValue<(IEnumerable<(int bin, double density)> densityResults, ISphericalBinningStrategy<int> binningStrategy)> _contourResults;
    private readonly DynamicValue<VectorDensityContourSettings> _poleVectorDensitySettings;
    private readonly DynamicValue<VectorDensityContourSettings> _intersectionVectorDensitySettings;
    private readonly DynamicValue<QuantitativeContourSettings> _quantitativeContourSettings;

    private readonly DynamicValueTracker<eContourType> _contourTypeTracker;
    private readonly DynamicValueTracker<string> _contourTypeNameTracker;
    private readonly DynamicValueTracker<double> _maxDensityTracker;
    private readonly DynamicValueTracker<ContourOptions> _contourOptionsTracker;
    private readonly DynamicValueTracker<(IEnumerable<(int bin, double density)>, ISphericalBinningStrategy<int>)> _contourResultsTracker;
    private readonly DynamicValueTracker<VectorDensityContourSettings> _poleVectorDensitySettingsTracker;
    private readonly DynamicValueTracker<VectorDensityContourSettings> _intersectionVectorDensitySettingsTracker;
    private readonly DynamicValueTracker<QuantitativeContourSettings> _quantitativeContourSettingsTracker;

    /// <summary>
    /// Each row starts with an empty value that the handlers and update methods fill in. These same
    /// instances are put into PropertyVMs, so setting a value or IsVisible here changes the row in
    /// that collection.
    /// </summary>
    private PropertyItemVM _contourTypeProperty = new PropertyItemVM("Contour Data", "");
    private PropertyItemVM _maxDensityProperty = new PropertyItemVM("Maximum Density", "");
    private PropertyItemVM _contourDistributionProperty = new PropertyItemVM("Contour Distribution", "");
    private PropertyItemVM _countingCircleSizeProperty = new PropertyItemVM("Counting Circle Size", "");
    private PropertyItemVM _quantitativeMethodProperty = new PropertyItemVM("Method", "");
    private PropertyItemVM _quantitativeLocalAngleProperty = new PropertyItemVM("Local Cone Angle", "");
    private PropertyItemVM _quantitativeDataColumnProperty = new PropertyItemVM("Data Column", "");

    #endregion

    #region Data Properties

    /// <summary>
    /// Collection of property names and values for display
    /// </summary>
    public ObservableCollection<PropertyItemVM> PropertyVMs { get; }

    /// <summary>
    /// Collection of density concentration percentages for the contour.
    /// </summary>
    public ObservableCollection<ContourLevelItemVM> DensityConcentrations { get; } = new();

    /// <summary>
    /// Header for the value column in the legend
    /// </summary>
    [ObservableProperty]
    private string valueColumnHeader = "Density Concentration";

    #endregion

    #region Constructor

    /// <summary>
    /// Creates a new instance of ContourLegendVM for the given contour entity.
    /// </summary>
    /// <param name="contourEntity"></param>
    public ContourLegendVM(ContourEntity contourEntity)
    {
        _contourEntity = contourEntity;
        // Each getter is evaluated against the entity when the named property is reported as
        // changed.
        _contourType = DynamicValue.DynamicValueFromINotifyProperty<eContourType>(
            contourEntity,
            nameof(ContourEntity.ContourType),
            () => contourEntity.ContourType);
        // Falls back to "Unknown" when no contour type is selected.
        _contourTypeName = DynamicValue.DynamicValueFromINotifyProperty<string>(
            contourEntity,
            nameof(ContourEntity.SelectedContourType),
            () => contourEntity.SelectedContourType?.DisplayName ?? "Unknown");
        _contourLevels = DynamicValue.DynamicValueFromINotifyProperty<ContourLevels>(
            contourEntity,
            nameof(ContourEntity.ContourLevels),
            () => contourEntity.ContourLevels);
        _contourOptions = DynamicValue.DynamicValueFromINotifyProperty<ContourOptions>(
            contourEntity,
            nameof(ContourEntity.ActiveContourOptions),
            () => contourEntity.ActiveContourOptions);
        _contourResults = DynamicValue.DynamicValueFromINotifyProperty<(IEnumerable<(int bin, double density)> densityResults, ISphericalBinningStrategy<int> binningStrategy)>(
            contourEntity,
            nameof(ContourEntity.ContourResults), () => contourEntity.ContourResults);
        // Listens to the same ContourResults notification as _contourResults but reduces it to the
        // largest density, or 0 when there are no bins; for densities 0.02 and 0.15 it yields
        // 0.15.
        _maxDensity = DynamicValue.DynamicValueFromINotifyProperty<double>(
            contourEntity,
            nameof(ContourEntity.ContourResults),
            () =>
            {
                if (contourEntity.ContourResults.Item1.Any())
                    return contourEntity.ContourResults.Item1.Max(x => x.Item2);
                return 0;
            });
        _isQuantitative = DynamicValue.DynamicValueFromINotifyProperty<bool>(
            contourEntity,
            nameof(ContourEntity.IsQuantitative),
            () => contourEntity.IsQuantitative);
        _poleVectorDensitySettings = DynamicValue.DynamicValueFromINotifyProperty<VectorDensityContourSettings>(
            contourEntity,
            nameof(ContourEntity.PoleVectorDensityContourSettings),
            () => contourEntity.PoleVectorDensityContourSettings);
        _intersectionVectorDensitySettings = DynamicValue.DynamicValueFromINotifyProperty<VectorDensityContourSettings>(
            contourEntity,
            nameof(ContourEntity.IntersectionVectorDensityContourSettings),
            () => contourEntity.IntersectionVectorDensityContourSettings);
        _quantitativeContourSettings = DynamicValue.DynamicValueFromINotifyProperty<QuantitativeContourSettings>(
            contourEntity,
            nameof(ContourEntity.QuantitativeContourSettings),
            () => contourEntity.QuantitativeContourSettings);

        _contourTypeTracker = new DynamicValueTracker<eContourType>(
            _contourType,
            HandleContourTypeChanged);
        _contourTypeNameTracker = new DynamicValueTracker<string>(
            _contourTypeName,
            HandleContourTypeNameChanged);
        _maxDensityTracker = new DynamicValueTracker<double>(
            _maxDensity,
            HandleMaxDensityChanged);
        _contourOptionsTracker = new DynamicValueTracker<ContourOptions>(
            _contourOptions,
            HandleContourOptionsChanged);
        _contourResultsTracker = new DynamicValueTracker<(IEnumerable<(int bin, double density)>, ISphericalBinningStrategy<int>)>(
            _contourResults,
            HandleContourResultsChanged);
        // Both vector density trackers and the quantitative tracker share the generic
        // HandleSettingsChanged, since a change in any of them can alter the computed rows and the
        // header.
        _poleVectorDensitySettingsTracker = new DynamicValueTracker<VectorDensityContourSettings>(
            _poleVectorDensitySettings,
            HandleSettingsChanged);
        _intersectionVectorDensitySettingsTracker = new DynamicValueTracker<VectorDensityContourSettings>(
            _intersectionVectorDensitySettings,
            HandleSettingsChanged);
        _quantitativeContourSettingsTracker = new DynamicValueTracker<QuantitativeContourSettings>(
            _quantitativeContourSettings,
            HandleSettingsChanged);

        // All seven rows are in PropertyVMs for every contour type, in this order, and are shown
        // or hidden only through IsVisible.
        PropertyVMs = new ObservableCollection<PropertyItemVM>
        {
            _contourTypeProperty,
            _maxDensityProperty,
            _contourDistributionProperty,
            _countingCircleSizeProperty,
            _quantitativeMethodProperty,
            _quantitativeLocalAngleProperty,
            _quantitativeDataColumnProperty,
        };

        // Fills visibility, computed values, the range list and the header from the entity's
        // current state.
        UpdatePropertiesVisibility();
        UpdateComputedPropertyValues();
        UpdateDensityConcentrations();
        UpdateValueColumnHeader();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// A type change affects which rows apply, their computed texts and the header, so all three
    /// are refreshed; the range list is left alone because it depends on options and results.
    /// </summary>
    private void HandleContourTypeChanged(eContourType newValue)
    {
        UpdatePropertiesVisibility();
        UpdateComputedPropertyValues();
        UpdateValueColumnHeader();
    }

    private void HandleContourTypeNameChanged(string newValue)
    {
        _contourTypeProperty.PropertyValue = newValue;
    }
    /// <summary>
    /// Quantitative densities are shown as plain numbers with two decimals; otherwise the value is
    /// treated as a fraction, so 0.1534 is shown as "15.34%".
    /// </summary>
    private void HandleMaxDensityChanged(double newValue)
    {
        if (_isQuantitative.Value)
        {
            _maxDensityProperty.PropertyValue = $"{newValue:F2}";
        }
        else
        {
            newValue *= 100; // Convert to percentage
            _maxDensityProperty.PropertyValue = $"{newValue:F2}%";
        }
    }

    /// <summary>
    /// The new value is ignored; every computed row is rebuilt from the current values of all three
    /// settings.
    /// </summary>
    private void HandleSettingsChanged<T>(T newValue)
    {
        UpdateComputedPropertyValues();
        UpdateValueColumnHeader();
    }

    /// <summary>
    /// For quantitative contours the header is the selected column's header text, or empty when no
    /// column is selected; every other type uses the fixed density caption.
    /// </summary>
    private void UpdateValueColumnHeader()
    {
        if (_contourType.Value == eContourType.QuantitativeContour)
        {
            var columnName = _contourEntity.SelectedColumn?.Header ?? string.Empty;
            ValueColumnHeader = columnName;
            return;
        }

        ValueColumnHeader = "Density Concentration";
    }

    /// <summary>
    /// The getters return empty text or 0 for types they do not cover, so those rows then read ""
    /// or "0.0%" or "0.0°"; for the vector density and quantitative types,
    /// UpdatePropertiesVisibility hides the rows that do not apply.
    /// </summary>
    private void UpdateComputedPropertyValues()
    {
        var contourType = _contourType.Value;

        _contourDistributionProperty.PropertyValue = GetContourDistribution(contourType, _poleVectorDensitySettings.Value, _intersectionVectorDensitySettings.Value);
        _countingCircleSizeProperty.PropertyValue = $"{GetCountingCircleSize(contourType, _poleVectorDensitySettings.Value, _intersectionVectorDensitySettings.Value):F1}%";
        _quantitativeMethodProperty.PropertyValue = GetQuantitativeMethod(contourType, _quantitativeContourSettings.Value);
        _quantitativeLocalAngleProperty.PropertyValue = $"{GetQuantitativeLocalAngle(contourType, _quantitativeContourSettings.Value):F1}°";
        _quantitativeDataColumnProperty.PropertyValue = GetQuantitativeDataColumn(contourType, _quantitativeContourSettings.Value);
    }

    private void HandleContourOptionsChanged(ContourOptions newOptions)
    {
        UpdateDensityConcentrations();
    }

    private void HandleContourResultsChanged((IEnumerable<(int bin, double density)>, ISphericalBinningStrategy<int>) newResults)
    {
        UpdateDensityConcentrations();
    }

    /// <summary>
    /// Results count as valid only if at least one bin has a positive density; otherwise the
    /// maximum density row is hidden and the range list stays empty. The collection is cleared and
    /// refilled rather than patched, so observers see a reset followed by one add per range.
    /// </summary>
    private void UpdateDensityConcentrations()
    {
        // The results sequence is materialized once so the checks and GenerateLegendRanges work on
        // the same list without enumerating the source again.
        var binResultsList = _contourResults.Value.Item1.ToList();
        bool hasValidResults = binResultsList.Any() && binResultsList.Any(x => x.density > 0);

        _maxDensityProperty.IsVisible = hasValidResults;

        DensityConcentrations.Clear();

        if (!hasValidResults)
            return;

        var legendRanges = GenerateLegendRanges(binResultsList);
        foreach (var range in legendRanges)
        {
            DensityConcentrations.Add(range);
        }
    }

    /// <summary>
    /// Builds one entry per pair of neighbouring level values, colored by the interpolator at the
    /// lower bound. For example, levels 0.5, 1 and 2 with an upper bound of 3 gain the value 3 and
    /// yield "0.50 - 1.00", "1.00 - 2.00" and "2.00 - 3.00"; with fewer than two values no entry is
    /// made.
    /// </summary>
    private List<ContourLevelItemVM> GenerateLegendRanges(List<(int bin, double density)> binResultsList)
    {
        var legendRanges = new List<ContourLevelItemVM>();

        // The only caller passes lists that hold a positive density, so the list is not empty here
        // and Max returns a value.
        if (binResultsList.Select(x => x.density).ToList().Max() == 0)
            return legendRanges;

        ContourOptions contourOptions = _contourOptions.Value;
        bool hasCustomRange = contourOptions.CustomRange.ApplyCustomRange;

        var contourLevels = _contourLevels.Value;
        // Range colors come from an interpolator built from the options and the levels' minimum
        // and maximum color interpolation values.
        var interpolator = ContourInterpolatorFactory.BuildInterpolator(
            contourOptions,
            contourLevels.minColorInterpolationValue,
            contourLevels.maxColorInterpolationValue);
        var levelValues = contourLevels.levelValues.ToList();

        // Use custom range if enabled, otherwise use the contour levels' range
        var effectiveUpperBound = contourOptions.CustomRange.ApplyCustomRange
            ? contourOptions.CustomRange.Max
            : contourLevels.upperRangeValue;

        // If effective max is higher than last level, add it as an extra value;
        if (levelValues.Count > 0 && levelValues.Max() < effectiveUpperBound)
            levelValues.Add(effectiveUpperBound);

        // Create legend entries for each range
        for (int i = 0; i < levelValues.Count - 1; i++)
        {
            var rangeMin = levelValues[i];
            var rangeMax = levelValues[i + 1];
            var rangeColor = interpolator.GetColor(rangeMin);

            legendRanges.Add(new(
                $"{rangeMin:F2} - {rangeMax:F2}",
                rangeColor,
                rangeMin,
                rangeMax
            ));
        }

        // If using custom range, adjust the boundary entries to match extremes (i.e light blue and red)
        if (hasCustomRange && legendRanges.Count > 0)
        {
            // When color interpolation starts above zero, the first range is dropped. Continuing
            // the example with a custom range whose Max is 3, the two remaining entries become "<
            // 2.00", with a minimum of double.MinValue, and "> 2.00", with a maximum of
            // double.MaxValue.
            if (contourLevels.minColorInterpolationValue > 0)
            {
                var removedEntry = legendRanges.First();
                legendRanges.Remove(removedEntry);
            }

            // After the removal, a single range would become both the "<" and the ">" entry; if
            // that removal emptied the list, there is nothing left to adjust.
            if (legendRanges.Count == 0)
                return legendRanges;

            var firstEntry = legendRanges.First();
            legendRanges[0] = new ContourLevelItemVM(
                $"< {firstEntry.MaxValue:F2}",
                firstEntry.Color,
                double.MinValue,
                firstEntry.MaxValue
            );

            var lastEntry = legendRanges.Last();
            legendRanges[legendRanges.Count - 1] = new ContourLevelItemVM(
                $"> {lastEntry.MinValue:F2}",
                lastEntry.Color,
                lastEntry.MinValue,
                double.MaxValue
            );
        }

        return legendRanges;
    }

    /// <summary>
    /// The contour type row is always visible. Vector density types show the distribution and
    /// counting circle rows, the quantitative type shows the method, angle and column rows, and any
    /// other type leaves those five rows as they were. The maximum density row's visibility is set
    /// by UpdateDensityConcentrations instead.
    /// </summary>
    private void UpdatePropertiesVisibility()
    {
        var contourType = _contourType.Value;
        _contourTypeProperty.IsVisible = true;

        if (contourType == eContourType.PoleVectorDensity || contourType == eContourType.IntersectionVectorDensity)
        {
            _contourDistributionProperty.IsVisible = true;
            _countingCircleSizeProperty.IsVisible = true;
            _quantitativeMethodProperty.IsVisible = false;
            _quantitativeLocalAngleProperty.IsVisible = false;
            _quantitativeDataColumnProperty.IsVisible = false;
        }
        else if (contourType == eContourType.QuantitativeContour)
        {
            _contourDistributionProperty.IsVisible = false;
            _countingCircleSizeProperty.IsVisible = false;
            _quantitativeMethodProperty.IsVisible = true;
            _quantitativeLocalAngleProperty.IsVisible = true;
            _quantitativeDataColumnProperty.IsVisible = true;
        }
    }

    /// <summary>
    /// This getter and the next one pick the settings object that matches the contour type: the
    /// pole settings for pole vector density and the intersection settings for intersection vector
    /// density.
    /// </summary>
    private static string GetContourDistribution(eContourType contourType, VectorDensityContourSettings poleSettings, VectorDensityContourSettings intersectionSettings)
    {
        return contourType switch
        {
            eContourType.PoleVectorDensity => poleSettings.DensityDistribution.ToString(),
            eContourType.IntersectionVectorDensity => intersectionSettings.DensityDistribution.ToString(),
            _ => string.Empty
        };
    }

    private static double GetCountingCircleSize(eContourType contourType, VectorDensityContourSettings poleSettings, VectorDensityContourSettings intersectionSettings)
    {
        return contourType switch
        {
            eContourType.PoleVectorDensity => poleSettings.CountCircleSizePercent,
            eContourType.IntersectionVectorDensity => intersectionSettings.CountCircleSizePercent,
            _ => 0
        };
    }

    private static string GetQuantitativeMethod(eContourType contourType, QuantitativeContourSettings quantSettings)
    {
        // The text is the display name from the interpolation enum's view-model wrapper, not the
        // raw enum name.
        return contourType == eContourType.QuantitativeContour
            ? EnumViewModel<eInterpolation, QuantitativeContourSettingsVM.InterpolationTypeVM>.FromEnumValue(quantSettings.Interpolation).DisplayName
            : string.Empty;
    }

    private static double GetQuantitativeLocalAngle(eContourType contourType, QuantitativeContourSettings quantSettings)
    {
        return contourType == eContourType.QuantitativeContour
            ? quantSettings.LocalAngle.Degrees
            : 0;
    }

    private static string GetQuantitativeDataColumn(eContourType contourType, QuantitativeContourSettings quantSettings)
    {
        return contourType == eContourType.QuantitativeContour
            ? quantSettings.SelectedColumn.Value.DataName.DataName
            : string.Empty;
    }

    #endregion


    public void Dispose()
    {
        // The tracked values belong to the view and may feed other legends, so the trackers are
        // left as they are.
    }
}
