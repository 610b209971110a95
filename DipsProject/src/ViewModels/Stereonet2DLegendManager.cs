/*
 * Shows or hides six entries of a 2D stereonet legend panel. Each entry's visibility is the view's
 * preset flag for that legend ANDed with extra conditions: whether its legend has items, whether
 * the related entity is visible, and, for intersections, whether the intersection type qualifies.
 * The constructor finds and caches the six entries by title, attaches collection-change handlers,
 * creates trackers over the preset options and entity properties, and then sets the initial state.
 * Each trigger recomputes only the entry it affects, except a preset change, which recomputes all
 * six. Dispose detaches every handler and disposes every tracker.
 */
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.ViewModels.Legends;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

public partial class Stereonet2DLegendManager : IDisposable
{
    // Public constants for legend titles
    public const string PROPERTIES_LEGEND_TITLE = "Properties";
    /// <summary>
    /// These titles must equal the Name of an item in legendVM.LegendVMs exactly, because
    /// FindLegendItem compares with string ==, which is ordinal and case-sensitive. Changing a
    /// title here without changing the item's name makes the constructor throw.
    /// </summary>
    public const string SYMBOLS_LEGEND_TITLE = "Symbols";
    public const string CONTOURS_LEGEND_TITLE = "Contours";
    public const string MAJOR_PLANES_LEGEND_TITLE = "Major Planes";
    public const string MAJOR_PLANE_INTERSECTIONS_LEGEND_TITLE = "Major Plane Intersections";
    public const string KINEMATIC_ANALYSIS_LEGEND_TITLE = "Kinematic Analysis";
    
    /// <summary>
    /// The sub-legend view models supply the collections whose counts decide whether an entry
    /// shows. The entity fields supply the IsVisible and IntersectionType values the update methods
    /// read.
    /// </summary>
    private readonly LegendViewModel legendVM;
    private readonly BaseStereonetPropertiesLegendVM propertiesLegend;
    private readonly SymbolsLegendVM symbolsLegend;
    private readonly ContourLegendVM contourLegend;
    private readonly MajorPlanesLegendVM majorPlanesLegend;
    private readonly MajorIntersectionsLegendVM majorIntersectionsLegend;
    private readonly KinematicAnalysisLegendVM kinematicAnalysisLegend;
    private readonly IntersectionEntity intersectionEntity;
    private readonly KinematicAnalysisEntity kinematicAnalysisEntity;
    private readonly ContourEntity contourEntity;
    
    // Cached legend item references to avoid expensive lookups
    private readonly LegendItemViewModel propertiesLegendItem;
    private readonly LegendItemViewModel symbolsLegendItem;
    private readonly LegendItemViewModel contourLegendItem;
    private readonly LegendItemViewModel majorPlanesLegendItem;
    private readonly LegendItemViewModel majorIntersectionsLegendItem;
    private readonly LegendItemViewModel kinematicAnalysisLegendItem;
    
    /// <summary>
    /// The trackers are kept in fields so Dispose can release them. Each one is given a callback
    /// that recomputes one or all entries.
    /// </summary>
    private readonly DynamicValueTracker<Stereonet2DPresetOptions> presetOptionsTracker;
    private readonly DynamicValueTracker<bool> contoursVisibilityTracker;
    private readonly DynamicValueTracker<(eIntersectionType IntersectionType, bool IsVisible)> majorIntersectionsTypeAndVisibilityTracker;
    private readonly DynamicValueTracker<bool> majorIntersectionsVisibilityTracker;
    private readonly DynamicValueTracker<bool> kinematicAnalysisVisibilityTracker;
    private readonly ITrackableSetItem<DipsAPI.Stereonet2DView> stereonet2DView;

