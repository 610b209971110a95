/*
 * Abstract view-model base that exposes a set window entity's name, window, statistics settings,
 * color and visibility, each read from settable states passed to the constructor. The constructor
 * subscribes to change events on the set item, visibility options, color and vector mode, then
 * registers the instance with the visibility manager. Each handler re-raises PropertyChanged for
 * the properties that depend on its source, and Dispose detaches the same four handlers. Setters
 * never assign fields directly: they push a new value into the owning state, and the view
 * refreshes when that state's ValueChanged fires back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsData.FeatureAnalysis;
using System.Drawing;
using ProtoBuf;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

public abstract partial class SetWindowEntity : ObservableValidator, ISetWindowEntity
{
    protected SetWindowEntity(
        ITrackableSetItem<SetEntityInfo> objectReference, 
        SettableState<Color> color, 
        SettableState<SetWindowEntityVisibility> options, 
        IVisibilityObjectManager manager,
        DynamicValue<eVectorMode> vectorMode
        ) 
    {
        TrackableSetItem = objectReference;
        // Each subscription made here is paired with an unsubscription in Dispose, so adding a new
        // source needs both.
        TrackableSetItem.ValueChanged += OnSetEntityInfoChanged;
        this.options = options;
        this.options.ValueChanged += OnOptionsChanged;
        this.color = color;
        this.color.ValueChanged += OnColorChanged;
        this.vectorMode = vectorMode;
        this.vectorMode.ValueChanged += OnVectorModeChanged;
        VisibilityObjectManager = manager;
        // The instance hands itself to the manager only after every field is set, so anything the
        // manager reads from it is already populated.
        VisibilityObjectManager.Add(this);
    }

    /// <summary>
    /// This is a plain field rather than an observable one, because the IsEditing setter only needs
    /// to raise IsVisible.
    /// </summary>
    private bool isEditing;
    [ObservableProperty]
    private bool isParentVisible;

    private readonly SettableState<SetWindowEntityVisibility> options;
    private readonly DynamicValue<eVectorMode> vectorMode;
    
    
    public ITrackableSetItem<SetEntityInfo> TrackableSetItem { get; }
    public SetStatisticsSettings Settings => TrackableSetItem.Value.SetWindowEntityInfo.StatisticsSettings;

    public bool IsEditing
    {
        get => isEditing;
        set
        {
            isEditing = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    public bool IsVisible
    {
        // Hidden while being edited or while a vector mode other than pole vectors is active, even
        // if the stored option says visible.
        get => (options.Value.IsVisible && !IsEditing && vectorMode.Value == eVectorMode.Pole);
        set
        {
            // The current options object is deep-cloned with protobuf before IsVisible is changed,
            // so the value held by the state is not mutated in place.
            SetWindowEntityVisibility visibilityUpdate = Serializer.DeepClone(options.Value);
            visibilityUpdate.IsVisible = value;
            options.SetState(visibilityUpdate).Do();
        }
    }

    private void OnSetEntityInfoChanged(SetEntityInfo setEntityInfo)
    {
        OnPropertyChanged(nameof(Name));
        // Name and Settings read through TrackableSetItem.Value, so a new set item value changes
        // them; Window is refreshed alongside them.
        OnPropertyChanged(nameof(Window));
        OnPropertyChanged(nameof(Settings));
    }

    private void OnOptionsChanged(SetWindowEntityVisibility options)
    {
        // An options change can flip the computed IsVisible.
        OnPropertyChanged(nameof(IsVisible));
    }

    private void OnVectorModeChanged(eVectorMode mode)
    {
        // For example, switching the vector mode away from Pole hides the entity while
        // options.Value.IsVisible stays true.
        OnPropertyChanged(nameof(IsVisible));
    }

    private void OnColorChanged(Color color)
    {
        OnPropertyChanged(nameof(Color));
    }

    public Color Color
    {
        get => color.Value;
        // This setter raises nothing itself; the notification comes from OnColorChanged when the
        // state reports the new value.
        set => color.SetState(value).Do();
    }

    public string Name => TrackableSetItem.Value.ID;

    public abstract IPoleWindow Window { get; }

    public virtual void Dispose()
    {
        TrackableSetItem.ValueChanged -= OnSetEntityInfoChanged;
        options.ValueChanged -= OnOptionsChanged;
        color.ValueChanged -= OnColorChanged;
        vectorMode.ValueChanged -= OnVectorModeChanged;
    }

    public IVisibilityObjectManager VisibilityObjectManager { get; }

    /// <summary>
    /// This public field backs Color; the constructor subscribes to it and Dispose unsubscribes.
    /// </summary>
    public readonly SettableState<Color> color;
}
