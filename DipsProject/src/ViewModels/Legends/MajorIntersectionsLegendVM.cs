/*
 * Builds the rows of a legend table that lists plane-pair intersections and the orientation of
 * each intersection line. The constructor creates the empty Intersections collection and registers
 * HandleWeightedChanged as the weighting tracker's callback. It then subscribes to the entity's
 * property changes and fills the list once. Each later trigger clears the list and rebuilds it
 * from intersectionEntity. Rows appear only for the three mean-set and user plane intersection
 * types, sorted by their "name1 / name2" label, and Dispose detaches the entity handler.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.IntersectionData;
using LORRAVIA.CommonCode;
using TrendPlunge = DipsData.BearingData.TrendPlunge;

namespace DipsProject.ViewModels.Legends;

/// <summary>
/// ViewModel for the Major Intersections legend panel.
/// Displays a table of intersection data with trend/plunge.
/// </summary>
public partial class MajorIntersectionsLegendVM : ObservableObject, IDisposable
{
    private readonly IntersectionEntity intersectionEntity;
    private readonly DynamicValueTracker<bool> isWeightedTracker;
    private readonly DynamicValue<bool> isWeighted;

    [ObservableProperty]
    private string orient1Header = "Trend (°)";

    [ObservableProperty]
    private string orient2Header = "Plunge (°)";

    /// <summary>
    /// Creates a new MajorIntersectionsLegendVM.
    /// </summary>
    /// <param name="intersectionEntity">The intersection entity to display.</param>
    /// <param name="isWeighted">Whether measurements are weighted.</param>
    /// <param name="reportingConvention">The reporting convention.</param>
    public MajorIntersectionsLegendVM(
        IntersectionEntity intersectionEntity,
        DynamicValue<bool> isWeighted,
        DynamicValue<eOrientationConvention> reportingConvention)
    {
        this.intersectionEntity = intersectionEntity;
        this.isWeighted = isWeighted;

        // This collection must exist before UpdateIntersections runs below, because every rebuild
        // starts by clearing it. The same instance is kept for the object's lifetime, so bindings
        // to it stay attached across rebuilds.
        Intersections = new ObservableCollection<MajorIntersectionItemVM>();

        isWeightedTracker = new DynamicValueTracker<bool>(
            isWeighted,
            HandleWeightedChanged);

        intersectionEntity.PropertyChanged += OnIntersectionEntityPropertyChanged;

        UpdateIntersections();
    }

    /// <summary>
    /// Gets the collection of intersection items.
    /// </summary>
    public ObservableCollection<MajorIntersectionItemVM> Intersections { get; }

    private void HandleWeightedChanged(bool weighted)
    {
        UpdateIntersections();
    }

    private void OnIntersectionEntityPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only changes to the intersection list, the intersection type or visibility trigger a
        // rebuild; any other property name is ignored.
        if (e.PropertyName is nameof(IntersectionEntity.Intersections)
            or nameof(IntersectionEntity.IntersectionType)
            or nameof(IntersectionEntity.IsVisible))
        {
            UpdateIntersections();
        }
    }

    private void UpdateIntersections()
    {
        // Clearing first means that a non-major intersection type, or an empty intersection list,
        // leaves the table empty rather than showing rows from the previous state.
        Intersections.Clear();

        // Only show for Major Intersection types
        if (!IsMajorIntersectionType())
            return;

        // Sort by name for consistent display
        var sortedIntersections = intersectionEntity.Intersections
            .OrderBy(i => GetIntersectionName(i))
            .ToList();

        foreach (var intersection in sortedIntersections)
        {
            // Get plane names from the intersection
            var plane1 = intersection.PlanePair.Item1;
            var plane2 = intersection.PlanePair.Item2;

            string name1 = GetPlaneName(plane1);
            string name2 = GetPlaneName(plane2);

            // A pair whose planes carry the IDs "J1" and "J2" gives "J1 / J2". GetIntersectionName
            // builds the same text for the sort key, so the sort order matches the displayed
            // label.
            string intersectionName = $"{name1} / {name2}";

            // Get trend/plunge orientation
            var (orient1, orient2) = GetOrientationStrings(intersection);

            var item = new MajorIntersectionItemVM(
                intersectionName,
                orient1,
                orient2);

            Intersections.Add(item);
        }
    }

    private bool IsMajorIntersectionType()
    {
        var type = intersectionEntity.IntersectionType;
        return type == eIntersectionType.MeanSetPlaneIntersections ||
               type == eIntersectionType.UserPlaneIntersections ||
               type == eIntersectionType.MeanSetPlaneAndUserPlaneIntersections;
    }

    private string GetIntersectionName(Intersection<Planar> intersection)
    {
        var plane1 = intersection.PlanePair.Item1;
        var plane2 = intersection.PlanePair.Item2;
        string name1 = GetPlaneName(plane1);
        string name2 = GetPlaneName(plane2);
        return $"{name1} / {name2}";
    }

    private string GetPlaneName(TrendPlunge plane)
    {
        // Mean set planes take the ID of their set when that set is a SetWithID, and other planes
        // use their own ID if they are a PlaneWithID. Anything else is labelled "Unknown", so two
        // such planes produce identical labels.
        if (plane is MeanSetPlane msp && msp.Set is SetWithID withId)
            return withId.ID;
        if (plane is PlaneWithID planeWithId)
            return planeWithId.ID;
        return "Unknown";
    }

    /// <summary>
    /// Builds a trend/plunge from the intersection line's bearings and passes it through
    /// GetCorrectedTrendPlunge with negative plunge disallowed. The result is formatted directly as
    /// trend and plunge, matching the fixed column headers.
    /// </summary>
    private (string, string) GetOrientationStrings(Intersection<Planar> intersection)
    {
        // For major intersections, we want the trend/plunge of the intersection line
        var trendPlunge = TrendPlunge.GetCorrectedTrendPlunge(
            new TrendPlunge(intersection.TrendBearing, intersection.PlungeBearing),
            allowNegativePlunge: false);

        var trend = trendPlunge.TrendBearing.FPAngle.GetValueAsDegrees();
        var plunge = trendPlunge.PlungeBearing.FPAngle.GetValueAsDegrees();

        // F0 rounds each angle to whole degrees, so a trend of 123.6 becomes "124".
        return ($"{trend:F0}", $"{plunge:F0}");
    }


    public void Dispose()
    {
        // Detaches the handler attached in the constructor, so the entity no longer calls into
        // this view model after it is discarded.
        intersectionEntity.PropertyChanged -= OnIntersectionEntityPropertyChanged;
    }
}
