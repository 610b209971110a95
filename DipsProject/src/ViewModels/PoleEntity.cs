using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsData;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.PoleData;
using DipsProject.ViewModels.EntityViewModels;
using ProtoBuf;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TrendPlunge = DipsData.BearingData.TrendPlunge;
using eVectorMode = DipsAPI.eVectorMode;

namespace DipsProject.ViewModels {
    public partial class PoleEntity : ObservableObject, IPoleEntity {
        private readonly DynamicValueTracker<Func<PoleWithExtraData, SymbolDisplaySetting>> symbolicModeDVT;

        private readonly SettableState<bool> isVisible;
        private readonly SettableState<eVectorMode> vectorMode;
        private readonly SettableState<PoleEntityOptions> options;

        [ObservableProperty]
        private Func<PoleWithExtraData, SymbolDisplaySetting> symbolicBySetMode;

        // Tracker for the critical vector data received by Critical Vector View
        public readonly CriticalVectorTracker CriticalVectorTracker;

        public event Action AppearanceInvalidated;

        public void InvalidateAppearance() => AppearanceInvalidated?.Invoke();

        private readonly DynamicValueTracker<IPolesProvider> polesDVT;

        public PoleEntity(
            DynamicValue<IPolesProvider> polesDV,
            SettableState<bool> isVisible,
            SettableState<PoleEntityOptions> options,
            SettableState<eVectorMode> vectorMode,
            DynamicValue<SymbolDisplaySetting> poleVectorSettingsDV,
            DynamicValue<SymbolDisplaySetting> dipVectorSettingsDV,
            DynamicValue<SymbolDisplaySetting> criticalVectorSettingsDV,
            DynamicValue<Func<PoleWithExtraData, SymbolDisplaySetting>> symbolicMode,
            Func<PoleWithExtraData, SymbolDisplaySetting> symbolicBySetMode = null,
            CriticalVectorTracker criticalVectorTracker = null) {

            this.isVisible = isVisible;
            this.isVisible.ValueChanged += OnIsVisibleChanged;

            this.options = options;
            this.options.ValueChanged += OnOptionsChanged;

            this.vectorMode = vectorMode;
            this.vectorMode.ValueChanged += OnVectorModeChanged;

            this.CriticalVectorTracker = criticalVectorTracker;

            // Each tracker is built with true as its last argument; each change raises the
            // matching property notification.
            polesDVT = new DynamicValueTracker<IPolesProvider>(polesDV, (x) => OnResultsChanged(), true);

            poleVectorSettingsDVT = new DynamicValueTracker<SymbolDisplaySetting>(poleVectorSettingsDV, (x) => OnVectorModeSettingsChanged(), true);

            dipVectorSettingsDVT = new DynamicValueTracker<SymbolDisplaySetting>(dipVectorSettingsDV, (x) => OnVectorModeSettingsChanged(), true);

            criticalVectorSettingsDVT = new DynamicValueTracker<SymbolDisplaySetting>(criticalVectorSettingsDV, (x) => OnVectorModeSettingsChanged(), true);


            symbolicModeDVT = new DynamicValueTracker<Func<PoleWithExtraData, SymbolDisplaySetting>>(symbolicMode, (x) => OnSymbolicModeChanged(), true);
            this.symbolicBySetMode = symbolicBySetMode;

        }

        private void OnSymbolicModeChanged() {

            OnPropertyChanged("SymbolicMode");
        }

        public IEnumerable<IVisibilityObject> Children => null;

        private void EditSymbolicSettings() {
            WeakReferenceMessenger.Default.Send(new OpenSymbolicOptionsMessage());
        }

        /// <summary>
        /// A new RelayCommand is created on each read of this property.
        /// </summary>
        public ICommand EditSymbolicSettingsCommand => new RelayCommand(EditSymbolicSettings);
        private readonly DynamicValueTracker<SymbolDisplaySetting> poleVectorSettingsDVT;
        private readonly DynamicValueTracker<SymbolDisplaySetting> dipVectorSettingsDVT;
        private readonly DynamicValueTracker<SymbolDisplaySetting> criticalVectorSettingsDVT;


        private void OnIsVisibleChanged(bool isVisible) => OnPropertyChanged(nameof(IsVisible));

        private void OnVectorModeSettingsChanged() => OnPropertyChanged(nameof(VectorModeSettings));

        public bool IsVisible { get => isVisible.Value; set => isVisible.SetState(value).Do(); }

        /// <summary>
        /// The vector mode and the per-mode display settings both feed VectorModeSettings, so
        /// either change raises it.
        /// </summary>
        private void OnVectorModeChanged(eVectorMode mode) => OnPropertyChanged(nameof(VectorModeSettings));

        private void OnOptionsChanged(PoleEntityOptions options) {
            OnPropertyChanged(nameof(PoleMode));
            OnPropertyChanged(nameof(ShowPolePlanes));
            OnPropertyChanged(nameof(ShowPoleVectorLines));
        }

        public bool ShowPolePlanes {
            get => options.Value.ShowPolePlanes;
            set {
                // Options are cloned before a field is set so SetState gets a new object rather
                // than a mutated current one; the same holds for the next two setters.
                var newOptions = Serializer.DeepClone(options.Value);
                newOptions.ShowPolePlanes = value;
                options.SetState(newOptions).Do();
            }
        }

        public ePoleMode PoleMode {
            get => options.Value.PoleMode;
            set {
                var newOptions = Serializer.DeepClone(options.Value);
                newOptions.PoleMode = value;
                options.SetState(newOptions).Do();
            }
        }

