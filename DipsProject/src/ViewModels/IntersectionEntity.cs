/*
 * Presents computed orientation intersections to the user interface, and turns changes in many
 * tracked inputs into property-change notifications. The inputs are the computed intersection
 * sets, the weighting flag, the chosen intersection type, the chosen pair of sets, visibility and
 * four symbol settings. Each tracker's handler raises a notification only when its data is what is
 * currently shown. Bindings then read Intersections, which picks one tracker's value from the
 * current type and weighting. Symbol settings are chosen by pole versus plane type and by critical
 * status. Intersection totals come in from outside through SetComputedTotals, and Dispose removes
 * the event subscriptions made in the constructor.
 */
using AppAPI;
using CSharpFunctionalExtensions;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Linq;
using DipsData.IntersectionData;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using Set = DipsData.FeatureAnalysis.Set;
using TrendPlunge = DipsData.BearingData.TrendPlunge;

namespace DipsProject.ViewModels
{
    public partial class IntersectionEntity : ObservableObject, IVisibilityObject, IDisposable
    {
        /// <summary>
        /// Writes go through this settable state, and reads go through its cached dynamic value in
        /// isVisibleGetter.
        /// </summary>
        private readonly SettableState<bool> isVisible;
        private readonly DynamicValue<bool> isVisibleGetter;

        //Goal is to encapsulate the critical vector tracking functionality within a single object that can be referenced by the intersection entity and thus easily disposed of
        public readonly CriticalVectorTracker CriticalVectorTracker;

        /// <summary>
        /// The two grid trackers serve pole intersection types and the two other trackers serve
        /// plane types, each in a normal and a critical variant; GetSettingsForCriticalStatus picks
        /// among the four.
        /// </summary>
        private readonly DynamicValueTracker<SymbolDisplaySetting> intersectionGridSettingsDVT;
        private readonly DynamicValueTracker<SymbolDisplaySetting> intersectionOtherSettingsDVT;
        private readonly DynamicValueTracker<SymbolDisplaySetting> criticalIntersectionGridSettingsDVT;
        private readonly DynamicValueTracker<SymbolDisplaySetting> criticalIntersectionOtherSettingsDVT;
        public readonly SettableState<eIntersectionType> intersectionType;
        private readonly DynamicValue<eIntersectionType> intersectionTypeGetter;
        public readonly SettableState<SetVersusSet> setVersusSet;
        /// <summary>
        /// Its handler only raises a SetPairs notification; SetPairs itself builds its list from
        /// the sets field.
        /// </summary>
        private readonly DynamicValueTracker<IEnumerable<SetWithID>> setListDVT;
        private readonly ITrackableList<ITrackableSetItem<SetEntityInfo>> sets;
        /// <summary>
        /// These three totals stay at zero until SetComputedTotals is called.
        /// </summary>
        private double totalIntersectionQuantityUnweighted = 0;
        private double totalIntersectionQuantityWeighted = 0;
        private int intersectionCount = 0;
        /// <summary>
        /// Each of these trackers holds the list for one intersection type or weighting variant,
        /// and GetIntersections returns exactly one of them.
        /// </summary>
        private readonly DynamicValueTracker<IEnumerable<Intersection<Planar>>> allPoleIntersectionsDVT;
        private readonly DynamicValueTracker<IEnumerable<Intersection<Planar>>> allSetVersusSetPoleIntersectionsDVT;
        /// <summary>
        /// Keys are orderless pairs of set IDs, so a lookup with the two sets in either order
        /// reaches the same entry.
        /// </summary>
        private readonly DynamicValueTracker<IDictionary<OrderlessPair<string>, IEnumerable<Intersection<Planar>>>> setPair2SetVersusSetPoleIntersectionsDVT;
        private readonly DynamicValueTracker<IEnumerable<Intersection<Planar>>> userPlaneIntersectionsDVT;
        private readonly DynamicValueTracker<IEnumerable<Intersection<Planar>>> unweightedMeanSetPlaneIntersectionsDVT;
        private readonly DynamicValueTracker<IEnumerable<Intersection<Planar>>> weightedMeanSetPlaneIntersectionsDVT;
        private readonly DynamicValueTracker<IEnumerable<Intersection<Planar>>> unweightedMeanSetPlaneAndUserPlaneIntersectionsDVT;
        private readonly DynamicValueTracker<IEnumerable<Intersection<Planar>>> weightedMeanSetPlaneAndUserPlaneIntersectionsDVT;
        private readonly DynamicValueTracker<bool> weightedDVT;

