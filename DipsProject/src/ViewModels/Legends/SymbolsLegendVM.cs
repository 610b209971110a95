using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Dallatix;
using DipsAPI;
using DipsComputeFlow.Data;
using LORRAVIA.CommonCode;
using static DipsAPI.ModelData;
using PoleWithExtraData = DipsComputeFlow.Data.PoleWithExtraData;

namespace DipsProject.ViewModels.Legends;

/// <summary>
/// View model for the Symbols Legend panel.
/// Displays a list of legend items showing each symbol and its count.
/// </summary>
public partial class SymbolsLegendVM : ObservableObject, IDisposable
{
    #region Backing Fields and Properties
    /// <summary>
    /// The entities below are read again on every rebuild, so each rebuild reflects their state at
    /// that moment, not at construction time.
    /// </summary>
    private readonly PoleEntity poleEntity;
    private readonly TypeGroupEntity<TraverseEntity> traverseGroupEntity;
    private readonly IntersectionEntity intersectionEntity;
    private readonly IProvideColumnData columnDataProvider;
    private readonly DynamicValue<SymbolicSettings> symbolicSettingsDV;
    private readonly DynamicValue<bool> weightedDV;
    private readonly CriticalVectorTracker criticalVectorTracker;
    private readonly KinematicAnalysisEntity? kinematicAnalysisEntity;

    /// <summary>
    /// The collection of legend items to display.
    /// </summary>
    public ObservableCollection<SymbolLegendItemVM> Items { get; } = new();

    /// <summary>
    /// Only the symbolic and symbolic-by-set paths assign this. Other modes leave the last assigned
    /// header in place.
    /// </summary>
    [ObservableProperty]
    private string headerColumnName = "Symbol";

    /// <summary>
    /// Indicates if the current poles are being displayed in Symbolic mode or Symbolic by Set mode.
    /// </summary>
    [ObservableProperty]
    private bool hasSymbolicPoles = false;
    #endregion

    #region Dependency Trackers
    private readonly DynamicValueTracker<bool> poleVisibilityTracker;
    private readonly DynamicValueTracker<ePoleMode> poleModeTracker;
    private readonly DynamicValueTracker<SymbolicSettings> symbolicSettingsTracker;
    private readonly DynamicValueTracker<IPolesProvider> polesTracker;
    private readonly DynamicValueTracker<bool> intersectionVisibilityTracker;
    private readonly DynamicValueTracker<eIntersectionType> intersectionTypeTracker;
    private readonly DynamicValueTracker<int> intersectionCountTracker;
    private readonly DynamicValueTracker<bool> traverseVisibilityTracker;
    private readonly DynamicValueTracker<Func<PoleWithExtraData, SymbolDisplaySetting>> symbolicBySetModeTracker;
    private readonly DynamicValueTracker<bool> weightedTracker;
    private readonly DynamicValueTracker<GeneralSymbolDisplayOptions> generalSymbolDisplayOptionsTracker;
    #endregion

