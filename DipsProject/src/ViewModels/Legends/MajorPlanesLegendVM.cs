/*
 * Builds a three-section legend of plane orientations: user planes, the mean planes of sets with
 * their Fisher K, and the optional global mean and best-fit planes. The constructor creates the
 * fixed sections and connects the weighting and reporting-convention values through trackers. It
 * also subscribes to both child collections, to each existing child's PropertyChanged and to the
 * global entities, then fills everything once. Every trigger rebuilds a whole section from the
 * managers' current state instead of patching single rows. The collection handlers move per-item
 * subscriptions as children are added or removed, so Dispose can detach from whatever children are
 * present when it runs.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using TrendPlunge = DipsData.BearingData.TrendPlunge;

namespace DipsProject.ViewModels.Legends;

/// <summary>
/// ViewModel for the Major Planes legend panel.
/// Displays a table of planes with trend/plunge, and optional Fisher K for mean planes.
/// </summary>
public partial class MajorPlanesLegendVM : ObservableObject, IDisposable
{
    private readonly UserPlaneManager userPlaneManager;
    private readonly SetManager setManager;
    /// <summary>
    /// May be null, like the best-fit entity below; every use is guarded, and a null entity simply
    /// contributes no row to the global section.
    /// </summary>
    private readonly GlobalMeanPlaneEntity? globalMeanPlaneEntity;
    private readonly GlobalBestFitPlaneEntity? globalBestFitPlaneEntity;
    /// <summary>
    /// Weighting changes only the row names in the mean-set and global sections, while a convention
    /// change affects the headers and every orientation value.
    /// </summary>
    private readonly DynamicValueTracker<bool> isWeightedTracker;
    private readonly DynamicValueTracker<eOrientationConvention> reportingConventionTracker;
    private readonly DynamicValue<bool> isWeighted;
    private readonly DynamicValue<eOrientationConvention> reportingConvention;

    /// <summary>
    /// Set from SphericalConverter's short labels in UpdateOrientationHeaders, which the
    /// constructor reaches through UpdateAllSections, so it holds a value once construction ends.
    /// </summary>
    [ObservableProperty]
    private string orient1Header;

    [ObservableProperty]
    private string orient2Header;

    [ObservableProperty]
    private string fisherKHeader = "Fisher K";

    /// <summary>
    /// Creates a new MajorPlanesLegendVM.
    /// </summary>
    /// <param name="userPlaneManager">The user plane manager.</param>
    /// <param name="setManager">The set manager.</param>
    /// <param name="globalMeanPlaneEntity">The global mean plane entity (optional).</param>
    /// <param name="globalBestFitPlaneEntity">The global best fit plane entity (optional).</param>
    /// <param name="isWeighted">Whether measurements are weighted.</param>
    /// <param name="reportingConvention">The reporting convention.</param>
    public MajorPlanesLegendVM(
        UserPlaneManager userPlaneManager,
        SetManager setManager,
        GlobalMeanPlaneEntity? globalMeanPlaneEntity,
        GlobalBestFitPlaneEntity? globalBestFitPlaneEntity,
        DynamicValue<bool> isWeighted,
        DynamicValue<eOrientationConvention> reportingConvention)
    {
        this.userPlaneManager = userPlaneManager;
        this.setManager = setManager;
        this.globalMeanPlaneEntity = globalMeanPlaneEntity;
        this.globalBestFitPlaneEntity = globalBestFitPlaneEntity;
        this.isWeighted = isWeighted;
        this.reportingConvention = reportingConvention;

        UserPlanesSection = new MajorPlanesSectionVM("User Planes", showFisherKColumn: false);
        MeanSetPlanesSection = new MajorPlanesSectionVM("Mean Set Planes", showFisherKColumn: true);
        GlobalPlanesSection = new MajorPlanesSectionVM("Global Planes", showFisherKColumn: false);

        // Holds the same three instances that the section properties expose, so rebuilding one
        // section's Planes is visible through Sections; the order here is the display order.
        Sections = new ObservableCollection<MajorPlanesSectionVM>
        {
            UserPlanesSection,
            MeanSetPlanesSection,
            GlobalPlanesSection
        };

        isWeightedTracker = new DynamicValueTracker<bool>(
            isWeighted,
            HandleWeightedChanged);

        reportingConventionTracker = new DynamicValueTracker<eOrientationConvention>(
            reportingConvention,
            HandleReportingConventionChanged);

        // Subscribe to collection changes
        userPlaneManager.UserPlaneGroupEntity.ChildEntities.CollectionChanged += OnUserPlanesCollectionChanged;
        // Together with the two loops below, these collection handlers keep the per-child
        // PropertyChanged subscriptions in step with additions and removals.
        setManager.SetGroupEntity.ChildEntities.CollectionChanged += OnMeanSetPlanesCollectionChanged;

        // Subscribe to individual entity changes
        foreach (var userPlane in userPlaneManager.UserPlaneGroupEntity.ChildEntities)
        {
            if(userPlane is INotifyPropertyChanged npc)
                npc.PropertyChanged += OnUserPlanePropertyChanged;
        }

        foreach (var set in setManager.SetGroupEntity.ChildEntities)
        {
            if(set is INotifyPropertyChanged npc)
                npc.PropertyChanged += OnSetPropertyChanged;
        }

        if (globalMeanPlaneEntity != null)
        {
            globalMeanPlaneEntity.PropertyChanged += OnGlobalMeanPlaneChanged;
        }

        if (globalBestFitPlaneEntity != null)
        {
            globalBestFitPlaneEntity.PropertyChanged += OnGlobalBestFitPlaneChanged;
        }

        // Runs after every subscription is in place, so the first fill reflects the current state
        // of all sources.
        UpdateAllSections();
    }

    /// <summary>
    /// Gets all the plane sections.
    /// </summary>
    public ObservableCollection<MajorPlanesSectionVM> Sections { get; }

    /// <summary>
    /// Gets the User Planes section.
    /// </summary>
    public MajorPlanesSectionVM UserPlanesSection { get; }

    /// <summary>
    /// Gets the Mean Set Planes section.
    /// </summary>
    public MajorPlanesSectionVM MeanSetPlanesSection { get; }

    /// <summary>
    /// Gets the Global Planes section.
    /// </summary>
    public MajorPlanesSectionVM GlobalPlanesSection { get; }

    /// <summary>
    /// User planes are not rebuilt here because their names never get the "(W)" suffix.
    /// </summary>
    private void HandleWeightedChanged(bool weighted)
    {
        UpdateMeanSetPlanesSection();
        UpdateGlobalPlanesSection();
    }

    /// <summary>
    /// Headers and all three sections depend on the convention, so everything is refreshed.
    /// </summary>
    private void HandleReportingConventionChanged(eOrientationConvention convention)
    {
        UpdateOrientationHeaders();
        UpdateAllSections();
    }

    /// <summary>
    /// Detaches from removed children before attaching to added ones, so a replaced item ends with
    /// one handler. The user section is then rebuilt, because adding or removing a plane changes
    /// the rows whatever its properties are.
    /// </summary>
    private void OnUserPlanesCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Unsubscribe from old items
        if (e.OldItems != null)
        {
            foreach (var oldItem in e.OldItems)
            {
                if (oldItem is INotifyPropertyChanged item)
                    item.PropertyChanged -= OnUserPlanePropertyChanged;
            }
        }

        // Subscribe to new items
        if (e.NewItems != null)
        {
            foreach (var newItem in e.NewItems)
            {
                if (newItem is INotifyPropertyChanged item)
                    item.PropertyChanged += OnUserPlanePropertyChanged;
            }
        }

        UpdateUserPlanesSection();
    }

    /// <summary>
    /// Follows the same pattern as the user-plane handler, but for sets, and rebuilds only the
    /// mean-set section.
    /// </summary>
    private void OnMeanSetPlanesCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Unsubscribe from old items
        if (e.OldItems != null)
        {
            foreach (var oldItem in e.OldItems)
            {
                if (oldItem is INotifyPropertyChanged item)
                    item.PropertyChanged -= OnSetPropertyChanged;
            }
        }

        // Subscribe to new items
        if (e.NewItems != null)
        {
            foreach (var newItem in e.NewItems)
            {
                if (newItem is INotifyPropertyChanged item)
                    item.PropertyChanged += OnSetPropertyChanged;
            }
        }

        UpdateMeanSetPlanesSection();
    }

    private void OnUserPlanePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Name, Color and the two visibility flags are matched as literal strings, while Plane is
        // matched through nameof; any other property change leaves the section untouched.
        if (e.PropertyName is "Name" or "Color" or "IsVisible" or "IsParentVisible" or nameof(PlaneEntity.Plane))
        {
            UpdateUserPlanesSection();
        }
    }

    private void OnSetPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // IsEditing and SetResults are included because the mean-set filter depends on both: a set
        // being edited is listed even when hidden, and a set without results is dropped.
        if (e.PropertyName is "Name" or "Color" or "IsVisible" or "IsParentVisible" or nameof(SetEntity.IsEditing) or nameof(SetEntity.SetResults))
        {
            UpdateMeanSetPlanesSection();
        }
    }

    private void OnGlobalMeanPlaneChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only visibility, color and plane changes matter here, because the row labels are fixed
        // text chosen in UpdateGlobalPlanesSection.
        if (e.PropertyName is nameof(GlobalMeanPlaneEntity.IsVisible) or "Color" or "Plane")
        {
            UpdateGlobalPlanesSection();
        }
    }

    private void OnGlobalBestFitPlaneChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(GlobalBestFitPlaneEntity.IsVisible) or "Color" or "Plane")
        {
            UpdateGlobalPlanesSection();
        }
    }

    private void UpdateAllSections()
    {
        // Headers are refreshed first, and each section then formats its angles with the same
        // current convention.
        UpdateOrientationHeaders();
        UpdateUserPlanesSection();
        UpdateMeanSetPlanesSection();
        UpdateGlobalPlanesSection();
    }

    private void UpdateOrientationHeaders()
    {
        // Each header is the convention's short label with a degree unit appended, so a label "X"
        // becomes "X (°)".
        var (label1, label2) = SphericalConverter.GetShortLabels(reportingConvention.Value);
        Orient1Header = $"{label1} (°)";
        Orient2Header = $"{label2} (°)";
    }

    private void UpdateUserPlanesSection()
    {
        UserPlanesSection.Planes.Clear();

        // Only effectively visible PlaneEntity children are listed, sorted by name; OfType skips
        // children of any other type.
        var userPlanes = userPlaneManager.UserPlaneGroupEntity.ChildEntities
            .OfType<PlaneEntity>()
            .Where(p => p.IsEffectivelyVisible)
            .OrderBy(p => p.Name)
            .ToList();

        foreach (var plane in userPlanes)
        {
            // The orientation comes from the plane's pole bearing, which GetOrientationStrings
            // converts to the reporting convention.
            var (orient1, orient2) = GetOrientationStrings(plane.Plane.GetPoleBearing());

            var item = new MajorPlaneItemVM(
                plane.Name,
                plane.Color,
                orient1,
                orient2,
                fisherK: string.Empty);  // No Fisher K for user planes

            UserPlanesSection.Planes.Add(item);
        }

        // An empty section is marked not visible, so the view can hide it instead of showing an
        // empty table; the other two sections follow the same rule.
        UserPlanesSection.IsVisible = UserPlanesSection.Planes.Count > 0;
    }

    private void UpdateMeanSetPlanesSection()
    {
        MeanSetPlanesSection.Planes.Clear();

        // A set is listed when it is effectively visible or currently being edited, and only if it
        // has results.
        var meanSetPlanes = setManager.SetGroupEntity.ChildEntities
            .OfType<SetEntity>()
            .Where(s => (s.IsEffectivelyVisible || s.IsEditing) && s.SetResults.HasValue)
            .OrderBy(s => s.Name)
            .ToList();

        // Read once, so every row of this rebuild uses the same weighting state.
        bool isWeightedValue = isWeighted.Value;

        foreach (var setEntity in meanSetPlanes)
        {
            if (!setEntity.SetResults.HasValue)
                continue;

            var setResults = setEntity.SetResults.Value;

            // A set whose results lack a mean plane or statistics produces no row at all rather
            // than a partial one.
            if (!setResults.MeanSetPlane.HasValue || !setResults.SetStatistics.HasValue)
                continue;

            var (orient1, orient2) = GetOrientationStrings(setResults.MeanSetPlane.Value.GetPoleBearing());
            string fisherK = GetFisherKString(setResults.SetStatistics.Value.FisherK);

            // Add "(W)" suffix if weighted
            string name = setEntity.Name;

            // A set named "Set 1" is shown as "Set 1 (W)" while weighting is on.
            if (isWeightedValue)
            {
                name += " (W)";
            }

            var item = new MajorPlaneItemVM(
                name,
                setEntity.Color,
                orient1,
                orient2,
                fisherK);

            MeanSetPlanesSection.Planes.Add(item);
        }

        MeanSetPlanesSection.IsVisible = MeanSetPlanesSection.Planes.Count > 0;
    }

    private void UpdateGlobalPlanesSection()
    {
        GlobalPlanesSection.Planes.Clear();

        // Add Global Mean Plane if visible
        if (globalMeanPlaneEntity != null && globalMeanPlaneEntity.IsVisible)
        {
            // A visible global plane that has no computed plane value adds no row; the best-fit
            // block below follows the same rule.
            if (globalMeanPlaneEntity.Plane.HasValue)
            {
                var poleBearing = globalMeanPlaneEntity.Plane.Value.GetPoleBearing();
                var (orient1, orient2) = GetOrientationStrings(poleBearing);

                // The weighting state is read at rebuild time, which is why HandleWeightedChanged
                // must rebuild this section.
                string name = isWeighted.Value ? "Global Mean (W)" : "Global Mean";

                var item = new MajorPlaneItemVM(
                    name,
                    globalMeanPlaneEntity.Color,
                    orient1,
                    orient2,
                    fisherK: "");  // No Fisher K stored on plane

                GlobalPlanesSection.Planes.Add(item);
            }
        }

        // Add Global Best Fit Plane if visible
        if (globalBestFitPlaneEntity != null && globalBestFitPlaneEntity.IsVisible)
        {
            if (globalBestFitPlaneEntity.Plane.HasValue)
            {
                var poleBearing = globalBestFitPlaneEntity.Plane.Value.GetPoleBearing();
                var (orient1, orient2) = GetOrientationStrings(poleBearing);

                string name = isWeighted.Value ? "Global Best Fit (W)" : "Global Best Fit";

                var item = new MajorPlaneItemVM(
                    name,
                    globalBestFitPlaneEntity.Color,
                    orient1,
                    orient2,
                    fisherK: "");  // No Fisher K stored on plane

                GlobalPlanesSection.Planes.Add(item);
            }
        }

        GlobalPlanesSection.IsVisible = GlobalPlanesSection.Planes.Count > 0;
    }

    /// <summary>
    /// Corrects the pole bearing with negative plunge disallowed, converts it to the current
    /// reporting convention and rounds each angle to whole degrees, so 45.2 gives "45".
    /// </summary>
    private (string, string) GetOrientationStrings(TrendPlunge poleBearing)
    {
        // Convert internally-stored FZ-up bearing to reporting convention
        var (orient1Deg, orient2Deg) = SphericalConverter.ConvertFromTrendPlunge(
            TrendPlunge.GetCorrectedTrendPlunge(poleBearing, false),
            reportingConvention.Value);

        return ($"{orient1Deg:F0}", $"{orient2Deg:F0}");
    }

    private string GetFisherKString(double fisherK)
    {
        // F4 keeps four decimals, so a Fisher K of 12.3 becomes "12.3000".
        return $"{fisherK:F4}";
    }


    /// <summary>
    /// Reverses the constructor's subscriptions. Per-item handlers are removed from the children
    /// present now, which the collection handlers have kept matching the set of subscribed items.
    /// </summary>
    public void Dispose()
    {
        userPlaneManager.UserPlaneGroupEntity.ChildEntities.CollectionChanged -= OnUserPlanesCollectionChanged;
        setManager.SetGroupEntity.ChildEntities.CollectionChanged -= OnMeanSetPlanesCollectionChanged;
        foreach (var userPlane in userPlaneManager.UserPlaneGroupEntity.ChildEntities)
        {
            if (userPlane is INotifyPropertyChanged npc)
                npc.PropertyChanged -= OnUserPlanePropertyChanged;
        }
        foreach (var set in setManager.SetGroupEntity.ChildEntities)
        {
            if (set is INotifyPropertyChanged npc)
                npc.PropertyChanged -= OnSetPropertyChanged;
        }
        if (globalMeanPlaneEntity != null)
            globalMeanPlaneEntity.PropertyChanged -= OnGlobalMeanPlaneChanged;
        if (globalBestFitPlaneEntity != null)
            globalBestFitPlaneEntity.PropertyChanged -= OnGlobalBestFitPlaneChanged;
    }
}