        /// <summary>
        /// Builds the trackers in dependency order: the type getter and weightedDVT are assigned
        /// before the intersection trackers, whose handlers read them, so that no handler reads an
        /// unassigned field.
        /// </summary>
        public IntersectionEntity(
            DynamicValue<ComputeIntersections> intersectionsDV,
            DynamicValue<bool> weightedDV,
            SettableState<eIntersectionType> intersectionType,
            SettableState<SetVersusSet> setVersusSet,
            SettableState<bool> isVisible,
            DynamicValue<SymbolDisplaySetting> intersectionGridSettingsDV,
            DynamicValue<SymbolDisplaySetting> intersectionOtherSettingsDV,
            DynamicValue<SymbolDisplaySetting> criticalIntersectionGridSettingsDV,
            DynamicValue<SymbolDisplaySetting> criticalIntersectionOtherSettingsDV,
            ITrackableList<ITrackableSetItem<SetEntityInfo>> sets,
            CriticalVectorTracker? criticalVectorTracker = null)
        {
            this.sets = sets;
            this.CriticalVectorTracker = criticalVectorTracker;
            // The cast throws InvalidCastException if the provider is not an
            // AllSetVersusSetIntersectionsProvider<Planar>, and OfType drops any set that is not a
            // SetWithID.
            this.setListDVT = new DynamicValueTracker<IEnumerable<SetWithID>>(
                toTrack: intersectionsDV.Bind(x => x.AllSetVersusSetPoleIntersections)
                    .Map(x => ((AllSetVersusSetIntersectionsProvider<Planar>)x).GetAllSets().OfType<SetWithID>()),
                newValueHandler: (x) => base.OnPropertyChanged(nameof(this.SetPairs)),
                delayFirstCall: true);

            // All four display trackers funnel into one notification, so a change to any of them
            // refreshes every symbol binding.
            this.intersectionGridSettingsDVT = new DynamicValueTracker<SymbolDisplaySetting> (
                toTrack: intersectionGridSettingsDV,
                newValueHandler: x => this.OnIntersectionDisplaySettingsChanged(),
                delayFirstCall: false);

            intersectionOtherSettingsDVT = new DynamicValueTracker<SymbolDisplaySetting>(
               toTrack: intersectionOtherSettingsDV,
               newValueHandler: x => this.OnIntersectionDisplaySettingsChanged(),
               delayFirstCall: false);

            this.criticalIntersectionGridSettingsDVT = new DynamicValueTracker<SymbolDisplaySetting>(
                toTrack: criticalIntersectionGridSettingsDV,
                newValueHandler: x => this.OnIntersectionDisplaySettingsChanged(),
                delayFirstCall: false);

            this.criticalIntersectionOtherSettingsDVT = new DynamicValueTracker<SymbolDisplaySetting>(
               toTrack: criticalIntersectionOtherSettingsDV,
               newValueHandler: x => this.OnIntersectionDisplaySettingsChanged(),
               delayFirstCall: false);

            this.intersectionType = intersectionType;
            // Subscribes through the cached dynamic value, so OnIntersectionTypeChanged receives
            // each new type, and IntersectionType reads that cache.
            this.intersectionTypeGetter = this.intersectionType.CachedDV();
            this.intersectionTypeGetter.ValueChanged += this.OnIntersectionTypeChanged;

            this.setVersusSet = setVersusSet;
            this.setVersusSet.ValueChanged += this.OnSetVersusSetChanged;

            this.isVisible = isVisible;
            this.isVisibleGetter = this.isVisible.CachedDV();
            this.isVisibleGetter.ValueChanged += this.OnIsVisibleChanged;

            // The weighting flag decides between the weighted and unweighted trackers for the mean
            // set plane types, and also decides which total is shown.
            this.weightedDVT = new DynamicValueTracker<bool>(
                toTrack: weightedDV,
                newValueHandler: x =>
                {
                    // For the two mean set plane types, a weighting change switches the source
                    // list, so Intersections must be re-read; for any other type only the
                    // displayed total depends on weighting.
                    if((this.intersectionTypeGetter.Value == eIntersectionType.MeanSetPlaneIntersections) || 
                    (this.intersectionTypeGetter.Value == eIntersectionType.MeanSetPlaneAndUserPlaneIntersections))
                    // Regardless of which weighted state is changing, we update here because it affects the current set of intersections 
                        this.OnIntersectionsChanged();
                    else //Otherwise we show the weighting total in the UI, since it changed (and we give the user some indication of what that number is)
                        this.OnPropertyChanged(nameof(this.TotalIntersectionsForCurrentWeighting));
                }, delayFirstCall: false); ;

            // This tracker and the ones after it notify only when their intersection type is the
            // current one, so background recomputation of other types does not refresh the view.
            this.allPoleIntersectionsDVT = new DynamicValueTracker<IEnumerable<Intersection<Planar>>>(
                toTrack: intersectionsDV.Bind(x => x.AllPoleIntersections)
                   .Map(x => x.GetAllIntersections().Choose()),
            newValueHandler: x => 
            { 
                if(this.intersectionTypeGetter.Value == eIntersectionType.AllPoleIntersections) 
                    this.OnIntersectionsChanged(); 
            }, 
            delayFirstCall: false);
            
            this.allSetVersusSetPoleIntersectionsDVT = new DynamicValueTracker<IEnumerable<Intersection<Planar>>>(
                toTrack: intersectionsDV.Bind(x => x.AllSetVersusSetPoleIntersections)
                   .Map(x => x.GetAllIntersections().Choose()),
            newValueHandler: x => 
            {
                if( this.intersectionTypeGetter.Value == eIntersectionType.AllSetVersusSetPoleIntersections) 
                    this.OnIntersectionsChanged(); 
            }, 
            delayFirstCall: false);
            
            // ToDictionary throws ArgumentException on duplicate keys, so two provider entries
            // whose set IDs form the same orderless pair, such as (A, B) and (B, A), cannot both
            // be present.
            this.setPair2SetVersusSetPoleIntersectionsDVT = new DynamicValueTracker<IDictionary<OrderlessPair<string>, IEnumerable<Intersection<Planar>>>>(
                toTrack: intersectionsDV.Bind(x => x.AllSetVersusSetPoleIntersections)
                   .Map(x =>
                   ((AllSetVersusSetIntersectionsProvider<Planar>)x).SetPair2IntersectionsProviders.ToDictionary(
                       p => new OrderlessPair<string>(((SetWithID)p.Key.Item1).ID, ((SetWithID)p.Key.Item2).ID),
                       p => p.Value.GetAllIntersections().Choose())),
                newValueHandler: x =>
                {
                    if(this.intersectionTypeGetter.Value == eIntersectionType.SetVersusSetPoleIntersections) 
                        this.OnIntersectionsChanged(); 
                },
                delayFirstCall: false);
            
            this.unweightedMeanSetPlaneIntersectionsDVT = new DynamicValueTracker<IEnumerable<Intersection<Planar>>>(
                toTrack: intersectionsDV.Bind(x => x.UnweightedMeanSetPlaneIntersections)
                   .Map(x => x.GetAllIntersections().Choose()),
                newValueHandler: x =>
                {
                    // The weighted and unweighted trackers come in pairs, and exactly one of each
                    // pair passes its check for a given weighting; with weighting off only the
                    // unweighted one notifies.
                    if (this.intersectionTypeGetter.Value == eIntersectionType.MeanSetPlaneIntersections && !this.weightedDVT.ValueToTrack) 
                        this.OnIntersectionsChanged(); //if weighted is false and the WeightedMeanPole DVT is changing, we need to update.
                },
                delayFirstCall: false);
            
            this.weightedMeanSetPlaneIntersectionsDVT = new DynamicValueTracker<IEnumerable<Intersection<Planar>>>(
                toTrack: intersectionsDV.Bind(x => x.WeightedMeanSetPlaneIntersections)
                   .Map(x => x.GetAllIntersections().Choose()),
                newValueHandler: x =>
                {
                    if (this.intersectionTypeGetter.Value == eIntersectionType.MeanSetPlaneIntersections && this.weightedDVT.ValueToTrack)//Same as above except now we check if weighted is true 
                        this.OnIntersectionsChanged();
                },
                delayFirstCall: false);
            
            this.unweightedMeanSetPlaneAndUserPlaneIntersectionsDVT = new DynamicValueTracker<IEnumerable<Intersection<Planar>>>(
                toTrack: intersectionsDV.Bind(x => x.UnweightedMeanSetPlaneAndUserPlaneIntersections)
                   .Map(x => x.GetAllIntersections().Choose()),
                newValueHandler: x =>
                {
                    if(this.intersectionTypeGetter.Value == eIntersectionType.MeanSetPlaneAndUserPlaneIntersections && !this.weightedDVT.ValueToTrack)
                        this.OnIntersectionsChanged();
                },
                delayFirstCall: false);

            this.weightedMeanSetPlaneAndUserPlaneIntersectionsDVT = new DynamicValueTracker<IEnumerable<Intersection<Planar>>>(
                toTrack: intersectionsDV.Bind(x => x.WeightedMeanSetPlaneAndUserPlaneIntersections)
                   .Map(x => x.GetAllIntersections().Choose()),
                newValueHandler: x =>
                {
                    if(this.intersectionTypeGetter.Value == eIntersectionType.MeanSetPlaneAndUserPlaneIntersections && this.weightedDVT.ValueToTrack)
                        this.OnIntersectionsChanged();
                },
                delayFirstCall: false);

            // The positional true is delayFirstCall, matching only the set list tracker; the
            // others pass false.
            this.userPlaneIntersectionsDVT = new DynamicValueTracker<IEnumerable<Intersection<Planar>>>(
                toTrack: intersectionsDV.Bind(x => x.UserPlaneIntersections)
                   .Map(x => x.GetAllIntersections().Choose()),
                newValueHandler: x => 
                {
                    if(this.intersectionTypeGetter.Value == eIntersectionType.UserPlaneIntersections) 
                        this.OnIntersectionsChanged(); 
                }, 
                true);

            // One explicit notification after all trackers exist, so bindings read the initial
            // Intersections once construction is complete.
            this.OnIntersectionsChanged();
        }

