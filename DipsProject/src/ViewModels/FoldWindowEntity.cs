/*
 * Abstract view-model base for a fold window drawn on a pole plot. It turns changes in four shared
 * state sources (the tracked fold record, the visibility options, the colour and the vector mode)
 * into property-change notifications. The constructor subscribes to each source and registers the
 * entity with the visibility manager, and Dispose removes those subscriptions. Setters never
 * notify directly: they submit a new state with SetState(...).Do(), and the matching ValueChanged
 * handler raises the notification. Subclasses supply Window and Name from the tracked record.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsData.FeatureAnalysis;
using LORRAVIA.CommonCode;
using System.Drawing;

namespace DipsProject.ViewModels;

public abstract partial class FoldWindowEntity : ObservableValidator, IFoldWindowEntity
{
    /// <summary>
    /// Editing flag kept only on this instance and not in the shared options, so it hides this
    /// entity without changing the stored visibility.
    /// </summary>
    private bool isEditing;

    [ObservableProperty] private bool isParentVisible;

    public ITrackableSetItem<FoldEntityInfo> TrackableSetItem { get; }

    private readonly SettableState<FoldWindowEntityVisibility> options;

    private readonly DynamicValue<eVectorMode> vectorMode;

    public readonly SettableState<Color> color;

    protected FoldWindowEntity(ITrackableSetItem<FoldEntityInfo> objectReference, SettableState<Color> color, SettableState<FoldWindowEntityVisibility> options, IVisibilityObjectManager manager, DynamicValue<eVectorMode> vectorMode)
    {
        this.TrackableSetItem = objectReference;
        this.TrackableSetItem.ValueChanged += OnFoldEntityInfoChanged;

        this.options = options;
        this.options.ValueChanged += OnOptionsChanged;

        this.color = color;
        this.color.ValueChanged += OnColorChanged;

        this.vectorMode = vectorMode;
        this.vectorMode.ValueChanged += OnVectorModeChanged;

        VisibilityObjectManager = manager;
        VisibilityObjectManager.Add(this);
    }

    public bool IsEditing
    {
        get => this.isEditing;
        set
        {
            this.isEditing = value;
            // IsVisible depends on IsEditing, so listeners must re-read it.
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    public abstract IPoleWindow Window { get; }
    public abstract string Name { get; }

    public bool IsVisible
    {
        // All three must hold; for example, options visible but vector mode not Pole gives false.
        get => this.options.Value.IsVisible && !this.IsEditing && this.vectorMode.Value == eVectorMode.Pole;
        set
        {
            // The options are deep-cloned with protobuf-net so the current state object is left
            // unchanged and SetState receives a separate value.
            var newOptions = ProtoBuf.Serializer.DeepClone(this.options.Value);
            newOptions.IsVisible = value;
            this.options.SetState(newOptions).Do();
        }
    }

    public Color Color
    {
        get => this.color.Value;
        set => this.color.SetState(value).Do();
    }

    public IVisibilityObjectManager VisibilityObjectManager { get; }


    /// <summary>
    /// Name and Window are both derived from the tracked record, so both are re-announced on any
    /// record change.
    /// </summary>
    private void OnFoldEntityInfoChanged(FoldEntityInfo foldEntityInfo)
    {
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Window));
    }

    private void OnOptionsChanged(FoldWindowEntityVisibility options)
    {
        OnPropertyChanged(nameof(IsVisible));
    }

    private void OnVectorModeChanged(eVectorMode mode)
    {
        OnPropertyChanged(nameof(IsVisible));
    }

    private void OnColorChanged(Color color)
    {
        OnPropertyChanged(nameof(Color));
    }

    /// <summary>
    /// Detaches every handler attached in the constructor, so the shared states stop calling into
    /// this instance.
    /// </summary>
    public virtual void Dispose()
    {
        this.TrackableSetItem.ValueChanged -= OnFoldEntityInfoChanged;
        this.options.ValueChanged -= OnOptionsChanged;
        this.color.ValueChanged -= OnColorChanged;
        this.vectorMode.ValueChanged -= OnVectorModeChanged;
    }
}
