/*
 * Keeps the Properties and DFNs legend items of one rock mass view shown or hidden to match the
 * view's preset options. The constructor looks both items up by title, subscribes to the DFN root
 * group's child collection and tracks the preset options, then applies both visibilities once. A
 * preset change updates both items. A change to the DFN collection updates only the DFN item,
 * which shows only when its preset flag is on and at least one DFN exists. Dispose removes the
 * collection handler and disposes the tracker.
 */
using DipsAPI;
using DipsProject.ViewModels.EntityViewModels;
using DipsStereonet;
using Newtonsoft.Json;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Specialized;
using System.Linq;

namespace DipsProject.ViewModels.Legends;

/// <summary>
/// Manages legend item visibility toggling for a rock mass view of a single viewer. Intuitively, there should be one object per viewer instance.
/// </summary>
public sealed partial class RockMassLegendManager : IDisposable
{
    #region Constants

    /// <summary>
    /// These titles must equal the LegendItemViewModel names in the legend or construction throws;
    /// the options dialog matches against the same constants.
    /// </summary>
    public const string PROPERTIES_LEGEND_TITLE = "Properties";
    public const string DFN_LEGEND_TITLE = "DFNs";

    #endregion


    #region Fields

    private readonly LegendViewModel legendVM;
    private readonly DFNRootGroupEntity dfnRootGroupEntity;
    private readonly ITrackableSetItem<RockMassView> rockMassView;
    private readonly LegendItemViewModel propertiesLegendItem;
    private readonly LegendItemViewModel dfnLegendItem;
    private readonly DynamicValueTracker<RockMassPresetOptions> presetOptionsTracker;

    #endregion


    #region Constructors

    public RockMassLegendManager(
        LegendViewModel legendVM,
        DFNRootGroupEntity dfnRootGroupEntity,
        ITrackableSetItem<RockMassView> rockMassView)
    {
        this.legendVM = legendVM;
        this.dfnRootGroupEntity = dfnRootGroupEntity;
        this.rockMassView = rockMassView;

        // Throws InvalidOperationException if either title is missing, so the legend items must
        // exist before this manager is built.
        propertiesLegendItem = FindLegendItem(PROPERTIES_LEGEND_TITLE);
        dfnLegendItem = FindLegendItem(DFN_LEGEND_TITLE);

        // Setup DFN collection changed handler
        dfnRootGroupEntity.ChildEntities.CollectionChanged += OnDfnChildEntitiesChanged;

        // Subscribe to presetOptions changes
        var presetOptions = rockMassView.Map(r => r.PresetOptions);
        // The handler ignores the value it is given, and each update rereads
        // rockMassView.Value.PresetOptions.
        this.presetOptionsTracker = new DynamicValueTracker<RockMassPresetOptions>(
            presetOptions.CachedDV(), _ => UpdateAllLegendVisibilities());

        // Initialize all visibility states
        UpdateAllLegendVisibilities();
    }

    #endregion


    #region Initialization

    private LegendItemViewModel FindLegendItem(string name)
    {
        foreach (var legendItem in legendVM.LegendVMs)
        {
            if (legendItem.Name == name)
                return legendItem;
        }
        throw new InvalidOperationException($"Legend item '{name}' not found");
    }

    #endregion


    #region Event Handlers

    private void OnDfnChildEntitiesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateDfnLegendVisibility();
    }

    #endregion


    #region Individual Visibility Updates

    private void UpdateAllLegendVisibilities()
    {
        UpdatePropertiesLegendVisibility();
        UpdateDfnLegendVisibility();
    }

    private void UpdatePropertiesLegendVisibility()
    {
        var preset = rockMassView.Value.PresetOptions;
        propertiesLegendItem.IsVisible = preset.ShowPropertiesLegend;
    }

    private void UpdateDfnLegendVisibility()
    {
        var preset = rockMassView.Value.PresetOptions;
        bool shouldShowSetting = preset.ShowDfnLegend;
        // With ShowDfnLegend on but no DFNs, the item stays hidden; adding the first DFN raises
        // CollectionChanged and shows it.
        dfnLegendItem.IsVisible = shouldShowSetting && dfnRootGroupEntity.ChildEntities.Count > 0;
    }

    #endregion


    public void Dispose()
    {
        // Unhooks the handler so the root group's collection no longer calls into this manager.
        dfnRootGroupEntity.ChildEntities.CollectionChanged -= OnDfnChildEntitiesChanged;
        presetOptionsTracker.Dispose();
    }
}
