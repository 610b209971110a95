/*
 * Shows or hides the Properties, Contours and Major Planes entries of a 3D stereonet legend panel.
 * Each entry combines the view's preset flag with a content or visibility condition. The
 * constructor caches the three entries by title and attaches handlers to the three plane
 * collections. It creates trackers over the preset options and the contour entity's visibility,
 * then sets the initial state. Dispose detaches the handlers and disposes the trackers.
 */
using DipsAPI;
using DipsProject.ViewModels.Legends;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

public partial class Stereonet3DLegendManager : IDisposable
{
    private readonly LegendViewModel legendVM;
    private readonly BaseStereonetPropertiesLegendVM propertiesLegend;
    private readonly ContourLegendVM contourLegend;
    private readonly MajorPlanesLegendVM majorPlanesLegend;
    private readonly ContourEntity contourEntity;
    
    // Cached legend item references to avoid expensive lookups
    private readonly LegendItemViewModel propertiesLegendItem;
    private readonly LegendItemViewModel contourLegendItem;
    private readonly LegendItemViewModel majorPlanesLegendItem;
    
    /// <summary>
    /// These trackers are held in fields so Dispose can release them.
    /// </summary>
    private readonly DynamicValueTracker<Stereonet3DPresetOptions> presetOptionsTracker;
    private readonly DynamicValueTracker<bool> contoursVisibilityTracker;
    private readonly ITrackableSetItem<DipsAPI.Stereonet3DView> stereonet3DView;

    public Stereonet3DLegendManager(
        LegendViewModel legendVM,
        BaseStereonetPropertiesLegendVM propertiesLegend,
        ContourLegendVM contourLegend,
        MajorPlanesLegendVM majorPlanesLegend,
        ContourEntity contourEntity,
        ITrackableSetItem<DipsAPI.Stereonet3DView> stereonet3DView)
    {
        // Fields are assigned before the lookups and trackers because FindLegendItem reads
        // legendVM and the update methods read stereonet3DView and contourEntity.
        this.legendVM = legendVM;
        this.propertiesLegend = propertiesLegend;
        this.contourLegend = contourLegend;
        this.majorPlanesLegend = majorPlanesLegend;
        this.contourEntity = contourEntity;
        this.stereonet3DView = stereonet3DView;

        // Cache legend item references once during construction
        propertiesLegendItem = FindLegendItem("Properties");
        // These literal titles have the same values as the Stereonet2DLegendManager constants. A
        // title that is missing from legendVM.LegendVMs makes FindLegendItem throw, which fails
        // construction.
        contourLegendItem = FindLegendItem("Contours");
        majorPlanesLegendItem = FindLegendItem("Major Planes");

        // Set up collection change event handlers to update legend visibility
        majorPlanesLegend.UserPlanesSection.Planes.CollectionChanged += OnMajorPlanesCollectionChanged;
        majorPlanesLegend.MeanSetPlanesSection.Planes.CollectionChanged += OnMajorPlanesCollectionChanged;
        majorPlanesLegend.GlobalPlanesSection.Planes.CollectionChanged += OnMajorPlanesCollectionChanged;

        // Set up dynamic value trackers to update legend visibility when properties change
        var presetOptionsDV = DynamicValue.CachedDV(stereonet3DView.Map(x => x.PresetOptions));
        // A preset change recomputes all three entries, since each reads its own flag from
        // PresetOptions.
        presetOptionsTracker = new DynamicValueTracker<Stereonet3DPresetOptions>(
            presetOptionsDV, 
            _ => UpdateAllLegendVisibilities());

        var contoursVisibilityDV = DynamicValue.DynamicValueFromINotifyProperty(contourEntity, nameof(contourEntity.IsVisible), () => contourEntity.IsVisible);
        contoursVisibilityTracker = new DynamicValueTracker<bool>(
            contoursVisibilityDV,
            _ => UpdateContoursLegendVisibility());

        // Set initial state for all legends
        UpdateAllLegendVisibilities();
    }

    /// <summary>
    /// Finds a legend item by name. Throws exception if not found.
    /// </summary>
    private LegendItemViewModel FindLegendItem(string name)
    {
        // This returns the first item whose Name matches, using a linear scan that runs only
        // during construction.
        foreach (var item in legendVM.LegendVMs)
        {
            if (item.Name == name)
                return item;
        }
        throw new InvalidOperationException($"Legend item '{name}' not found");
    }

    // Event handlers for collection changes
    private void OnMajorPlanesCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // The handler ignores its arguments and recomputes from the current counts, so any kind of
        // collection change gives the same result.
        UpdateMajorPlanesLegendVisibility();
    }

    private void UpdateAllLegendVisibilities()
    {
        UpdatePropertiesLegendVisibility();
        UpdateContoursLegendVisibility();
        UpdateMajorPlanesLegendVisibility();
    }

    // :-) Update methods for each legend type using cached references
    private void UpdatePropertiesLegendVisibility()
    {
        // The Properties entry follows the preset flag alone.
        propertiesLegendItem.IsVisible = stereonet3DView.Value.PresetOptions.ShowPropertiesLegend;
    }

    private void UpdateContoursLegendVisibility()
    {
        var presetShow = stereonet3DView.Value.PresetOptions.ShowContoursLegend;
        // The Contours entry shows only while both the preset flag and the contour entity's
        // IsVisible are true.
        contourLegendItem.IsVisible = presetShow && contourEntity.IsVisible;
    }

    private void UpdateMajorPlanesLegendVisibility()
    {
        var presetShow = stereonet3DView.Value.PresetOptions.ShowMajorPlanesLegend;
        // For example, counts of 1, 0 and 0 give 1, which is greater than 0, so the entry shows if
        // the preset allows it. If all three are empty, the entry is hidden.
        var hasItems = majorPlanesLegend.UserPlanesSection.Planes.Count + 
                       majorPlanesLegend.MeanSetPlanesSection.Planes.Count + 
                       majorPlanesLegend.GlobalPlanesSection.Planes.Count > 0;
        majorPlanesLegendItem.IsVisible = presetShow && hasItems;
    }


    public void Dispose()
    {
        // Unsubscribing the same method group from each collection removes the handlers attached
        // in the constructor.
        majorPlanesLegend.UserPlanesSection.Planes.CollectionChanged -= OnMajorPlanesCollectionChanged;
        majorPlanesLegend.MeanSetPlanesSection.Planes.CollectionChanged -= OnMajorPlanesCollectionChanged;
        majorPlanesLegend.GlobalPlanesSection.Planes.CollectionChanged -= OnMajorPlanesCollectionChanged;
        presetOptionsTracker.Dispose();
        contoursVisibilityTracker.Dispose();
    }
}