        private void OnIsVisibleChanged(bool isVisible)
        {
            this.OnPropertyChanged("IsVisible");
        }

        /// <summary>
        /// The setter raises no notification itself; OnIsVisibleChanged raises it once the cached
        /// value reports the change.
        /// </summary>
        public bool IsVisible
        {
            get => this.isVisibleGetter.Value;
            set 
            {
                this.isVisible.SetState(value).Do();
            }
        }

        public string Name => "Intersections";

        public Func<bool>? ShouldUseProgressBarCheck { get; set; }
        public Func<int>? EstimatedIntersectionCountProvider { get; set; }

        /// <summary>
        /// Both critical flags are false when no CriticalVectorTracker was passed to the
        /// constructor.
        /// </summary>
        public bool ShouldVisuallyIndicateCriticalIntersections => CriticalVectorTracker?.ShouldVisuallyIndicateCriticalIntersections ?? false;

        public bool HighlightCriticalVectorsEnabled => CriticalVectorTracker?.HighlightCriticalVectorsEnabled ?? false;

        /// <summary>
        /// Returns whether the argument intersection is a critical vector based on critical vector tracking
        /// </summary>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public bool IsIntersectionInCriticalZone(TrendPlunge intersection)
        {
            // Without a tracker no intersection counts as critical.
            return CriticalVectorTracker?.IsIntersectionInCriticalZone(intersection) ?? false;
        }

