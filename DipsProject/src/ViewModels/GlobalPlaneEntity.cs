/*
 * Shows one global plane whose value switches between a weighted and an unweighted result
 * according to a weighting flag. Three trackers follow those inputs and only raise `Plane` change
 * notifications. Display options and colour are settable states whose changes raise notifications
 * for the matching properties. Each option setter deep-clones the current options, changes one
 * flag and commits the copy, so the stored options object is never changed in place. Subclasses
 * supply only `Name`.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsData.FeatureAnalysis;
using ProtoBuf;
using LORRAVIA.CommonCode;
using System;
using System.Drawing;
using Plane = DipsData.FeatureAnalysis.Plane;

namespace DipsProject.ViewModels;

public abstract partial class GlobalPlaneEntity : ObservableValidator, IVisibilityObject, IDisposable
{
    private readonly DynamicValueTracker<Maybe<Plane>> unweightedPlaneDVT;
    private readonly DynamicValueTracker<Maybe<Plane>> weightedPlaneDVT;
    private readonly DynamicValueTracker<bool> weightedDVT;
    public readonly SettableState<Color> color;
    private readonly SettableState<GlobalPlaneEntityVisibility> options;

    public abstract string Name { get; }

    protected GlobalPlaneEntity(DynamicValue<Maybe<Plane>> unweightedPlaneDV, DynamicValue<Maybe<Plane>> weightedPlaneDV, DynamicValue<bool> weightedDV, SettableState<GlobalPlaneEntityVisibility> options, SettableState<Color> color)
    {
        // Each tracker callback ignores the new value and raises `Plane`, which reads the
        // trackers' `ValueToTrack` when asked.
        unweightedPlaneDVT = new DynamicValueTracker<Maybe<Plane>>(unweightedPlaneDV, x => OnUnweightedResultsChanged(), true);
        weightedPlaneDVT = new DynamicValueTracker<Maybe<Plane>>(weightedPlaneDV, x => OnWeightedResultsChanged(), true);
        weightedDVT = new DynamicValueTracker<bool>(weightedDV, x => OnIsWeightedChanged(), true);

        this.options = options;
        this.options.ValueChanged += OnOptionsChanged;

        this.color = color;
        this.color.ValueChanged += OnColorChanged;
    }

    /// <summary>
    /// Toggling the weighting changes which result `Plane` returns, so `Plane` is raised even
    /// though neither result changed.
    /// </summary>
    private void OnIsWeightedChanged() => OnPropertyChanged(nameof(Plane));

    /// <summary>
    /// One options change can alter any flag, so all seven option-backed properties are raised
    /// together.
    /// </summary>
    private void OnOptionsChanged(GlobalPlaneEntityVisibility options)
    {
        OnPropertyChanged(nameof(IsVisible));
        OnPropertyChanged(nameof(ShowPlane));
        OnPropertyChanged(nameof(ShowMarkerTicks));
        OnPropertyChanged(nameof(ShowPole));
        OnPropertyChanged(nameof(ShowDaylightEnvelope));
        OnPropertyChanged(nameof(ShowPoleLabel));
        OnPropertyChanged(nameof(ShowPlaneLabel));
    }

    private void OnColorChanged(Color color) => OnPropertyChanged(nameof(Color));
    public bool IsVisible
    {
        get => options.Value.IsVisible;
        set
        {
            // The protobuf deep clone keeps the old options intact until `SetState(...).Do()`
            // commits the changed copy.
            var model = Serializer.DeepClone(options.Value);
            model.IsVisible = value;
            options.SetState(model).Do();
        }
    }

    public Color Color
    {
        get => color.Value;
        set => color.SetState(value).Do();
    }

    /// <summary>
    /// The display toggles below use the same clone, change and commit pattern on a single
    /// `PlaneOptions` flag.
    /// </summary>
    public bool ShowPlane
    {
        get => options.Value.PlaneOptions.ShowPlane;
        set
        {
            var model = Serializer.DeepClone(options.Value);
            model.PlaneOptions.ShowPlane = value;
            options.SetState(model).Do();
        }
    }

    public bool ShowMarkerTicks
    {
        get => options.Value.PlaneOptions.ShowMarkerTicks;
        set
        {
            var model = Serializer.DeepClone(options.Value);
            model.PlaneOptions.ShowMarkerTicks = value;
            options.SetState(model).Do();
        }
    }

    public bool ShowPole
    {
        get => options.Value.PlaneOptions.ShowPole;
        set
        {
            var model = Serializer.DeepClone(options.Value);
            model.PlaneOptions.ShowPole = value;
            options.SetState(model).Do();
        }
    }

    public bool ShowDaylightEnvelope
    {
        get => options.Value.PlaneOptions.ShowDaylightEnvelope;
        set
        {
            var model = Serializer.DeepClone(options.Value);
            model.PlaneOptions.ShowDaylightEnvelope = value;
            options.SetState(model).Do();
        }
    }

    public bool ShowPoleLabel
    {
        get => options.Value.PlaneOptions.ShowPoleLabel;
        set
        {
            var model = Serializer.DeepClone(options.Value);
            model.PlaneOptions.ShowPoleLabel = value;
            options.SetState(model).Do();
        }
    }

    public bool ShowPlaneLabel
    {
        get => options.Value.PlaneOptions.ShowPlaneLabel;
        set
        {
            var model = Serializer.DeepClone(options.Value);
            model.PlaneOptions.ShowPlaneLabel = value;
            options.SetState(model).Do();
        }
    }

    /// <summary>
    /// The weighted plane while weighting is applied, else the unweighted one; None when the data
    /// give no plane.
    /// </summary>
    public Maybe<Plane> Plane => weightedDVT.ValueToTrack ? weightedPlaneDVT.ValueToTrack : unweightedPlaneDVT.ValueToTrack;

    private void OnUnweightedResultsChanged() => OnPropertyChanged(nameof(Plane));

    private void OnWeightedResultsChanged() => OnPropertyChanged(nameof(Plane));

    /// <summary>
    /// Detaches the options and colour handlers; it is virtual so that subclasses can add their own
    /// cleanup.
    /// </summary>
    public virtual void Dispose()
    {
        options.ValueChanged -= OnOptionsChanged;
        color.ValueChanged -= OnColorChanged;
    }
}