    public Stereonet2DLegendManager(
        LegendViewModel legendVM,
        BaseStereonetPropertiesLegendVM propertiesLegend,
        SymbolsLegendVM symbolsLegend,
        ContourLegendVM contourLegend,
        MajorPlanesLegendVM majorPlanesLegend,
        MajorIntersectionsLegendVM majorIntersectionsLegend,
        KinematicAnalysisLegendVM kinematicAnalysisLegend,
        ContourEntity contourEntity,
        IntersectionEntity intersectionEntity,
        KinematicAnalysisEntity kinematicAnalysisEntity,
        ITrackableSetItem<Stereonet2DView> stereonet2DView)
    {
        // All fields are assigned first because FindLegendItem reads legendVM, and every Update
        // method reads the entities, the legend collections and stereonet2DView.
        this.legendVM = legendVM;
        this.propertiesLegend = propertiesLegend;
        this.symbolsLegend = symbolsLegend;
        this.contourLegend = contourLegend;
        this.majorPlanesLegend = majorPlanesLegend;
        this.majorIntersectionsLegend = majorIntersectionsLegend;
        this.kinematicAnalysisLegend = kinematicAnalysisLegend;
        this.contourEntity = contourEntity;
        this.intersectionEntity = intersectionEntity;
        this.kinematicAnalysisEntity = kinematicAnalysisEntity;
        this.stereonet2DView = stereonet2DView;

        // Cache legend item references once during construction
        propertiesLegendItem = FindLegendItem(PROPERTIES_LEGEND_TITLE);
        // If any of the six titles is missing, FindLegendItem throws InvalidOperationException
        // here, so construction fails before any handler or tracker is attached.
        symbolsLegendItem = FindLegendItem(SYMBOLS_LEGEND_TITLE);
        contourLegendItem = FindLegendItem(CONTOURS_LEGEND_TITLE);
        majorPlanesLegendItem = FindLegendItem(MAJOR_PLANES_LEGEND_TITLE);
        majorIntersectionsLegendItem = FindLegendItem(MAJOR_PLANE_INTERSECTIONS_LEGEND_TITLE);
        kinematicAnalysisLegendItem = FindLegendItem(KINEMATIC_ANALYSIS_LEGEND_TITLE);

        // Set up collection change event handlers to update legend visibility
        symbolsLegend.Items.CollectionChanged += OnSymbolsCollectionChanged;
        // One handler serves all three plane collections because the Major Planes entry depends on
        // their combined count, so a change in any of them needs the same recomputation.
        majorPlanesLegend.UserPlanesSection.Planes.CollectionChanged += OnMajorPlanesCollectionChanged;
        majorPlanesLegend.MeanSetPlanesSection.Planes.CollectionChanged += OnMajorPlanesCollectionChanged;
        majorPlanesLegend.GlobalPlanesSection.Planes.CollectionChanged += OnMajorPlanesCollectionChanged;
        majorIntersectionsLegend.Intersections.CollectionChanged += OnMajorIntersectionsCollectionChanged;
        kinematicAnalysisLegend.Items.CollectionChanged += OnKinematicAnalysisCollectionChanged;

        // Set up dynamic value trackers to update legend visibility when properties change
        var presetOptionsDV =
            DynamicValue.CachedDV(stereonet2DView.Map(x => x.PresetOptions));
        // A preset change recomputes every entry, because each update method reads its own flag
        // from PresetOptions.
        presetOptionsTracker = new DynamicValueTracker<Stereonet2DPresetOptions>(
            presetOptionsDV, 
            _ => UpdateAllLegendVisibilities());

        var contoursVisibilityDV =
            DynamicValue.DynamicValueFromINotifyProperty(contourEntity, nameof(contourEntity.IsVisible),
                () => contourEntity.IsVisible);
        contoursVisibilityTracker = new DynamicValueTracker<bool>(
            contoursVisibilityDV,
            _ => UpdateContoursLegendVisibility());

        // Only IntersectionType is named as the watched property here, so a second tracker below
        // watches IsVisible; the tuple still reads both values.
        var majorIntersectionsTypeAndVisibilityDV =
            DynamicValue.DynamicValueFromINotifyProperty((intersectionEntity),
                nameof(intersectionEntity.IntersectionType),
                () => (intersectionEntity.IntersectionType, intersectionEntity.IsVisible));
        // Both intersection trackers call the same update. That method rereads the type and
        // visibility from intersectionEntity rather than using the tracked tuple.
        majorIntersectionsTypeAndVisibilityTracker =
            new DynamicValueTracker<(eIntersectionType IntersectionType, bool IsVisible)>(
                majorIntersectionsTypeAndVisibilityDV,
                _ => UpdateMajorIntersectionsLegendVisibility());

        var majorIntersectionsVisibilityDV =
            DynamicValue.DynamicValueFromINotifyProperty(intersectionEntity, nameof(intersectionEntity.IsVisible),
                () => intersectionEntity.IsVisible);
        majorIntersectionsVisibilityTracker = new DynamicValueTracker<bool>(
            majorIntersectionsVisibilityDV,
            _ => UpdateMajorIntersectionsLegendVisibility());

        var kinematicAnalysisVisibilityDV =
            DynamicValue.DynamicValueFromINotifyProperty(kinematicAnalysisEntity, nameof(kinematicAnalysisEntity.IsVisible),
                () => kinematicAnalysisEntity.IsVisible);
        kinematicAnalysisVisibilityTracker = new DynamicValueTracker<bool>(
            kinematicAnalysisVisibilityDV,
            _ => UpdateKinematicAnalysisLegendVisibility());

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
    private void OnSymbolsCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // The collection handlers ignore sender and event args and recompute from current counts.
        // An add, remove, replace or reset therefore gives the same result.
        UpdateSymbolsLegendVisibility();
    }