        /// <summary>
        /// When any of the tracked display settings objects change, notifies that the symbol display settings changed
        /// </summary>
        private void OnIntersectionDisplaySettingsChanged()
        {
            // The notification carries the method name GetSymbolDisplaySetting, so listeners keyed
            // on that name re-query the symbol for each intersection.
            this.OnPropertyChanged(nameof(this.GetSymbolDisplaySetting));
        }

        /// <summary>
        /// A type change alters the type properties and also which tracker Intersections reads, so
        /// all three notifications are needed.
        /// </summary>
        private void OnIntersectionTypeChanged(eIntersectionType intersectionType)
        {
            this.OnPropertyChanged(nameof(this.IntersectionType));
            this.OnPropertyChanged(nameof(this.SelectedIntersectionType));
            this.OnIntersectionsChanged();
        }

        private void OnIntersectionsChanged()
        {
            this.OnPropertyChanged(nameof(this.Intersections));
        }

        /// <summary>
        /// Example: count 20, unweighted 12.4, weighted 7.6; with weighting on,
        /// TotalIntersectionsForCurrentWeighting gives Round(7.6) = 8, and with it off, Round(12.4)
        /// = 12.
        /// </summary>
        public void SetComputedTotals(int count, double unweighted, double weighted)
        {
            this.intersectionCount = count;
            this.totalIntersectionQuantityUnweighted = unweighted;
            this.totalIntersectionQuantityWeighted = weighted;


            // Both notifications follow all three assignments, so a listener never reads a count
            // and total from different calls.
            this.OnPropertyChanged(nameof(this.IntersectionCount));
            this.OnPropertyChanged(nameof(this.TotalIntersectionsForCurrentWeighting));
        }

