/*
 * Presents one set with its visibility, display flags, colors and statistics results. The display
 * flags live in one SettableState of visibility options. Each setter deep-copies that state,
 * changes one field and pushes the copy back, and the state's ValueChanged handler then
 * re-announces every option-backed property. Three trackers (unweighted results, weighted results
 * and the weighting flag) all funnel into one handler that re-announces SetResults and Name. The
 * constructor subscribes and registers with the visibility manager, and Dispose undoes the
 * subscriptions and the registration.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsData.FeatureAnalysis;
using FluentValidation.Validators;
using LORRAVIA.CommonCode;
using System.Drawing;
using CSharpFunctionalExtensions;

namespace DipsProject.ViewModels
{
    public partial class SetEntity : ObservableValidator, IEntityInstance<SetEntityInfo>, IGroupableVisibilityObject, IGroupedVisibilityObject, IDisposable
    {
        public ITrackableSetItem<SetEntityInfo> TrackableSetItem { get; }

        readonly DynamicValueTracker<SetStatisticsResults> setStatisticsResultsUnweightedDVT;
        readonly DynamicValueTracker<SetStatisticsResults> setStatisticsResultsWeightedDVT;
        readonly DynamicValueTracker<bool> weightedDVT;

        readonly SettableState<SetEntityVisibility> options;
        bool isEditing = false;

        /// <summary>
        /// Which field changed isn't known here, so every property read from the options is
        /// re-announced; Color is not among them since it has its own state and handler.
        /// </summary>
        private void OnOptionsChanged(SetEntityVisibility options)
        {
            OnPropertyChanged(nameof(IsVisible));
            OnPropertyChanged(nameof(ShowPlane));
            OnPropertyChanged(nameof(ShowMarkerTicks));
            OnPropertyChanged(nameof(ShowPole));
            OnPropertyChanged(nameof(ShowDaylightEnvelope));
            OnPropertyChanged(nameof(ShowPoleLabel));
            OnPropertyChanged(nameof(ShowPlaneLabel));
            OnPropertyChanged(nameof(ShowConfidenceCones));
            OnPropertyChanged(nameof(ShowVariabilityCones));
            OnPropertyChanged(nameof(ConfidenceConeColor));
            OnPropertyChanged(nameof(VariabilityConeColor));
        }

        /// <summary>
        /// The setter stores the flag unconditionally and announces only IsVisible, whose value it
        /// changes.
        /// </summary>
        public bool IsEditing 
        {
            get => isEditing;
            set
            {
                isEditing = value;  
                this.OnPropertyChanged(nameof(IsVisible));
            }
        }

        public bool IsVisible
        {
            // A set being edited reads as hidden even when its stored flag is on; clearing
            // IsEditing brings it back without touching the options.
            get => options.Value.IsVisible && !IsEditing;
            set
            {
                // The copy leaves the held options object unchanged; the new value reaches the
                // state only through SetState, whose change event then runs OnOptionsChanged.
                SetEntityVisibility opts = ProtoBuf.Serializer.DeepClone(options.Value);
                opts.IsVisible = value;
                // Setting true while editing stores the flag, but the getter still returns false
                // until editing ends.
                options.SetState(opts).Do(); // will trigger OnOptionsChanged();
            }
        }

        [ObservableProperty] private bool isParentVisible;

        /// <summary>
        /// Both must hold: a hidden parent, a hidden set or an active edit each make this false.
        /// </summary>
        public bool IsEffectivelyVisible => IsParentVisible && IsVisible;

        readonly SettableState<Color> color;

        private void OnColorChanged(Color color)
        {
            OnPropertyChanged(nameof(Color));
        }

        /// <summary>
        /// Backed by a separate state from the options, so color changes raise only the Color
        /// notification.
        /// </summary>
        public Color Color
        {
            get => color.Value;
            set
            {
                color.SetState(value).Do(); // will trigger OnColorChanged() and update pole/plane visuals;
            }
        }

        public bool ShowPlane
        {
            get => options.Value.Options.PlaneOptions.ShowPlane;
            set
            {
                SetEntityVisibility opts = ProtoBuf.Serializer.DeepClone(options.Value);
                // Plane, pole, daylight and label flags sit under Options.PlaneOptions, while the
                // cone flags and colors below sit directly under Options.
                opts.Options.PlaneOptions.ShowPlane = value;
                options.SetState(opts).Do(); // will trigger OnOptionsChanged and update plane visuals.
            }
        }

        public bool ShowMarkerTicks
        {
            get => options.Value.Options.PlaneOptions.ShowMarkerTicks;
            set
            {
                SetEntityVisibility opts = ProtoBuf.Serializer.DeepClone(options.Value);
                opts.Options.PlaneOptions.ShowMarkerTicks = value;
                options.SetState(opts).Do(); // will trigger OnOptionsChanged and update plane visuals.
            }
        }
        public bool ShowConfidenceCones
        {
            get => options.Value.Options.ShowConfidenceCones;
            set
            {
                SetEntityVisibility opts = ProtoBuf.Serializer.DeepClone(options.Value);
                opts.Options.ShowConfidenceCones = value;
                options.SetState(opts).Do(); // will trigger OnOptionsChanged and update plane visuals.
            }
        }

        /// <summary>
        /// This color goes through the options state, so changing it raises the full
        /// OnOptionsChanged set of notifications rather than OnColorChanged.
        /// </summary>
        public Color ConfidenceConeColor
        {
            get => options.Value.Options.ConfidenceConeColor;
            set
            {
                SetEntityVisibility opts = ProtoBuf.Serializer.DeepClone(options.Value);
                opts.Options.ConfidenceConeColor = value;
                options.SetState(opts).Do(); // will trigger OnOptionsChanged and update plane visuals.
            }
        }

        public bool ShowVariabilityCones
        {
            get => options.Value.Options.ShowVariabilityCones;
            set
            {
                SetEntityVisibility opts = ProtoBuf.Serializer.DeepClone(options.Value);
                opts.Options.ShowVariabilityCones = value;
                options.SetState(opts).Do(); // will trigger OnOptionsChanged and update plane visuals.
            }
        }

        public Color VariabilityConeColor
        {
            get => options.Value.Options.VariabilityConeColor;
            set
            {
                SetEntityVisibility opts = ProtoBuf.Serializer.DeepClone(options.Value);
                opts.Options.VariabilityConeColor = value;
                options.SetState(opts).Do(); // will trigger OnOptionsChanged and update plane visuals.
            }
        }

        public bool ShowPole
        {
            get => options.Value.Options.PlaneOptions.ShowPole;
            set
            {
                SetEntityVisibility opts = ProtoBuf.Serializer.DeepClone(options.Value);
                opts.Options.PlaneOptions.ShowPole = value;
                options.SetState(opts).Do(); // will trigger OnOptionsChanged and update pole visuals.
            }
        }

        public bool ShowDaylightEnvelope
        {
            get => options.Value.Options.PlaneOptions.ShowDaylightEnvelope;
            set
            {
                SetEntityVisibility opts = ProtoBuf.Serializer.DeepClone(options.Value);
                opts.Options.PlaneOptions.ShowDaylightEnvelope = value;
                options.SetState(opts).Do(); // will trigger OnOptionsChanged and update daylight envelope visuals.
            }
        }

        public bool ShowPoleLabel
        {
            get => options.Value.Options.PlaneOptions.ShowPoleLabel;
            set
            {
                SetEntityVisibility opts = ProtoBuf.Serializer.DeepClone(options.Value);
                opts.Options.PlaneOptions.ShowPoleLabel = value;
                options.SetState(opts).Do(); // will trigger OnOptionsChanged and update pole label visibility.
            }
        }

        public bool ShowPlaneLabel
        {
            get => options.Value.Options.PlaneOptions.ShowPlaneLabel;
            set
            {
                SetEntityVisibility opts = ProtoBuf.Serializer.DeepClone(options.Value);
                opts.Options.PlaneOptions.ShowPlaneLabel = value;
                options.SetState(opts).Do(); // will trigger OnOptionsChanged and update plane label visibility.
            }
        }

        /// <summary>
        /// Taken from the tracked set item's ID, not from the results.
        /// </summary>
        public string Name => TrackableSetItem.Value.ID;

        public IVisibilityObjectManager VisibilityObjectManager { get; }

        public SetEntity(
            ITrackableSetItem<SetEntityInfo> objectReference,
            SettableState<Color> color,
            DynamicValue<SetStatisticsResults> setStatisticsResultsUnweightedDV,
            DynamicValue<SetStatisticsResults> setStatisticsResultsWeightedDV,
            DynamicValue<bool> weighted,
            SettableState<SetEntityVisibility> options, IVisibilityObjectManager manager
            )
        {
            this.TrackableSetItem = objectReference;
            // Each tracker only forwards to OnResultsChanged, so which tracker fired doesn't
            // change what is announced.
            this.setStatisticsResultsUnweightedDVT = new DynamicValueTracker<SetStatisticsResults>(setStatisticsResultsUnweightedDV, (SetStatisticsResults x) => { OnUnweightedResultsChanged(); }, delayFirstCall: true);
            this.setStatisticsResultsWeightedDVT = new DynamicValueTracker<SetStatisticsResults>(setStatisticsResultsWeightedDV, (SetStatisticsResults x) => { OnWeightedResultsChanged(); }, delayFirstCall: true);
            // A change of the weighting flag switches which of the two results SetResults returns,
            // so it re-announces the same properties.
            this.weightedDVT = new DynamicValueTracker<bool>(weighted, (x) => { OnResultsChanged(); }, delayFirstCall: true);
            this.options = options;
            this.options.ValueChanged += OnOptionsChanged;
            this.color = color;         
            this.color.ValueChanged += OnColorChanged;
            this.VisibilityObjectManager = manager;
            // The entity adds itself to the manager here and removes itself only in Dispose.
            this.VisibilityObjectManager.Add(this);
        }

        private void OnResultsChanged()
        {
            OnPropertyChanged("SetResults");
            OnPropertyChanged(nameof(Name));
        }


        /// <summary>
        /// The weighted results while weighting is applied, else the unweighted ones; None while the set
        /// has no computed output yet (the placeholder result carries no set).
        /// </summary>
        public Maybe<SetStatisticsResults> SetResults
        {
            get
            {
                // The weighting flag alone picks the source. With weighting on and a weighted
                // result whose Set is null, the value is None even if the unweighted result has a
                // set.
                SetStatisticsResults results = weightedDVT.ValueToTrack
                    ? setStatisticsResultsWeightedDVT.ValueToTrack
                    : setStatisticsResultsUnweightedDVT.ValueToTrack;
                // A result with a set converts implicitly to a filled Maybe.
                return results.Set is null ? Maybe<SetStatisticsResults>.None : results;
            }
        }

        private void OnUnweightedResultsChanged() => OnResultsChanged();

        private void OnWeightedResultsChanged() => OnResultsChanged();

        public void Dispose()
        {
            options.ValueChanged -= OnOptionsChanged;
            color.ValueChanged -= OnColorChanged;
            VisibilityObjectManager.Remove(this);
        }
    }
}