        public bool ShowPoleVectorLines {
            get => options.Value.ShowPoleVectorLines;
            set {
                var newOptions = Serializer.DeepClone(options.Value);
                newOptions.ShowPoleVectorLines = value;
                options.SetState(newOptions).Do();
            }
        }

        public string Name => "Pole Vectors";

        /// <summary>
        /// Used to determine whether we should highlight critical vectors out from the tracker's properties
        /// </summary>
        public bool ShouldVisuallyIndicateCriticalPoles => CriticalVectorTracker?.ShouldVisuallyIndicateCriticalPoles ?? false;

        /// <summary>
        /// Used to determine whether highlight critical vectors is enabled out from the tracker's properties
        /// </summary>
        public bool HighlightCriticalVectorsEnabled => CriticalVectorTracker?.HighlightCriticalVectorsEnabled ?? false;

        /// <summary>
        /// Given a pole, will determine whether the pole is critical according to the provided tracker
        /// </summary>
        public bool IsPoleInCriticalZone(TrendPlunge pole) {
            // The pole is wrapped as a Planar before the tracker tests it; with no tracker the
            // pole is never critical.
            var plane = new Planar(pole);
            return CriticalVectorTracker?.IsPoleInCriticalZone(plane) ?? false;
        }

        private void OnResultsChanged() {
            OnPropertyChanged(nameof(Poles));
        }

        public IEnumerable<TrendPlunge> GetAllPoles() => Poles.GetAllPoles();

        /// <summary>
        /// Computes the critical stats for each set in the per-set table, and returns as a Dictionary with:
        ///   - Key = the set's string ID
        ///   - Value = the set's name, the number of critical poles, and the number of poles belonging to the set as a tuple
        /// Key values:
        ///   - IDs: order of items added so, so if first set was added, it would be 1. If the sets were then imported as "Fault" and "Joint", IDs are 2 and 3 respectively.
        ///   - Set Name: Name of the set - can be changed by user
        ///   - Critical Poles: The number of critical poles in the set
        ///   - Total Poles: The number of total poles in the set
        /// </summary>
        public Dictionary<string, (string setName, int criticalPoles, int totalPoles)> ComputePerSetCriticalStats(SetManager setManager, SetAssociations setAssociations, bool weighted, IEnumerable<Set> setList) {
            var setStatsDict = new Dictionary<string, (string setName, int criticalPoles, int totalPoles)>();
            // Every set in the manager gets an entry with zero counts, so callers see all sets
            // even when nothing can be counted.
            foreach (var child in setManager.SetGroupEntity.ChildEntities) {
                if (child.TrackableSetItem?.Value != null) {
                    var setId = child.TrackableSetItem.Value.ID;
                    setStatsDict[setId] = (child.Name, 0, 0);
                }
            }
            // With no tracker, associations or set list the zero-count entries are returned as
            // they are.
            if (this.CriticalVectorTracker == null || setAssociations == null || setList == null) {
                return setStatsDict;
            }

            // Get SetWithID objects from the provided list
            var setsWithId = setList.OfType<SetWithID>();

            // Loop through the SetEntity objects in the SetManager to get the SetWithID objects associated with it
            foreach (var setEntity in setManager.SetGroupEntity.ChildEntities) {
                if (setEntity.TrackableSetItem?.Value == null) {
                    continue;
                }
                var setId = setEntity.TrackableSetItem.Value.ID;

                // Only process if this set ID exists in our dictionary
                if (!setStatsDict.ContainsKey(setId)) {
                    continue;
                }

                // Find the corresponding SetWithID object
                var set = setsWithId.FirstOrDefault(s => s.ID == setId);
                if (set == null) {
                    continue;
                }

                // Get the poles associated with this set and go through them to update the set stats object's number of critical and total poles
                var poles = setAssociations.GetPolesInSet(set, adjustForWrapping: false);
                // Counts are summed as doubles because a pole's quantity can be weighted and
                // fractional.
                double criticalCount = 0;
                double totalCount = 0;
                foreach (var pole in poles) {
                    Planar polePlane = pole;

                    // GetQuantity(weighted) gives the pole's weight or plain count; the total and
                    // critical sums use the same value.
                    var poleCount = polePlane.GetQuantity(weighted);
                    totalCount += poleCount;
                    if (this.CriticalVectorTracker.IsPoleInCriticalZone(pole)) {
                       criticalCount += poleCount;
                    }
                }
                var currentSetStats = setStatsDict[setId];
                // Rounding comes after summing, half away from zero: weights 0.5+1.0+1.0 = 2.5
                // round to 3, not to banker's 2.
                setStatsDict[setId] = (currentSetStats.setName, (int)Math.Round(criticalCount, MidpointRounding.AwayFromZero), (int)Math.Round(totalCount, MidpointRounding.AwayFromZero));
            }
            return setStatsDict;
        }


        public IPolesProvider Poles => polesDVT.ValueToTrack;

        /// <summary>
        /// The symbol of the current vector mode: pole vector or dip vector.
        /// </summary>
        public SymbolDisplaySetting VectorModeSettings => vectorMode.Value == eVectorMode.Dip ? dipVectorSettingsDVT.ValueToTrack : poleVectorSettingsDVT.ValueToTrack;

        public SymbolDisplaySetting CriticalVectorSettings => criticalVectorSettingsDVT.ValueToTrack;

        /// <summary>
        /// The symbol chosen for each pole in symbolic mode.
        /// </summary>
        public Func<PoleWithExtraData, SymbolDisplaySetting> SymbolicMode => symbolicModeDVT.ValueToTrack;
    }
}