    /// <summary>
    /// Initializes a new instance of the SymbolsLegendVM.
    /// </summary>
    /// <param name="symbolicSettingsDV">Dynamic value providing symbolic settings (styles and legend colors).</param>
    /// <param name="weightedDV">Dynamic value indicating whether to use weighted poles.</param>
    public SymbolsLegendVM(
        PoleEntity poleEntity,
        TypeGroupEntity<TraverseEntity> traverseGroupEntity,
        IntersectionEntity intersectionEntity,
        IProvideColumnData columnDataProvider,
        DynamicValue<SymbolicSettings> symbolicSettingsDV,
        DynamicValue<GeneralSymbolDisplayOptions> generalSymbolDisplayOptionsDV,
        DynamicValue<bool> weightedDV,
        CriticalVectorTracker criticalVectorTracker,
        KinematicAnalysisEntity kinematicAnalysisEntity = null)
    {
        this.poleEntity = poleEntity;
        this.traverseGroupEntity = traverseGroupEntity;
        this.intersectionEntity = intersectionEntity;
        this.columnDataProvider = columnDataProvider;
        this.symbolicSettingsDV = symbolicSettingsDV;
        this.weightedDV = weightedDV;
        this.criticalVectorTracker = criticalVectorTracker;
        this.kinematicAnalysisEntity = kinematicAnalysisEntity;


        // Each tracker below is kept in a field. Every callback throws away the whole item list
        // and rebuilds it, whatever value changed.
        var poleVisibilityDV = DynamicValue.DynamicValueFromINotifyProperty(poleEntity, nameof(PoleEntity.IsVisible),
            () => poleEntity.IsVisible);
        poleVisibilityTracker = new DynamicValueTracker<bool>(poleVisibilityDV, (val) => RebuildLegendItems());

        var poleModeDV = DynamicValue.DynamicValueFromINotifyProperty(poleEntity, nameof(PoleEntity.PoleMode),
            () => poleEntity.PoleMode);
        poleModeTracker = new DynamicValueTracker<ePoleMode>(poleModeDV, (val) => RebuildLegendItems());

        symbolicSettingsTracker =
            new DynamicValueTracker<SymbolicSettings>(symbolicSettingsDV, (val) => RebuildLegendItems());
        generalSymbolDisplayOptionsTracker = new DynamicValueTracker<GeneralSymbolDisplayOptions>(
            generalSymbolDisplayOptionsDV, (val) => RebuildLegendItems());

        var polesDV = DynamicValue.DynamicValueFromINotifyProperty(poleEntity, nameof(PoleEntity.Poles),
            () => poleEntity.Poles);
        polesTracker = new DynamicValueTracker<IPolesProvider>(polesDV, (val) => RebuildLegendItems());

        var intersectionVisibilityDV = DynamicValue.DynamicValueFromINotifyProperty(intersectionEntity,
            nameof(IntersectionEntity.IsVisible),
            () => intersectionEntity.IsVisible);
        intersectionVisibilityTracker =
            new DynamicValueTracker<bool>(intersectionVisibilityDV, (val) => RebuildLegendItems());

        var intersectionTypeDV = DynamicValue.DynamicValueFromINotifyProperty(intersectionEntity,
            nameof(IntersectionEntity.IntersectionType),
            () => intersectionEntity.IntersectionType);
        intersectionTypeTracker =
            new DynamicValueTracker<eIntersectionType>(intersectionTypeDV, (val) => RebuildLegendItems());

        var intersectionCountDV = DynamicValue.DynamicValueFromINotifyProperty(intersectionEntity,
            nameof(IntersectionEntity.IntersectionCount),
            () => intersectionEntity.IntersectionCount);
        intersectionCountTracker =
            new DynamicValueTracker<int>(intersectionCountDV, (val) => RebuildLegendItems());

        // The property name is taken from TraverseEntity but listened for on the group entity.
        // This works only while both expose a property of that same name.
        var traverseVisibilityDV = DynamicValue.DynamicValueFromINotifyProperty(traverseGroupEntity,
            nameof(TraverseEntity.IsVisible),
            () => traverseGroupEntity.IsVisible);
        traverseVisibilityTracker = new DynamicValueTracker<bool>(traverseVisibilityDV, (val) => RebuildLegendItems());

        var symbolicBySetModeDV = DynamicValue.DynamicValueFromINotifyProperty(poleEntity,
            nameof(PoleEntity.SymbolicBySetMode),
            () => poleEntity.SymbolicBySetMode);
        symbolicBySetModeTracker =
            new DynamicValueTracker<Func<PoleWithExtraData, SymbolDisplaySetting>>(symbolicBySetModeDV, (val) => RebuildLegendItems());

        weightedTracker = new DynamicValueTracker<bool>(weightedDV, (val) => RebuildLegendItems());

        // Critical status arrives as a plain event rather than a tracker, so Dispose removes this
        // handler.
        criticalVectorTracker.CriticalStatusChanged += RebuildLegendItems;


        // This runs last so that every field and tracker above is assigned before the first build
        // reads them.
        RebuildLegendItems();
    }

