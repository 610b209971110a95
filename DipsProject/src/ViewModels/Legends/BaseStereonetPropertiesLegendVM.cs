/*
 * Turns seven tracked values into the text and visibility of five labelled rows of a stereonet
 * properties legend. Each DynamicValueTracker calls one handler, and each handler writes only the
 * PropertyValue or IsVisible of its own PropertyItemVM field, so the handlers share no other
 * state. Two rows take input from two trackers: the minimum bias angle sets the weighting row's
 * text while the weighted flag decides whether it shows, and the has-intersections flag shows or
 * hides both intersection rows whose text comes from the type and count trackers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsComputeFlow.Data;
using DipsStereonet;
using LORRAVIA.CommonCode;
using System;
using System.Collections.ObjectModel;
using DipsAPI;

namespace DipsProject.ViewModels.Legends;

public abstract partial class BaseStereonetPropertiesLegendVM : ObservableObject, IDisposable
{
    #region Tracker Fields
    protected readonly DynamicValueTracker<eVectorMode> vectorModeTracker;
    protected readonly DynamicValueTracker<(int Count, int Entries)> vectorCountTracker;
    protected readonly DynamicValueTracker<bool> isWeightedTracker;
    protected readonly DynamicValueTracker<bool> hasIntersectionsTracker;
    protected readonly DynamicValueTracker<eIntersectionType> intersectionTypeTracker;
    protected readonly DynamicValueTracker<int> intersectionCountTracker;
    protected readonly DynamicValueTracker<double> minimumBiasAngleTracker;
    #endregion

    /// <summary>
    /// Starts empty, and nothing in this class adds the row fields below to it.
    /// </summary>
    public ObservableCollection<PropertyItemVM> PropertyVMs { get; } = [];

    #region Observable Property Fields

    /// <summary>
    /// The rows are built by field initializers, which run before the constructor body, so they
    /// already exist when the trackers make their first handler calls.
    /// </summary>
    protected PropertyItemVM _vectorMode = new("Plot Mode", "");
    protected PropertyItemVM _vectorCount = new("Vector Count", "");
    protected PropertyItemVM _weighting = new("Terzaghi Weighting", "");
    protected PropertyItemVM _intersectionMode = new("Intersection Mode", "");
    protected PropertyItemVM _intersectionCount = new("Intersection Count", "");
    #endregion

    protected BaseStereonetPropertiesLegendVM(
        DynamicValue<eVectorMode> vectorMode,
        DynamicValue<(int Count, int Entries)> vectorCount,
        DynamicValue<bool> isWeighted,
        DynamicValue<bool> hasIntersections,
        DynamicValue<eIntersectionType> intersectionType,
        DynamicValue<int> intersectionCount,
        DynamicValue<double> minimumBiasAngleDegrees)
    {
        // Each tracker runs its handler once with the current value, so the rows start filled.
        this.vectorModeTracker = new(vectorMode, this.HandleVectorModeChanged);
        // Each handler writes a different row property, so the order of these trackers does not
        // change the state the rows end up in.
        this.minimumBiasAngleTracker = new(minimumBiasAngleDegrees, this.HandleMinimumBiasAngleChanged);
        this.isWeightedTracker = new(isWeighted, this.HandleWeightedChanged);
        this.vectorCountTracker = new(vectorCount, this.HandleVectorCountChanged);
        this.hasIntersectionsTracker = new(hasIntersections, this.HandleHasIntersectionsChanged);
        this.intersectionTypeTracker = new(intersectionType, this.HandleIntersectionTypeChanged);
        this.intersectionCountTracker = new(intersectionCount, this.HandleIntersectionCountChanged);
    }

    #region Tracker Event Handlers

    protected void HandleVectorModeChanged(eVectorMode newMode)
    {
        // Any mode other than Pole shows as Dip Vector.
        _vectorMode.PropertyValue = newMode == eVectorMode.Pole ? "Pole Vector" : "Dip Vector";
    }

    protected void HandleMinimumBiasAngleChanged(double angleDegrees)
    {
        UpdateWeightingPropertyValue(angleDegrees);
    }

    private void UpdateWeightingPropertyValue(double angleDegrees)
    {
        // F1 keeps one decimal, so an angle of 15 shows as "Minimum Bias Angle 15.0°".
        _weighting.PropertyValue = $"Minimum Bias Angle {angleDegrees:F1}°";
    }

    protected void HandleHasIntersectionsChanged(bool newCount)
    {
        // Visibility is separate from text, so the type and count rows keep updating while they
        // are hidden.
        _intersectionMode.IsVisible = newCount;
        _intersectionCount.IsVisible = newCount;
    }

    protected void HandleIntersectionTypeChanged(eIntersectionType intersectTYpe)
    {
        // The row shows the DisplayName of the IntersectionTypeVM matched to the enum value, not
        // the enum's own name.
        _intersectionMode.PropertyValue = EnumViewModel<eIntersectionType, IntersectionTypeVM>.FromEnumValue(intersectTYpe).DisplayName;
    }

    protected void HandleIntersectionCountChanged(int intersectCount)
    {
        _intersectionCount.PropertyValue = intersectCount.ToString();
    }
    #endregion


    /// <summary>
    /// The weighting row is shown only while Terzaghi weighting is applied.
    /// </summary>
    protected void HandleWeightedChanged(bool isWeighted)
    {
        _weighting.IsVisible = isWeighted;
    }

    /// <summary>
    /// Count is the poles' quantity total (weighted while weighting is applied), Entries the number
    /// of poles it comes from: the count alone when the two are equal, else e.g. "6 (5 entries)".
    /// </summary>
    protected void HandleVectorCountChanged((int Count, int Entries) count)
    {
        // When the totals match, as with 5 and 5, only "5" is shown.
        _vectorCount.PropertyValue = count.Count == count.Entries
            ? count.Count.ToString()
            : $"{count.Count} ({count.Entries} entries)";
    }

    public virtual void Dispose()
    {
        // The tracked values belong to the view and may feed other legends, so the trackers are
        // left as they are.
    }
}