    private void OnMajorPlanesCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        UpdateMajorPlanesLegendVisibility();
    }

    private void OnMajorIntersectionsCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        UpdateMajorIntersectionsLegendVisibility();
    }

    private void OnKinematicAnalysisCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        UpdateKinematicAnalysisLegendVisibility();
    }

    /// <summary>
    /// Each method writes a different cached entry, so the call order does not affect the outcome.
    /// </summary>
    private void UpdateAllLegendVisibilities()
    {
        UpdatePropertiesLegendVisibility();
        UpdateSymbolsLegendVisibility();
        UpdateContoursLegendVisibility();
        UpdateMajorPlanesLegendVisibility();
        UpdateMajorIntersectionsLegendVisibility();
        UpdateKinematicAnalysisLegendVisibility();
    }

    // :-) Update methods for each legend type using cached references
    private void UpdatePropertiesLegendVisibility()
    {
        // The Properties entry depends only on the preset flag and has no content check.
        propertiesLegendItem.IsVisible = stereonet2DView.Value.PresetOptions.ShowPropertiesLegend;
    }

    private void UpdateSymbolsLegendVisibility()
    {
        var presetShow = stereonet2DView.Value.PresetOptions.ShowSymbolsLegend;
        // An empty symbols list hides the entry even when the preset says to show it.
        var hasItems = symbolsLegend.Items.Count > 0;
        symbolsLegendItem.IsVisible = presetShow && hasItems;
    }

    private void UpdateContoursLegendVisibility()
    {
        var presetShow = stereonet2DView.Value.PresetOptions.ShowContoursLegend;
        contourLegendItem.IsVisible = presetShow && contourEntity.IsVisible;
    }

    private void UpdateMajorPlanesLegendVisibility()
    {
        var presetShow = stereonet2DView.Value.PresetOptions.ShowMajorPlanesLegend;
        // For example, user 0, mean-set 2 and global 0 give a total of 2, which is greater than 0,
        // so the entry shows if the preset flag is set. If all three are empty, the entry is
        // hidden.
        var hasItems = majorPlanesLegend.UserPlanesSection.Planes.Count + 
                       majorPlanesLegend.MeanSetPlanesSection.Planes.Count + 
                       majorPlanesLegend.GlobalPlanesSection.Planes.Count > 0;
        majorPlanesLegendItem.IsVisible = presetShow && hasItems;
    }

    private void UpdateMajorIntersectionsLegendVisibility()
    {
        var presetShow = stereonet2DView.Value.PresetOptions.ShowMajorIntersectionsLegend;
        // Only these three intersection types qualify. Any other type hides the entry even when
        // there are items and the entity is visible.
        var isCorrectType = intersectionEntity.IntersectionType == eIntersectionType.MeanSetPlaneIntersections ||
                            intersectionEntity.IntersectionType == eIntersectionType.UserPlaneIntersections ||
                            intersectionEntity.IntersectionType == eIntersectionType.MeanSetPlaneAndUserPlaneIntersections;
        var hasItems = majorIntersectionsLegend.Intersections.Count > 0;
        // The entry shows only when all four conditions hold, so turning off the entity or
        // emptying the list hides it.
        majorIntersectionsLegendItem.IsVisible = presetShow && isCorrectType && hasItems && intersectionEntity.IsVisible;
    }

    private void UpdateKinematicAnalysisLegendVisibility()
    {
        var presetShow = stereonet2DView.Value.PresetOptions.ShowKinematicAnalysisLegend;
        var hasItems = kinematicAnalysisLegend.Items.Count > 0;
        // The entry needs the preset flag, a visible kinematic analysis entity and at least one
        // legend item.
        kinematicAnalysisLegendItem.IsVisible = presetShow && kinematicAnalysisEntity.IsVisible && hasItems;
    }


    public void Dispose()
    {
        // Removing the same method groups that were added in the constructor detaches the
        // handlers. The plane handler is removed from each of its three collections.
        symbolsLegend.Items.CollectionChanged -= OnSymbolsCollectionChanged;
        majorPlanesLegend.UserPlanesSection.Planes.CollectionChanged -= OnMajorPlanesCollectionChanged;
        majorPlanesLegend.MeanSetPlanesSection.Planes.CollectionChanged -= OnMajorPlanesCollectionChanged;
        majorPlanesLegend.GlobalPlanesSection.Planes.CollectionChanged -= OnMajorPlanesCollectionChanged;
        majorIntersectionsLegend.Intersections.CollectionChanged -= OnMajorIntersectionsCollectionChanged;
        kinematicAnalysisLegend.Items.CollectionChanged -= OnKinematicAnalysisCollectionChanged;
        presetOptionsTracker.Dispose();
        contoursVisibilityTracker.Dispose();
        majorIntersectionsTypeAndVisibilityTracker.Dispose();
        majorIntersectionsVisibilityTracker.Dispose();
        kinematicAnalysisVisibilityTracker.Dispose();
    }
}