    /// <summary>
    /// Rebuilds the legend items based on current settings and pole data.
    /// </summary>
    private void RebuildLegendItems()
    {
        // The list is rebuilt from scratch. Each Build method below only appends items.
        Items.Clear();

        // Build pole-related legend items based on current mode
        if (poleEntity.IsVisible)
        {
            if (poleEntity.PoleMode == ePoleMode.Vector)
            {
                BuildVectorModeLegendItems();
            }
            else if (poleEntity.PoleMode == ePoleMode.Symbolic)
            {
                BuildSymbolicLegendItems();
            }
            else if (poleEntity.PoleMode == ePoleMode.SymbolicBySet)
            {
                BuildSymbolicBySetLegendItems();
            }
        }
        
        // This must be computed after the pole items and before anything else is added. Its only
        // purpose is to decide whether the separator header is needed.
        HasSymbolicPoles = Items.Any(x => x.Category == LegendItemCategory.PolesSymbolic);

        // Add a separator header between pole legends and other objects (traverses, intersections)
        // Only add if there are symbolic pole items visible above
        var traversesVisible = traverseGroupEntity.IsVisible && traverseGroupEntity.ChildEntities.Any(t => t.IsVisible);
        // In symbolic mode, the vector fallback adds PoleVectors items instead of symbolic ones.
        // Those count as other objects for the header decision.
        var hasPoleVectorItems = Items.Any(x => x.Category == LegendItemCategory.PoleVectors);
        var showOtherObjectsHeader = intersectionEntity.IsVisible || traversesVisible || hasPoleVectorItems;
        // The header's final position comes from the enum value of
        // LegendItemCategory.SeparatorHeader, not from when it is added.
        if (HasSymbolicPoles && showOtherObjectsHeader)
        {
            AddSeparatorHeader("Other Objects");
        }

        // Build traverses legend item
        if (traversesVisible)
        {
            BuildTraverseLegendItems();
        }

        // Build intersections legend item
        if (intersectionEntity.IsVisible)
        {
            BuildIntersectionLegendItems();
        }
        
        // Build critical vector legend items
        if (criticalVectorTracker.HighlightCriticalVectorsEnabled)
        {
            BuildCriticalVectorLegendItems();
        }

        // Apply sorting rules
        ApplySortingRules();

        // Update ObservableCollection to match sorted list
        var sortedItems = Items.OrderBy(x => x.OrderIndex).ToList();
        Items.Clear();
        foreach (var item in sortedItems)
        {
            Items.Add(item);
        }
    }

    /// <summary>
    /// Builds legend items for vector display mode (single "Pole Vectors" item).
    /// </summary>
    private void BuildVectorModeLegendItems()
    {
        var weighted = weightedDV.Value;

        // Calculate total pole count for the current weighting mode
        var totalCount = (int)poleEntity.Poles.GetAllPoles().Sum(x => x.GetQuantity(weighted));

        // No item is added when there are no poles, so an empty data set shows nothing rather than
        // a zero count.
        if (poleEntity.Poles.GetAllPoles().Count() == 0)
        {
            return;
        }

        var item = new SymbolLegendItemVM(
            poleEntity.VectorModeSettings,
            "Pole Vectors",
            LegendItemCategory.PoleVectors,
            binValue: totalCount,
            orderIndex: 0);

        Items.Add(item);
    }

    /// <summary>
    /// Builds legend items for symbolic display mode based on configured legend categories.
    /// Differentiates between Qualitative and Quantitative analysis types.
    /// </summary>
    private void BuildSymbolicLegendItems()
    {
        // Access symbolic settings from dynamic value
        var symbolicSettings = symbolicSettingsDV.Value;

        // If settings, the analysis column or the resolved column is missing, the fallback is a
        // single vector item rather than an empty legend.
        if (symbolicSettings is null)
        {
            BuildVectorModeLegendItems();
            return;
        }

        // Get QuantitativeQualitativeAnalysisSettings
        var qualQuantSettings = symbolicSettings.QualitativeQuantitativeAnalysisSettings;

        if (qualQuantSettings is null)
        {
            BuildVectorModeLegendItems();
            return;
        }
    
        // Get all poles from all sets
        var allPoles = poleEntity.Poles.GetAllPoles().OfType<PoleWithExtraData>().ToList();

        // Check if a column is selected for binning/categorization
        if (qualQuantSettings.SelectedColumn is null)
        {
            BuildVectorModeLegendItems();
            return;
        }

        // When there are no poles, nothing is returned at all, not even the vector fallback.
        if (allPoles.Count == 0)
        {
            return;
        }

        // Get the selected column
        var selectedColumn = columnDataProvider.GetColumnFromDescriptor(qualQuantSettings.SelectedColumn.Value);
        if (selectedColumn is null)
        {
            BuildVectorModeLegendItems();
            return;
        }

        // Set the header column name
        HeaderColumnName = selectedColumn.HeaderNoUnit;
        
        // Differentiate between Qualitative and Quantitative analysis types
        if (qualQuantSettings.AnalysisType == eAnalysisType.Qualitative)
        {
            BuildQualitativeSymbolicItems(qualQuantSettings, allPoles, selectedColumn);
        }
        else
        {
            BuildQuantitativeSymbolicItems(qualQuantSettings, allPoles, selectedColumn);
        }
    }