        /// <summary>
        /// The selected pair always changes, but the intersection list only depends on it for the
        /// set versus set type.
        /// </summary>
        private void OnSetVersusSetChanged(SetVersusSet setVersusSet)
        {
            this.OnPropertyChanged(nameof(this.SelectedSetVersusSet));
            if (this.intersectionTypeGetter.Value == eIntersectionType.SetVersusSetPoleIntersections)
            {
                this.OnIntersectionsChanged();
            }
        }

        public eIntersectionType IntersectionType => this.intersectionTypeGetter.Value;
        public IEnumerable<IntersectionTypeVM> IntersectionTypes => EnumViewModel<eIntersectionType, IntersectionTypeVM>.AllOptions;
        /// <summary>
        /// Maps between the enum and its view model through EnumViewModel in both directions.
        /// </summary>
        public IntersectionTypeVM SelectedIntersectionType
        {
            get => EnumViewModel<eIntersectionType, IntersectionTypeVM>.FromEnumValue(this.intersectionTypeGetter.Value);
            set
            {
                // Skips the write when the value is unchanged, so re-selecting the same entry
                // raises no change chain.
                if (this.intersectionTypeGetter.Value != value.enumValue)
                {
                    this.intersectionType.SetState(value.enumValue).Do();
                }
            }
        }

        /// <summary>
        /// Recomputed on every read from the tracked set states, so it reflects the current set
        /// list.
        /// </summary>
        public IEnumerable<SetVersusSetVM> SetPairs => SetVersusSetVM.GetSetPairs(this.sets.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList());

        public SetVersusSetVM? SelectedSetVersusSet
        {
            // Null unless both sets are chosen, so a half-filled selection shows as no selection.
            get => (this.setVersusSet.Value.SetA is null || this.setVersusSet.Value.SetB is null) ?
                null : new SetVersusSetVM(this.setVersusSet.Value.SetA, this.setVersusSet.Value.SetB);
            // Assigning null clears both sets through the null-conditional access, and
            // GetIntersections then returns an empty list for the set versus set type.
            set => this.setVersusSet.SetState(new SetVersusSet { SetA = value?.SetPair.Item1, SetB = value?.SetPair.Item2 }).Do();
        }

        public IEnumerable<Intersection<Planar>> Intersections => this.GetIntersections();
        public int IntersectionCount => this.intersectionCount;
        /// <summary>
        /// Exactly three types count as pole types; every other type uses the plane symbol
        /// settings.
        /// </summary>
        public bool IsPoleIntersectionType => this.IntersectionType == eIntersectionType.AllPoleIntersections ||
            this.IntersectionType == eIntersectionType.AllSetVersusSetPoleIntersections ||
            this.IntersectionType == eIntersectionType.SetVersusSetPoleIntersections;


        /// <summary>
        /// Removes the three event subscriptions added in the constructor, so the shared states no
        /// longer call back into this entity.
        /// </summary>
        public void Dispose()
        {
            intersectionTypeGetter.ValueChanged -= OnIntersectionTypeChanged;
            setVersusSet.ValueChanged -= OnSetVersusSetChanged;
            isVisibleGetter.ValueChanged -= OnIsVisibleChanged;
            // The set list is mapped here for this entity alone, so its tracker ends it.
            setListDVT.Dispose();
        }