    /// <summary>
    /// Builds legend items for Qualitative analysis - one item per unique category in AllocatedItems.
    /// </summary>
    private void BuildQualitativeSymbolicItems(
        QualitativeQuantitativeAnalysisSettings settings,
        List<PoleWithExtraData> poles,
        IColumnVM selectedColumn)
    {
        // Without allocated categories, no items are added and the Other count is not computed
        // either.
        if (settings.AllocatedItems is null || settings.AllocatedItems.Count == 0)
        {
            return;
        }

        var weighted = weightedDV.Value;

        // Create a stringifier for the selected column to get categorical values
        var stringifier = new StringIfyingColumnVM(selectedColumn);

        // Group poles by their qualitative category
        var categoryGroups = poles
            .Select(p => new { Category = stringifier.GetDataFromPole(p), Pole = p })
            .Where(x => x.Category != null)
            .GroupBy(x => x.Category)
            .ToDictionary(g => g.Key, g => (int)g.Sum(p => p.Pole.GetQuantity(weighted)));


        // Create a set for O(1) lookup of allocated items
        var allocatedItemsSet = new HashSet<string>(settings.AllocatedItems ?? new List<string>(), StringComparer.Ordinal);

        int orderIndex = 0;
        // This accumulates the weighted quantities of categories not in AllocatedItems. Null
        // categories are already excluded above.
        int otherCount = 0;

        // Create legend items for each allocated category
        foreach (var category in settings.AllocatedItems!)
        {
            // Empty names are skipped here but still sit in allocatedItemsSet, so they are never
            // counted as Other.
            if (string.IsNullOrEmpty(category))
            {
                continue;
            }

            // An allocated category with no matching pole also has no representative pole. Because
            // of that, it never produces a zero-count item.
            var binCount = categoryGroups.ContainsKey(category) ? categoryGroups[category] : 0;

            // Find a representative pole for this category to get the symbolic setting
            var representativePole = poles.FirstOrDefault(p => stringifier.GetDataFromPole(p) == category);

            if (representativePole is not null)
            {
                var symbolSettings = poleEntity.SymbolicMode(representativePole);
                if (symbolSettings is not null)
                {
                    var item = new SymbolLegendItemVM(
                        symbolSettings,
                        category,
                        LegendItemCategory.PolesSymbolic,
                        binValue: binCount,
                        orderIndex: orderIndex++);

                    Items.Add(item);
                }
            }
        }

        // Calculate "Other" count: sum of all categories NOT in AllocatedItems
        foreach (var kvp in categoryGroups)
        {
            // Lookup is ordinal and case-sensitive. "Shale" and "shale" are therefore different
            // categories.
            if (!allocatedItemsSet.Contains(kvp.Key))
            {
                otherCount += kvp.Value;
            }
        }

        // Add "Other" legend item only if there are unallocated items
        if (otherCount > 0)
        {
            // The Other symbol is taken from the first unallocated pole in pole order.
            var otherPole = poles.FirstOrDefault(p =>
            {
                var cat = stringifier.GetDataFromPole(p);
                return cat != null && !allocatedItemsSet.Contains(cat);
            });

            if (otherPole is not null)
            {
                var otherSettings = poleEntity.SymbolicMode(otherPole);
                if (otherSettings is not null)
                {
                    var item = new SymbolLegendItemVM(
                        otherSettings,
                        "Other",
                        LegendItemCategory.PolesSymbolic,
                        binValue: otherCount,
                        orderIndex: orderIndex);

                    Items.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Builds legend items for Quantitative analysis - one item per bin (NumBins).
    /// Bins continuous numeric values according to NumBins, Logarithmic, and CustomRange settings.
    /// </summary>
    private void BuildQuantitativeSymbolicItems(
        QualitativeQuantitativeAnalysisSettings settings,
        List<PoleWithExtraData> poles,
        IColumnVM selectedColumn)
    {
        // Get numeric values from the selected column
        var numericColumn = selectedColumn as IColumnVM<double>;
        // Both double and double? columns are accepted. Null values from the nullable form are
        // counted as Other further down.
        var nullableNumericColumn = selectedColumn as IColumnVM<double?>;

        if (numericColumn is null && nullableNumericColumn is null)
        {
            // Column is not numeric, cannot do quantitative analysis
            return;
        }

        // Determine value range using CustomRange if enabled
        double minValue;
        double maxValue;

        if (settings.CustomRange.ApplyCustomRange)
        {
            // Use custom range boundaries
            if (settings.Logarithmic)
            {
                // The custom range is stored in log10 units and converted to linear values here.
                // For example, Min 1 and Max 3 give a range of 10 to 1000. Labels convert back
                // with Log10.
                minValue = Math.Pow(10, settings.CustomRange.Min);
                maxValue = Math.Pow(10, settings.CustomRange.Max);
            }
            else
            {
                minValue = settings.CustomRange.Min;
                maxValue = settings.CustomRange.Max;
            }
        }
        else
        {
            // Calculate from actual data
            var values = new List<double>();

            foreach (var pole in poles)
            {
                double? val = null;
                if (numericColumn is not null)
                {
                    // IColumnVM<double> - GetDataFromPole returns double
                    val = numericColumn.GetDataFromPole(pole);
                }
                else if (nullableNumericColumn is not null)
                {
                    // IColumnVM<double?> - GetDataFromPole returns double?
                    val = nullableNumericColumn.GetDataFromPole(pole);
                }

                if (val.HasValue)
                {
                    // Filter out non-positive values if logarithmic
                    if (!settings.Logarithmic || val.Value > 0)
                    {
                        values.Add(val.Value);
                    }
                }
            }

            if (values.Count == 0)
            {
                // With no usable values there is no range to bin. For example, this happens in log
                // mode when every value is at or below zero.
                return; // No valid values for quantitative analysis
            }

            minValue = values.Min();
            maxValue = values.Max();
        }

        // Create bin helper for categorization (handles NaN, overflow, etc.)
        var binHelper = new QuantitativeBinningHelper(minValue, maxValue, settings.NumBins, settings.Logarithmic);

        // First pass: count poles in each category (bin, BelowMin, AboveMax, Other)
        double belowMinCount = 0;
        double aboveMaxCount = 0;
        // Quantities are summed as fractions and truncated to int only when shown. For example,
        // three poles weighted 0.6 each add 1.8, shown as 1.
        double otherCount = 0;
        bool hasOtherCategory = false;
        var weighted = weightedDV.Value;
        
        var binCounts = new Dictionary<int, double>();
        foreach (var pole in poles)
        {
            double? poleValue = null;
            if (numericColumn is not null)
            {
                poleValue = numericColumn.GetDataFromPole(pole);
            }
            else if (nullableNumericColumn is not null)
            {
                poleValue = nullableNumericColumn.GetDataFromPole(pole);
            }

            if (poleValue.HasValue)
            {
                var binResult = binHelper.CategorizeValue(poleValue.Value);
                var poleQuantity = pole.GetQuantity(weighted);

                switch (binResult.Category)
                {
                    case BinCategory.BelowMin:
                        belowMinCount += poleQuantity;
                        break;
                    case BinCategory.AboveMax:
                        aboveMaxCount += poleQuantity;
                        break;
                    case BinCategory.Other:
                        otherCount += poleQuantity;
                        hasOtherCategory = true;
                        break;
                    case BinCategory.NormalBin:
                        var binIndex = binResult.BinIndex;
                        // This adds to the bin's count, or starts it at this pole's quantity the
                        // first time the bin is seen.
                        binCounts[binIndex] = binCounts.ContainsKey(binIndex) ? binCounts[binIndex] + poleQuantity : poleQuantity;
                        break;
                }
            }
            else
            {
                // Null value goes to "Other"
                var poleQty = pole.GetQuantity(weighted);
                otherCount += poleQty;
                hasOtherCategory = true;
            }
        }

        // Get legend symbols from the symbolic settings
        var legendSymbols = symbolicSettingsDV.Value?.LegendSymbols ?? [];

        // Compute per-category flags once (used for both "above/below range" special symbols and bin index mapping)
        var hasBelowMinCategory = belowMinCount > 0;
        var hasAboveMaxCategory = aboveMaxCount > 0;

        var (specialBelowMin, specialAboveMax, specialOther) = SymbolicPoleHelper.GetQuantitativeSpecialSymbols(
            settings,
            legendSymbols,
            hasBelowMinCategory,
            hasAboveMaxCategory);

        // Add "below range" legend item if custom range is enabled and we have below-min poles
        var showBelowMinItem = settings.CustomRange.ApplyCustomRange && belowMinCount > 0;
        // In log mode minValue is used in Log10 for the label. A value at or below zero would give
        // NaN or -Infinity, so the item is hidden instead.
        if (settings.Logarithmic && minValue <= 0)
        {
            showBelowMinItem = false; // Can't compute log10 of non-positive value
        }

        if (showBelowMinItem)
        {
            var displayMinValue = settings.Logarithmic ? Math.Log10(minValue) : minValue;
            var item = new SymbolLegendItemVM(
                specialBelowMin,
                $"< {FormatRangeValue(displayMinValue)}",
                LegendItemCategory.PolesSymbolic,
                binValue: (int)belowMinCount,
                orderIndex: double.MinValue);

            Items.Add(item);
        }

        // Add legend items for each bin
        if (binHelper.BinningStrategy is not null)
        {
            // Every bin gets an item, including empty ones. This keeps the full colour scale
            // visible.
            foreach (var binIndex in binHelper.BinningStrategy.GetAllBins().OrderBy(b => b))
            {
                // Get the actual count for this bin
                var binCount = binCounts.ContainsKey(binIndex) ? binCounts[binIndex] : 0;

                // Get bin range for legend
                var (minBinValue, maxBinValue) = binHelper.BinningStrategy.GetBinRange(binIndex);

                // Get the symbol for this bin using the shared helper (respects "has below/above category" flags)
                var symbolSettings = SymbolicPoleHelper.GetQuantitativeSymbolForBin(
                    binIndex,
                    settings,
                    legendSymbols,
                    hasBelowMinCategory,
                    hasAboveMaxCategory);

                // Use log-space values for display when Logarithmic is enabled
                var displayMinBinValue = settings.Logarithmic ? Math.Log10(minBinValue) : minBinValue;
                var displayMaxBinValue = settings.Logarithmic ? Math.Log10(maxBinValue) : maxBinValue;

                var rangeString = $"{FormatRangeValue(displayMinBinValue)} - {FormatRangeValue(displayMaxBinValue)}";

                var item = new SymbolLegendItemVM(
                    symbolSettings,
                    rangeString,
                    LegendItemCategory.PolesSymbolic,
                    binValue: (int)binCount,
                    orderIndex: minBinValue);

                Items.Add(item);
            }
        }

        // Add "above range" legend item if custom range is enabled and we have above-max poles
        if (settings.CustomRange.ApplyCustomRange && aboveMaxCount > 0)
        {
            var displayMaxValue = settings.Logarithmic ? Math.Log10(maxValue) : maxValue;
            var item = new SymbolLegendItemVM(
                specialAboveMax,
                $"> {FormatRangeValue(displayMaxValue)}",
                LegendItemCategory.PolesSymbolic,
                binValue: (int)aboveMaxCount,
                orderIndex: double.MaxValue);

            Items.Add(item);
        }

        // Check if there are poles that won't be legended (for the "Other" item - catches out-of-range values)
        if (hasOtherCategory && otherCount > 0)
        {
            var item = new SymbolLegendItemVM(
                specialOther,
                "Other",
                LegendItemCategory.PolesSymbolic,
                binValue: (int)otherCount,
                orderIndex: double.MaxValue);

            Items.Add(item);
        }
    }

    /// <summary>
    /// Builds legend items for symbolic by set mode.
    /// One item per set based on each pole's specifically assigned Set.
    /// </summary>
    private void BuildSymbolicBySetLegendItems()
    {
        var allPoles = poleEntity.Poles.GetAllPoles().OfType<PoleWithExtraData>().ToList();

        if (allPoles.Count == 0)
        {
            return;
        }

        var weighted = weightedDV.Value;

        // Set the header column name
        HeaderColumnName = "Set";

        // Group poles by their specified Set type (ID only) and create one legend item per unique set
        // Group by Set.ID (only include poles with SetWithID type)
        var setGroups = allPoles
            .Where(p => p.Set is not null)
            .GroupBy(p => (p.Set as SetWithID)?.ID)
            .Where(g => g.Key is not null)
            .OrderBy(g => g.Key)
            .ToList();

        int orderIndex = 0;

        // Create legend items for each set
        foreach (var setGroup in setGroups)
        {
            var setName = setGroup.Key;

            // Sum the weighted/unweighted quantity for all poles in this set
            var setCount = (int)setGroup.Sum(p => p.GetQuantity(weighted));

            // Get a representative pole from this set to retrieve the symbol settings
            var representativePole = setGroup.First();
            // If no symbolic-by-set function is assigned, this is null and the set is skipped.
            var symbolSettings = poleEntity.SymbolicBySetMode?.Invoke(representativePole);

            if (symbolSettings is not null)
            {
                var item = new SymbolLegendItemVM(
                    symbolSettings,
                    setName,
                    LegendItemCategory.PolesSymbolic,
                    binValue: setCount,
                    orderIndex: orderIndex++);

                Items.Add(item);
            }
        }

        // Handle poles with no assigned set (Set == null)
        var unassignedPoles = allPoles.Where(p => p.Set is null).ToList();
        if (unassignedPoles.Any())
        {
            // Sum the weighted/unweighted quantity for all unassigned poles
            var unassignedCount = (int)unassignedPoles.Sum(p => p.GetQuantity(weighted));

            var representativePole = unassignedPoles.First();
            var symbolSettings = poleEntity.SymbolicBySetMode?.Invoke(representativePole);

            if (symbolSettings is not null)
            {
                var item = new SymbolLegendItemVM(
                    symbolSettings,
                    "Unassigned",
                    LegendItemCategory.PolesSymbolic,
                    binValue: unassignedCount,
                    orderIndex: orderIndex);

                Items.Add(item);
            }
        }
    }

    /// <summary>
    /// Builds the legend item for traverses.
    /// </summary>
    private void BuildTraverseLegendItems()
    {
        // The count is the number of visible traverses, not the number of points. The symbol is
        // taken from the first visible traverse.
        var visibleTraverses = traverseGroupEntity.ChildEntities.Where(t => t.IsVisible).ToList();

        if (visibleTraverses.Count == 0)
        {
            return;
        }
        
        var sampleSettings = visibleTraverses.First().SymbolSettings;
        var totalCount = visibleTraverses.Count;

        var item = new SymbolLegendItemVM(
            sampleSettings,
            "Traverses",
            LegendItemCategory.Traverses,
            orderIndex: null,
            binValue: totalCount);

        Items.Add(item);
    }

    /// <summary>
    /// Builds the legend item for intersections.
    /// </summary>
    private void BuildIntersectionLegendItems()
    {
        var settings = intersectionEntity.GetSymbolDisplaySetting(null);
        // The count follows the entity's current weighting rather than weightedDV.
        var count = intersectionEntity.TotalIntersectionsForCurrentWeighting;
        var label = intersectionEntity.IsPoleIntersectionType
            ? "Pole Intersections"
            : "Major Plane Intersections";

        var item = new SymbolLegendItemVM(
            settings,
            label,
            LegendItemCategory.Intersections,
            binValue: count,
            orderIndex: null);

        Items.Add(item);
    }

    /// <summary>
    /// Builds the legend items for critical vectors (poles and intersections).
    /// </summary>
    private bool BuildCriticalVectorLegendItems()
    {
        int criticalVectorCount = 0;
        int criticalIntersectionCount = 0;

        // Without a kinematic analysis entity, or with analysis off, both counts stay zero and no
        // critical item is added.
        if (kinematicAnalysisEntity is not null && criticalVectorTracker.IsKinematicAnalysisEnabled)
        {
            var failureMode = kinematicAnalysisEntity.settings.Value.FailureModeOption;

            // Poles take precedence. Only one critical item, for poles or for intersections, is
            // ever added.
            if (criticalVectorTracker.ShouldVisuallyIndicateCriticalPoles)
            {
                var planarResults = criticalVectorTracker.PlanarResults;
                double count = failureMode switch
                {
                    eFailureModeOption.PlanarSliding => planarResults.PlanarSliding,
                    eFailureModeOption.PlanarSlidingNoLimits => planarResults.PlanarSlidingNoLimits,
                    eFailureModeOption.FlexuralToppling => planarResults.FlexuralToppling,
                    _ => 0
                };
                criticalVectorCount = (int)count;
            }
            else if (criticalVectorTracker.ShouldVisuallyIndicateCriticalIntersections)
            {
                var intersectionResults = criticalVectorTracker.IntersectionResults;
                double count = failureMode switch
                {
                    eFailureModeOption.WedgeSliding => intersectionResults.WedgeSliding,
                    eFailureModeOption.DirectToppling => intersectionResults.DirectToppling + intersectionResults.ObliqueToppling,
                    _ => 0
                };
                criticalIntersectionCount = (int)count;
            }
        }

        // Display critical pole legend only
        if (criticalVectorCount > 0)
        {
            var settings = poleEntity.CriticalVectorSettings;
            var item = new SymbolLegendItemVM(
                settings,
                "Critical Pole",
                LegendItemCategory.CriticalPoleVectors,
                binValue: criticalVectorCount,
                orderIndex: null);
            Items.Add(item);
        }
        // Display critical intersection legend only
        else if (criticalIntersectionCount > 0)
        {
            // A null critical-status setting means the intersection item is left out even when the
            // count is positive.
            var settings = intersectionEntity.GetSettingsForCriticalStatus(true);
            if (settings is not null)
            {
                var item = new SymbolLegendItemVM(
                    settings,
                    "Critical Intersection",
                    LegendItemCategory.CriticalIntersections,
                    binValue: criticalIntersectionCount,
                    orderIndex: null);
                Items.Add(item);
            }
        }

        // Return whether any critical legends were added
        return criticalVectorCount > 0 || criticalIntersectionCount > 0;
    }

    /// <summary>
    /// Adds a section header for visual separation between pole legends and other objects.
    /// </summary>
    private void AddSeparatorHeader(string text)
    {
        // The header draws no symbol. The settings only satisfy the constructor, and isHeader
        // marks the row as a header.
        var item = new SymbolLegendItemVM(
            new SymbolDisplaySetting
            {
                SymbolStyle = eSymbolStyle.NoSymbol,
                BorderColor = System.Drawing.Color.Transparent,
                IsFill = false,
                FillColor = System.Drawing.Color.Transparent,
                SymbolScale = 0
            }, // Transparent settings (not used)
            text,
            LegendItemCategory.SeparatorHeader,
            binValue: null,
            orderIndex: null,
            isHeader: true);

        Items.Add(item);
    }

    /// <summary>
    /// Applies sorting rules: items are ordered by category, and symbolic pole items
    /// within their category are ordered by their assigned order index.
    /// </summary>
    private void ApplySortingRules()
    {
        var orderIndex = 0;
        // Groups follow the numeric order of LegendItemCategory. Changing the enum order changes
        // the legend order.
        foreach (var group in Items.GroupBy(x => x.Category).OrderBy(x => x.Key))
        {
            // Handle symbolic bins and special symbols
            if (group.Key == LegendItemCategory.PolesSymbolic)
            {
                // Order by assigned order index
                foreach (var item in group.OrderBy(x => x.OrderIndex))
                {
                    item.OrderIndex = orderIndex++;
                }
            }
            else
            {
                // Items in other categories keep the order in which they were added.
                foreach (var item in group)
                {
                    item.OrderIndex = orderIndex++;
                }
            }
        }
    }

    /// <summary>
    /// Formats a range value for legend labels.
    /// Shows more precision for small values.
    /// </summary>
    private string FormatRangeValue(double value)
    {
        // NaN and infinities, for example from Log10 of zero, are printed as the runtime spells
        // them.
        if (double.IsNaN(value) || double.IsInfinity(value))
            return value.ToString();

        var absValue = Math.Abs(value);
        // Small values get more decimals. For example, 0.05 gives "0.050", 0.5 gives "0.50" and
        // 12.34 gives "12.3". Zero falls to F2 and gives "0.00". The current culture sets the
        // decimal mark.
        if (absValue < 0.1 && absValue > 0)
            return value.ToString("F3");
        if (absValue < 1)
            return value.ToString("F2");
        return value.ToString("F1");
    }
    #region IDisposable Implementation
    public void Dispose()
    {
        // Only the event subscription is removed. The trackers are left as they are.
        if (criticalVectorTracker != null) { criticalVectorTracker.CriticalStatusChanged -= RebuildLegendItems; }
    }
    #endregion
}