        /// <summary>
        /// The intersections of the current type. The mean set plane types follow the weighting; the
        /// set versus set type gives none until a pair of sets is chosen.
        /// </summary>
        private IEnumerable<Intersection<Planar>> GetIntersections()
        {
            // Read once, so the two mean set plane cases use the same weighting within one call.
            bool weighted = this.weightedDVT.ValueToTrack;
            switch (this.intersectionTypeGetter.Value)
            {
                case eIntersectionType.AllPoleIntersections:
                    return this.allPoleIntersectionsDVT.ValueToTrack;
                case eIntersectionType.AllSetVersusSetPoleIntersections:
                    return this.allSetVersusSetPoleIntersectionsDVT.ValueToTrack;
                case eIntersectionType.SetVersusSetPoleIntersections:
                    // Gives an empty list when the pair is null or either set is missing, so no
                    // lookup is attempted with an incomplete key.
                    SetVersusSet pair = this.setVersusSet.Value;
                    if (pair?.SetA == null || pair.SetB == null)
                        return Enumerable.Empty<Intersection<Planar>>();
                    // The orderless key lets sets A and B match an entry stored as B and A.
                    var key = new OrderlessPair<string>(pair.SetA.Value().ID, pair.SetB.Value().ID);
                    // A pair with no computed entry yields an empty list rather than an exception.
                    return this.setPair2SetVersusSetPoleIntersectionsDVT.ValueToTrack.TryGetValue(key, out var found)
                        ? found
                        : Enumerable.Empty<Intersection<Planar>>();
                case eIntersectionType.MeanSetPlaneIntersections:
                    return weighted ? this.weightedMeanSetPlaneIntersectionsDVT.ValueToTrack : this.unweightedMeanSetPlaneIntersectionsDVT.ValueToTrack;
                case eIntersectionType.UserPlaneIntersections:
                    return this.userPlaneIntersectionsDVT.ValueToTrack;
                case eIntersectionType.MeanSetPlaneAndUserPlaneIntersections:
                    return weighted ? this.weightedMeanSetPlaneAndUserPlaneIntersectionsDVT.ValueToTrack : this.unweightedMeanSetPlaneAndUserPlaneIntersectionsDVT.ValueToTrack;
                // Any type not listed above yields no intersections.
                default:
                    return Enumerable.Empty<Intersection<Planar>>();
            }
        }

        /// <summary>
        /// The computed total of intersections, weighted while weighting is applied, to the nearest whole
        /// number.
        /// </summary>
        public int TotalIntersectionsForCurrentWeighting => (int)Math.Round(this.weightedDVT.ValueToTrack
            ? this.totalIntersectionQuantityWeighted
            : this.totalIntersectionQuantityUnweighted);

        /// <summary>
        /// Pole intersection types use the grid symbols, plane intersection types the other symbols;
        /// critical picks the critical variant of either.
        /// </summary>
        public SymbolDisplaySetting GetSettingsForCriticalStatus(bool critical)
        {
            // The pole versus plane split comes from IsPoleIntersectionType, so a change of
            // intersection type also changes which pair of settings applies.
            if (this.IsPoleIntersectionType)
                return critical ? this.criticalIntersectionGridSettingsDVT.ValueToTrack : this.intersectionGridSettingsDVT.ValueToTrack;
            return critical ? this.criticalIntersectionOtherSettingsDVT.ValueToTrack : this.intersectionOtherSettingsDVT.ValueToTrack;
        }

        /// <summary>
        /// The symbol for one intersection: critical while critical vectors are highlighted and it lies in
        /// a critical zone. With no intersection given, the plain symbol of the current type.
        /// </summary>
        public SymbolDisplaySetting GetSymbolDisplaySetting(TrendPlunge? intersection)
        {
            // Short-circuit order: with no intersection given, or with critical indication off,
            // the critical zone lookup is never run and the plain symbol is used.
            bool critical = intersection is not null && this.ShouldVisuallyIndicateCriticalIntersections && this.IsIntersectionInCriticalZone(intersection);
            return this.GetSettingsForCriticalStatus(critical);
        }
    }
}
