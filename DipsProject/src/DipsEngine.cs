/*
 * Connects project entities (sets, user planes, folds, orientation data sets and data filters) to
 * a compute pipeline built from DynamicValue objects. Each Add method maps a trackable item into a
 * cached DynamicValue of a compute-side object. It inserts that value at an index in the compute
 * task manager and records it in a dictionary keyed by the item's proto reference; each Remove
 * method undoes both, by index and by key. Orientation data sets become DataSetTraverse objects
 * that turn rows into poles on demand for a given minimum bias angle, with lengths converted into
 * the static Units system. RunComputeAll runs the unfiltered computation and then the filtered
 * ones.
 */
using AppAPI;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsComputeFlow;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.PoleData;
using DipsData.TraverseData;
using DipsProject.DataDescriptors;
using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;
using EngineeringUnits;
using EngineeringUnits.Units;
using LORRAVIA.CommonCode;
using SurveyData = DipsData.TraverseData.SurveyData;
using TrendPlunge = DipsData.BearingData.TrendPlunge;
using FreehandWindow = DipsData.FeatureAnalysis.FreehandWindow;
using DipDipDirection = DipsData.BearingData.DipDipDirection;
using SetStatisticsSettings = DipsComputeFlow.Data.SetStatisticsSettings;

namespace DipsProject
{
    public class DipsEngine
    {
        /// <summary>
        /// Minimum bias angle in radians, read from the weighting settings; the compute task
        /// manager receives this same value in the constructor.
        /// </summary>
        public readonly DynamicValue<double> minimumBiasAngleDV;


        /// <summary>
        /// Owns the unfiltered compute run and one compute run per filter, keyed by the filter's
        /// proto reference (see GetComputeRun).
        /// </summary>
        private readonly ComputeTaskManager<ProtoReference<DataFilter>> computeTaskManager;

        /// <summary>
        /// Picks the format that parsed custom-column values are converted into, for example Angle
        /// maps to degrees and Ratio to percent; Text and String share one text format, and
        /// UnitlessNumeric, Integer and Double share the unitless one. Any other data type throws
        /// InvalidOperationException.
        /// </summary>
        public static IDataFormatterModel unitsForType(eDataType d)
        {
            return d switch
            {
                eDataType.Text or eDataType.String => DataFormats.TextFormat,
                eDataType.Angle => DataFormats.AngleDegree,
                eDataType.Area => DataFormats.AreaSquareMeter,
                eDataType.Force => DataFormats.ForceKilonewton,
                eDataType.Length => DataFormats.LengthMeter,
                eDataType.Pressure => DataFormats.PressureKilopascal,
                eDataType.Ratio => DataFormats.Percent,
                eDataType.UnitlessNumeric or eDataType.Integer or eDataType.Double => DataFormats.UnitlessFormat,
                eDataType.Volume => DataFormats.VolumeCubicMeter,
                _ => throw new InvalidOperationException("inavlid dataType"),
            };
        }

        /// <summary>
        /// Compares the exact Type against six unit classes and returns that class's SI unit; every
        /// other type, including a derived or unrelated one, falls back to Unitless.unitless.
        /// </summary>
        public static UnitTypebase GetSIFromUnitTypebase(Type unitTypebase)
        {
            if (unitTypebase == typeof(AngleUnit)) return AngleUnit.SI;
            if(unitTypebase == typeof(LengthUnit)) return LengthUnit.SI;
            if(unitTypebase == typeof(AreaUnit)) return AreaUnit.SI;
            if(unitTypebase == typeof(VolumeUnit)) return VolumeUnit.SI;
            if(unitTypebase == typeof(PressureUnit)) return PressureUnit.SI;
            if (unitTypebase == typeof(ForceUnit)) return ForceUnit.SI;
            return Unitless.unitless;
        }

        /// <summary>
        /// These four dictionaries let callers find the cached value created for an entity; Add
        /// uses Dictionary.Add, so registering the same proto reference twice throws, and Remove
        /// uses the same key.
        /// </summary>
        public readonly Dictionary<ProtoReference<SetEntityInfo>, DynamicValue<SetWithID>> ProtoRef2SetCV = new();
        public readonly Dictionary<ProtoReference<PlaneEntityInfo>, DynamicValue<PlaneWithID>> ProtoRef2UserPlaneCV = new();
        public readonly Dictionary<ProtoReference<FoldEntityInfo>, DynamicValue<FoldWithID>> ProtoRef2FoldCV = new();
        public readonly Dictionary<ProtoReference<OrientationDataSet>, DynamicValue<ITraverseClosuredOverEverythingExceptBiasAngle>> ProtoRef2TraverseCV = new();
        /// <summary>
        /// minimumBiasAngleDV must be assigned before the task manager is created, because the
        /// manager is constructed from it.
        /// </summary>
        public DipsEngine(DynamicValue<WeightingSettings> weighting)
        {
            // The mapping reads MinimumBiasAngle.AngleRadians, so the angle always reaches the
            // compute code in radians, whatever unit the settings hold.
            minimumBiasAngleDV = DynamicValue.CachedDV<double>(DynamicValue.Map(weighting, x => x.MinimumBiasAngle.AngleRadians));
            computeTaskManager = new(minimumBiasAngleDV);
        }
        /// <summary>
        /// Each read calls GetPolesProviderDV on the unfiltered run; no filter is applied.
        /// </summary>
        public DynamicValue<IPolesProvider> unfilteredPolesProviderCV => computeTaskManager.UnfilteredComputeRun.GetPolesProviderDV();

        public DynamicValue<SetAssociations> unfilteredSetAssociationCV => computeTaskManager.UnfilteredComputeRun.Sets.SetAssociationOutput;
        public DynamicValue<IEnumerable<Set>> unfilteredSetListCV => computeTaskManager.UnfilteredComputeRun.Sets.SetList;

        /// <summary>
        /// The set window is rebuilt from the entity whenever the DynamicValue recomputes. ind is
        /// the set's position in the task manager's list and must stay in step with the caller's
        /// collection, because RemoveSet removes by position.
        /// </summary>
        public void AddSet(ITrackableSetItem<SetEntityInfo> setInfo, int ind)
        {
            DynamicValue<SetWithID> newSet = DynamicValue.CachedDV<SetWithID>(DynamicValue.Map(setInfo, (Func<SetEntityInfo, SetWithID>)(x =>
            {
                // Each case reads the one nullable window property that matches SetWindowType and
                // throws NullReferenceException if it is missing; the throw happens inside the
                // mapping, when the value is evaluated, not when AddSet is called.
                switch (x.SetWindowEntityInfo.SetWindowType)
                {
                    case eSetWindowType.Circular:
                        {
                            DipsAPI.CircularWindow? circularWindow = x.SetWindowEntityInfo.CircularSetWindow;
                            if (circularWindow is null) { throw new NullReferenceException(); }
                            // Angles go into the compute type in radians: the cone centre as a
                            // trend/plunge pole and the cone angle as its half-width.
                            return new SetWithID(circularWindow.ID, new DipsData.FeatureAnalysis.CircularWindow(new TrendPlunge(circularWindow.Center.Trend.AngleRadians, circularWindow.Center.Plunge.AngleRadians), circularWindow.ConeAngle.AngleRadians));
                        }
                    case eSetWindowType.Curved:
                        {
                            DipsAPI.CurvedWindow? curvedWindow = x.SetWindowEntityInfo.CurvedSetWindow;
                            if (curvedWindow is null) { throw new NullReferenceException(); }
                            // A curved window is defined only by its two corner bearings.
                            return new SetWithID(curvedWindow.ID, new DipsData.FeatureAnalysis.CurvedWindow(new TrendPlunge(curvedWindow.FirstCorner.Trend.AngleRadians, curvedWindow.FirstCorner.Plunge.AngleRadians), new TrendPlunge(curvedWindow.SecondCorner.Trend.AngleRadians, curvedWindow.SecondCorner.Plunge.AngleRadians)));
                        }
                    case eSetWindowType.WrappedFreehand:
                        {
                            WrappedFreehandWindow? wwwWindow = x.SetWindowEntityInfo.WrappedFreehandSetWindow;
                            if (wwwWindow is null) { throw new NullReferenceException(); }
                            // A wrapped freehand window has primary and secondary polygons, each
                            // converted vertex by vertex to radians and keeping its own IsWrapped
                            // flag.
                            return new SetWithID(wwwWindow.ID, new FreehandWindowWrapped(new FreehandWindow(wwwWindow.PrimaryWindow.Polygon.Select(tp => new TrendPlunge(tp.Trend.AngleRadians, tp.Plunge.AngleRadians)).ToList(), wwwWindow.PrimaryWindow.IsWrapped), new FreehandWindow(wwwWindow.SecondaryWindow.Polygon.Select(tp => new TrendPlunge(tp.Trend.AngleRadians, tp.Plunge.AngleRadians)).ToList(), wwwWindow.SecondaryWindow.IsWrapped)));
                        }
                    case eSetWindowType.Cluster:
                        {
                            DipsAPI.ClusterWindow? cw = x.SetWindowEntityInfo.ClusterSetWindow;
                            if (cw is null) { throw new NullReferenceException("ClusterSetWindow is null"); };
                            // The cluster bearings are passed on as a deferred Select over the
                            // entity's list; the centre and the wrap flag are passed separately.
                            var p = cw.ClusterBearings.Select(tp => new TrendPlunge(tp.Trend.AngleRadians, tp.Plunge.AngleRadians));
                            TrendPlunge trendPlunge = new TrendPlunge(cw.ClusterCenter.Trend.AngleRadians, cw.ClusterCenter.Plunge.AngleRadians);
                            DipsData.FeatureAnalysis.ClusterWindow window = new DipsData.FeatureAnalysis.ClusterWindow(p, trendPlunge, cw.IsWrappedCluster);
                            return new SetWithID(cw.ID, window);
                        }
                    // Any other window type throws when the mapping runs.
                    default: throw new NotImplementedException("Unknown set window type.");
                }
            })));
            // Statistics settings are a separate, uncached mapping of the same entity: flags for
            // one, two and three standard deviations plus an optional custom interval.
            DynamicValue<SetStatisticsSettings> statistics = DynamicValue.Map(setInfo, (Func<SetEntityInfo, SetStatisticsSettings>)(x => SetStatisticsSettings.OneTwoThreeStdDevWithCustomPercentage(x.SetWindowEntityInfo.StatisticsSettings.OneStdDev, x.SetWindowEntityInfo.StatisticsSettings.TwoStdDev, x.SetWindowEntityInfo.StatisticsSettings.ThreeStdDev, x.SetWindowEntityInfo.StatisticsSettings.UseCustomInterval, x.SetWindowEntityInfo.StatisticsSettings.CustomInterval)));
            // The compute side is updated first and the lookup dictionary second; both use the
            // same ind and key as RemoveSet.
            computeTaskManager.SetInsertAt(ind, newSet, statistics);
            ProtoRef2SetCV.Add(setInfo.GetProtoReference(), newSet);
        }
        /// <summary>
        /// Removal is positional in the task manager and by key in the dictionary, so ind must be
        /// the set's current position, not its position when it was added.
        /// </summary>
        public void RemoveSet(ITrackableSetItem<SetEntityInfo> oldItem, int ind)
        {
            computeTaskManager.SetRemoveAt(ind);
            ProtoRef2SetCV.Remove(oldItem.GetProtoReference());
        }


        /// <summary>
        /// A user plane is stored by its pole, converted from the entity's trend and plunge to
        /// radians.
        /// </summary>
        public void AddUserPlane(ITrackableSetItem<PlaneEntityInfo> userPlaneInfo, int ind)
        {
            DynamicValue<PlaneWithID> newPlane = DynamicValue.CachedDV<PlaneWithID>(DynamicValue.Map(userPlaneInfo, (Func<PlaneEntityInfo, PlaneWithID>)(x => new PlaneWithID(x.Plane.ID, new DipsData.FeatureAnalysis.Plane(new TrendPlunge(x.Plane.Pole.Trend.AngleRadians, x.Plane.Pole.Plunge.AngleRadians))))));
            computeTaskManager.UserPlaneInsertAt(ind, newPlane);
            ProtoRef2UserPlaneCV.Add(userPlaneInfo.GetProtoReference(), newPlane);
        }

        /// <summary>
        /// Same rule as RemoveSet: ind must be the plane's current position in the task manager's
        /// list.
        /// </summary>
        public void RemoveUserPlane(ITrackableSetItem<PlaneEntityInfo> oldItem, int ind)
        {
            computeTaskManager.UserPlaneRemoveAt(ind);
            ProtoRef2UserPlaneCV.Remove(oldItem.GetProtoReference());
        }

        /// <summary>
        /// A fold is always built from WrappedFreehandFoldWindow; its two polygons are converted
        /// the same way as a wrapped freehand set window.
        /// </summary>
        public void AddFold(ITrackableSetItem<FoldEntityInfo> foldInfo, int ind)
        {
            DynamicValue<FoldWithID> newFold = DynamicValue.CachedDV<FoldWithID>(DynamicValue.Map(foldInfo, (Func<FoldEntityInfo, FoldWithID>)(x => new FoldWithID(x.FoldWindowEntityInfo.WrappedFreehandFoldWindow.ID, new FreehandWindowWrapped(new FreehandWindow(x.FoldWindowEntityInfo.WrappedFreehandFoldWindow.PrimaryWindow.Polygon.Select(tp => new TrendPlunge(tp.Trend.AngleRadians, tp.Plunge.AngleRadians)).ToList(), x.FoldWindowEntityInfo.WrappedFreehandFoldWindow.PrimaryWindow.IsWrapped), new FreehandWindow(x.FoldWindowEntityInfo.WrappedFreehandFoldWindow.SecondaryWindow.Polygon.Select(tp => new TrendPlunge(tp.Trend.AngleRadians, tp.Plunge.AngleRadians)).ToList(), x.FoldWindowEntityInfo.WrappedFreehandFoldWindow.SecondaryWindow.IsWrapped))))));
            computeTaskManager.FoldInsertAt(ind, newFold);
            ProtoRef2FoldCV.Add(foldInfo.GetProtoReference(), newFold);
        }
        public void RemoveFold(ITrackableSetItem<FoldEntityInfo> oldItem, int ind)
        {
            computeTaskManager.FoldRemoveAt(ind);
            ProtoRef2FoldCV.Remove(oldItem.GetProtoReference());
        }
        /// <summary>
        /// Traverses go straight into the unfiltered run's traverse list rather than through a
        /// task-manager insert method. The static unitsForType is passed as the converter for
        /// custom-column values.
        /// </summary>
        public void AddTraverse(ITrackableSetItem<OrientationDataSet> newSet, int index)
        {
            DynamicValue<ITraverseClosuredOverEverythingExceptBiasAngle> newRef = DynamicValue.CachedDV<ITraverseClosuredOverEverythingExceptBiasAngle>(DynamicValue.Map(newSet, new Func<OrientationDataSet, ITraverseClosuredOverEverythingExceptBiasAngle>(x => GetTraverseDataFromOrientationDataSet(x, unitsForType))));
            computeTaskManager.UnfilteredComputeRun.Traverses.AddTraverse(newRef, index);
            ProtoRef2TraverseCV.Add(newSet.GetProtoReference(), newRef);
        }
        /// <summary>
        /// Removes by the traverse's current index in the unfiltered run and by proto reference.
        /// </summary>
        public void RemoveTraverse(ITrackableSetItem<OrientationDataSet> oldItem, int ind)
        {
            computeTaskManager.UnfilteredComputeRun.Traverses.RemoveTraverse(ind);
            ProtoRef2TraverseCV.Remove(oldItem.GetProtoReference());
        }

        /// <summary>
        /// async void: callers cannot await completion. Filtered runs start only after the
        /// unfiltered computation has finished, because they are chained after the await.
        /// </summary>
        public async void RunComputeAll()
        {
            await computeTaskManager.ComputeUnfiltered();
            RunComputeFilters();
        }
        /// <summary>
        /// Recomputes only the filtered runs; it relies on unfiltered results from an earlier
        /// ComputeUnfiltered.
        /// </summary>
        public async void RunComputeFilters()
        {
            await computeTaskManager.ComputeFiltered();
        }

        /// <summary>
        /// The filter is keyed by its proto reference; polesProvider supplies the poles the filter
        /// is applied to.
        /// </summary>
        public void AddFilter(ITrackableSetItem<DataFilter> dataFilter, DynamicValue<IPolesProvider> polesProvider)
        {
            computeTaskManager.AddFilter(dataFilter.GetProtoReference(), polesProvider);
        }
        public void RemoveFilter(ITrackableSetItem<DataFilter> dataFilter)
        {
            computeTaskManager.RemoveFilter(dataFilter.GetProtoReference());
        }
        public void ClearFilters()
        {
            computeTaskManager.ClearFilters();
        }
        /// <summary>
        /// A null filter, or one with no registered run (for example after RemoveFilter or
        /// ClearFilters), gets the unfiltered run instead of an error.
        /// </summary>
        public ComputeRun GetComputeRun(ProtoReference<DataFilter>? dataFilter)
        {
            if(dataFilter is not null && computeTaskManager.Filter2ComputeRuns.TryGetValue(dataFilter, out var run))
            {
                return run;
            }
            return computeTaskManager.UnfilteredComputeRun;
        }
        /// <summary>
        /// A provider that has no poles: Count is 0 and every call returns a new empty list.
        /// </summary>
        private class NonePolesProvider : IPolesProvider
        {
            public static readonly NonePolesProvider Instance = new();
            public int Count => 0;

            public IEnumerable<PoleWithExtraData> GetAllPoles()
            {
                return new List<PoleWithExtraData>();
            }
        }
        /// <summary>
        /// Reads the current values of the unfiltered run's outputs directly.
        /// </summary>
        public IEnumerable<DipsData.FeatureAnalysis.Plane> GetUserPlaneList() => computeTaskManager.UnfilteredComputeRun.UserPlanes.UserPlaneList.Value;
        public IEnumerable<Set> GetSetList() => computeTaskManager.UnfilteredComputeRun.Sets.SetList.Value;
        /// <summary>
        /// Returns null either when no association output exists yet or when the pole matches no
        /// set; otherwise it returns the first item of the matched tuple.
        /// </summary>
        public Set? GetSetAssociation(Pole pole) => computeTaskManager.UnfilteredComputeRun.Sets.SetAssociationOutput.Value?.GetSetAssociation(pole).Match(x => x.Item1, () => null);
        /// <summary>
        /// Uses the same fallback as GetComputeRun, so an unknown filter yields all unfiltered
        /// poles, each cast to Pole.
        /// </summary>
        public IEnumerable<Pole> GetPolesForFilter(ProtoReference<DataFilter>? filter)
        {
            return GetComputeRun(filter).GetPolesProviderDV().Value.GetAllPoles().Cast<Pole>();
        }
        /// <summary>
        /// Adapts an OrientationDataSet to the compute layer. It holds the row converter and the
        /// traverse geometry, and it computes poles from the rows every time they are enumerated,
        /// so edits to the rows show up on the next enumeration. The constructor replaces null
        /// extra-column and row lists on the data set with empty ones; this changes the caller's
        /// data set, but it lets GetPoles and GetColumns iterate without null checks.
        /// </summary>
        private class DataSetTraverse<TRow> : ITraverseClosuredOverEverythingExceptBiasAngle
        {
            Func<eDataType, IDataFormatterModel> unitsForType;
            private OrientationDataSet dataSet;
            private Func<OrientationDataSet, DiscontinuityData, TRow> inputToTraverseData;
            private ITraverseData<TRow> traverse;

            public DataSetTraverse(OrientationDataSet dataSet, Func<OrientationDataSet, DiscontinuityData, TRow> inputToTraverseData, ITraverseData<TRow> traverse, Func<eDataType, IDataFormatterModel> unitsForType)
            {

                this.unitsForType = unitsForType;
                this.dataSet = dataSet;
                this.inputToTraverseData = inputToTraverseData;
                this.traverse = traverse;
                dataSet.DiscontinuityExtraColumns ??= new();
                dataSet.DiscontinuityList ??= new();
            }
            public ITraverseData Traverse => traverse;

            /// <summary>
            /// An iterator: nothing is computed until the result is enumerated, and each
            /// enumeration reprocesses every row with the given minBiasAngle. The custom-column
            /// model is built once per enumeration and shared by all rows.
            /// </summary>
            public IEnumerable<PoleWithExtraData> GetPoles(double minBiasAngle)
            {
                var ccm = new CustomColumnModel(dataSet.DiscontinuityExtraColumns);

                foreach (var dataRow in dataSet.DiscontinuityList)
                {
                    // Each row goes through the type-specific converter and then through the
                    // traverse, which applies its geometry and the bias angle to produce the pole.
                    var input = inputToTraverseData(dataSet, dataRow);
                    var pole = traverse.ProcessPoleBearing(minBiasAngle, input);

                    var convertedValues = BuildCustomDataCache(dataSet.DiscontinuityExtraColumns.CustomColumns, ccm, dataRow.ExtraData, unitsForType);
                    // The closure casts the key to DataDescriptor and returns None for columns
                    // that had no value or failed to parse in this row.
                    var poleWithExtraData = new PoleWithExtraData(pole, traverse, (o) =>
                    {
                        if (convertedValues.TryGetValue((DataDescriptor)o, out object? val)) return Maybe.From(val);
                        return Maybe<object>.None;
                    });
                    yield return poleWithExtraData;
                }
            }
            /// <summary>
            /// For each custom column it fetches the raw value and its format, skips the column
            /// when the value is missing or does not parse, and otherwise stores the value
            /// converted by the target format for the column's data type. With the engine's
            /// unitsForType, a parsed Length value is handed, together with its own format model
            /// ftm, to the LengthMeter format's Convert.
            /// </summary>
            static Dictionary<DataDescriptor, object> BuildCustomDataCache(List<FullDataFormat> cols, CustomColumnModel ccm, CustomRowRawData crrd, Func<eDataType, IDataFormatterModel> unitsForType)
            {
                var dict = new Dictionary<DataDescriptor, object>();
                foreach (var c in cols)
                {
                    var raw = ccm.GetRawData(c.Descriptor, crrd, out var format);
                    if (raw.HasValue)
                    {
                        var ftm = DataTypes.TypeModelFromType(c.Descriptor.DataType).FormatModel(format);
                        Result<object> value = DataTypes.TypeModelFromType(c.Descriptor.DataType).FormatModel(format).Parse(raw.Value);
                        if (value.IsSuccess)
                        {
                            var converted = unitsForType(c.Descriptor.DataType).Convert(value.Value, ftm);
                            dict[c.Descriptor] = converted;
                        }
                    }
                }
                return dict;
            }
            /// <summary>
            /// Exposes the custom column definitions, which the constructor guarantees are
            /// non-null.
            /// </summary>
            public IEnumerable<object> GetColumns() => dataSet.DiscontinuityExtraColumns.CustomColumns;

        }
        /// <summary>
        /// Target unit system for every length conversion below; it is built from the first unit in
        /// each SI unit list for angle, length, area, volume, pressure and force, the same six
        /// types handled by GetSIFromUnitTypebase.
        /// </summary>
        public static EngineeringUnits.UnitSystem Units = new EngineeringUnits.UnitSystem(
           new List<RawUnit>
           {
                EngineeringUnits.Units.AngleUnit.SI.Unit.ListOfUnits.First(),
                EngineeringUnits.Units.LengthUnit.SI.Unit.ListOfUnits.First(),
                EngineeringUnits.Units.AreaUnit.SI.Unit.ListOfUnits.First(),
                EngineeringUnits.Units.VolumeUnit.SI.Unit.ListOfUnits.First(),
                EngineeringUnits.Units.PressureUnit.SI.Unit.ListOfUnits.First(),
                EngineeringUnits.Units.ForceUnit.SI.Unit.ListOfUnits.First(),
           }
           , null);

        /// <summary>
        /// Callers pass both orientation values in radians. Trend/plunge is taken as the pole
        /// directly; dip/dip direction and both strike conventions are converted to their pole
        /// bearing. Any other convention throws.
        /// </summary>
        public static TrendPlunge GetPoleFromOrientation(eOrientationConvention convention, double orientation1, double orientation2)
        {
            return convention switch
            {
                eOrientationConvention.TrendPlungeOrientation => new TrendPlunge(orientation1, orientation2),
                eOrientationConvention.DipDipDirectionOrientation => new DipDipDirection(orientation1, orientation2).GetPoleBearing(),
                eOrientationConvention.StrikeLeftDipOrientation => new StrikeLeftDip(orientation1, orientation2).GetPoleBearing(),
                eOrientationConvention.StrikeRightDipOrientation => new StrikeRightDip(orientation1, orientation2).GetPoleBearing(),
                _ => throw new NotImplementedException()
            };
        }
        /// <summary>
        /// Each component is converted from the length unit of the given formatter into the Units
        /// system.
        /// </summary>
        static Vector3D GetVector3D(Vector3 vector, DataFormatter units)
        {
            UnitTypebase LengthUnits = DataFormats.LengthFormatFromFormatModel(units).EngineeringUnit;
            return new Vector3D(new BaseUnit(vector.X, LengthUnits).As(Units), new BaseUnit(vector.Y, LengthUnits).As(Units), new BaseUnit(vector.Z, LengthUnits).As(Units));
        }
        /// <summary>
        /// Returns None for a missing position instead of throwing.
        /// </summary>
        static Maybe<Vector3D> createVector3DIfNotNull(Vector3? vector3, DataFormatter units)
        {
            if (vector3 is not null) return GetVector3D(vector3, units);
            return Maybe.None;
        }
        /// <summary>
        /// Returns None for a missing length; otherwise it converts like RequiredLength.
        /// </summary>
        static Maybe<double> OptionalLength(double? val, DataFormatter units)
        {
            if (val is not null) return RequiredLength(val.Value, units);
            return Maybe.None;
        }
        /// <summary>
        /// Expresses val, given in the formatter's length unit, in the length unit of Units.
        /// </summary>
        public static double RequiredLength(double val, DataFormatter units)
        {
            UnitTypebase LengthUnits = DataFormats.LengthFormatFromFormatModel(units).EngineeringUnit;
            return new BaseUnit(val, LengthUnits).As(Units);
        }
        /// <summary>
        /// Returns the larger of the traverse depth and the largest discontinuity distance, both
        /// converted. For example, a depth of 50 with rows at 12 and 63 gives 63; with no rows it
        /// gives the depth alone. Null rows and rows without a distance are skipped, and because
        /// maxDistance starts at 0, negative distances never count.
        /// </summary>
        static double LinearTraverseExtentMeters(OrientationDataSet dataSet)
        {
            double alongAxis = RequiredLength(dataSet.Depth, dataSet.TraverseDepthUnit);
            if (dataSet.DiscontinuityList is null || dataSet.DiscontinuityList.Count == 0) return alongAxis;
            double maxDistance = 0;
            foreach (var data in dataSet.DiscontinuityList)
            {
                if (data?.Distance is double dist)
                    maxDistance = Math.Max(maxDistance, RequiredLength(dist, dataSet.DiscontinuityDistanceUnit));
            }
            return Math.Max(alongAxis, maxDistance);
        }
        /// <summary>
        /// Spot mapping rows use the data set's discontinuity orientation convention; position,
        /// persistence and distance are all optional.
        /// </summary>
        static SpotMappingDiscontinuity BuildSpotMappingInputFromDataSet(OrientationDataSet dataSet, DiscontinuityData dataRow)
        {
            return new SpotMappingDiscontinuity(GetPoleFromOrientation(dataSet.DiscontinuityOrientationConvention, dataRow.Orientation1.AngleRadians, dataRow.Orientation2.AngleRadians),
                dataRow.Quantity, createVector3DIfNotNull(dataRow.Position, dataSet.DiscontinuityXYZUnit), OptionalLength(dataRow.Persistence, dataSet.DiscontinuityPersistenceUnit), OptionalLength(dataRow.Distance, dataSet.DiscontinuityDistanceUnit));
        }
        /// <summary>
        /// A missing distance becomes 0 through GetValueOrDefault, so that row is placed at the
        /// traverse's start location.
        /// </summary>
        static TeleviewerDiscontinuity BuildTeleviewerDiscontinuityInputFromDataSet(OrientationDataSet dataSet, DiscontinuityData dataRow, IBoreholeTraverse traverse)
        {
            double distance = RequiredLength(dataRow.Distance.GetValueOrDefault(), dataSet.DiscontinuityDistanceUnit);
            return new TeleviewerDiscontinuity(GetPoleFromOrientation(dataSet.DiscontinuityOrientationConvention, dataRow.Orientation1.AngleRadians, dataRow.Orientation2.AngleRadians),
                dataRow.Quantity, distance, traverse.GetLocation(distance), OptionalLength(dataRow.Persistence, dataSet.DiscontinuityPersistenceUnit));
        }
        /// <summary>
        /// Oriented core rows always read Orientation1 and Orientation2 as alpha and beta, ignoring
        /// the discontinuity orientation convention.
        /// </summary>
        static OrientedCoreDiscontinuity BuildOrientedCoreDiscontinuityInputFromDataSet(OrientationDataSet dataSet, DiscontinuityData dataRow, IBoreholeTraverse traverse)
        {
            double distance = RequiredLength(dataRow.Distance.GetValueOrDefault(), dataSet.DiscontinuityDistanceUnit);
            return new OrientedCoreDiscontinuity(new AlphaBeta(dataRow.Orientation1.AngleRadians, dataRow.Orientation2.AngleRadians),
                dataRow.Quantity, distance, traverse.GetLocation(distance), OptionalLength(dataRow.Persistence, dataSet.DiscontinuityPersistenceUnit));
        }
        /// <summary>
        /// Chooses the traverse geometry and row converter from OrientationDataType. Declination is
        /// applied to every traverse orientation built here and is also passed to the spot-mapping
        /// and televiewer traverse data. Linear borehole televiewer and linear scanline share one
        /// path. An unknown type throws.
        /// </summary>
        public static ITraverseClosuredOverEverythingExceptBiasAngle GetTraverseDataFromOrientationDataSet(OrientationDataSet dataSet, Func<eDataType, IDataFormatterModel> unitsForType)
        {
            var declination = new TrendBearing(dataSet.Declination.AngleRadians);
            if (dataSet.OrientationDataType == eOrientationDataType.SpotMapping)
            {
                // Spot mapping has no traverse orientation of its own; only the declination is
                // used.
                ISpotMappingTraverse spotMappingTraverse = new SpotMappingTraverse();
                SpotMappingTraverseData data = new SpotMappingTraverseData(dataSet.Name, spotMappingTraverse, declination);
                return new DataSetTraverse<SpotMappingDiscontinuity>(dataSet, BuildSpotMappingInputFromDataSet, data, unitsForType);
            }
            else if (dataSet.OrientationDataType == eOrientationDataType.PlanarMapping)
            {
                // The planar traverse orientation uses the data set's traverse
                // OrientationConvention, not the discontinuity convention.
                ISpotMappingTraverse spotMappingTraverse = new PlanarTraverse(new Planar(GetPoleFromOrientation(dataSet.OrientationConvention, dataSet.Orient1.AngleRadians, dataSet.Orient2.AngleRadians).ApplyDeclination(declination)));
                SpotMappingTraverseData data = new SpotMappingTraverseData(dataSet.Name, spotMappingTraverse, declination);
                return new DataSetTraverse<SpotMappingDiscontinuity>(dataSet, BuildSpotMappingInputFromDataSet, data, unitsForType);
            }
            else if (dataSet.OrientationDataType == eOrientationDataType.Clinorule)
            {
                // For a clinorule, Orient1 and Orient2 are used directly as trend and plunge in
                // radians.
                ISpotMappingTraverse spotMappingTraverse = new ClinoruleTraverse(new Linear(new TrendPlunge(dataSet.Orient1.AngleRadians, dataSet.Orient2.AngleRadians).ApplyDeclination(declination)));
                SpotMappingTraverseData data = new SpotMappingTraverseData(dataSet.Name, spotMappingTraverse, declination);
                return new DataSetTraverse<SpotMappingDiscontinuity>(dataSet, BuildSpotMappingInputFromDataSet, data, unitsForType);
            }
            else if (dataSet.OrientationDataType == eOrientationDataType.LinearBoreholeTeleviewer || dataSet.OrientationDataType == eOrientationDataType.LinearScanline)
            {
                // A straight hole starts at LocalPosition, and its length is the extent from
                // LinearTraverseExtentMeters.
                BoreholeTeleviewerTraverse boreholeTeleviewerTraverse = new(new Linear(new TrendPlunge(dataSet.Orient1.AngleRadians, dataSet.Orient2.AngleRadians).ApplyDeclination(declination)), GetVector3D(dataSet.LocalPosition, dataSet.TraverseXYZUnit), LinearTraverseExtentMeters(dataSet));
                TeleviewerTraverseData traverseDataWithOrientationConvention = new TeleviewerTraverseData(dataSet.Name, boreholeTeleviewerTraverse, declination);
                // The lambda captures this traverse so that each row can be located along it by
                // distance.
                return new DataSetTraverse<TeleviewerDiscontinuity>(dataSet, (o, d) => BuildTeleviewerDiscontinuityInputFromDataSet(o, d, boreholeTeleviewerTraverse), traverseDataWithOrientationConvention, unitsForType);
            }
            else if (dataSet.OrientationDataType == eOrientationDataType.CurvedBoreholeTeleviewer)
            {
                // LinearAtMidPoints selects midpoint desurveying and every other option selects
                // endpoints. LocalPosition must be non-null here, because Value is read from the
                // Maybe; each survey point converts its bearing with declination and its distance
                // from the survey unit.
                SurveyData surveyData = new(dataSet.DeSurveyOption == eDeSurveryOption.LinearAtMidPoints ? SurveyData.eDesurveyOption.LINEAR_MIDPOINTS : SurveyData.eDesurveyOption.LINEAR_ENDPOINTS, createVector3DIfNotNull(dataSet.LocalPosition, dataSet.TraverseXYZUnit).Value,
                    dataSet.SurveyList.Select(data => new SurveyData.SurveyDataPoint(new Linear(new TrendPlunge(data.Orientation.Trend.AngleRadians, data.Orientation.Plunge.AngleRadians).ApplyDeclination(declination)), RequiredLength(data.Distance, dataSet.SurveyDistanceUnit))).ToList());
                BoreholeTeleviewerTraverse boreholeTeleviewerTraverse = new(surveyData);
                TeleviewerTraverseData traverseData = new TeleviewerTraverseData(dataSet.Name, boreholeTeleviewerTraverse, declination);
                return new DataSetTraverse<TeleviewerDiscontinuity>(dataSet, (o, d) => BuildTeleviewerDiscontinuityInputFromDataSet(o, d, boreholeTeleviewerTraverse), traverseData, unitsForType);
            }
            else if (dataSet.OrientationDataType == eOrientationDataType.LinearBoreholeOrientedCore)
            {
                // The hole trend comes from Orient3, and the plunge is Orient2 minus π/2, so an
                // Orient2 of 90° gives plunge 0 and 135° gives 45°. Orient1 is passed as a
                // separate angle, and OrientedCoreTraverseData receives no declination.
                BoreholeOrientedCoreTraverse boreholeOrientedCoreTraverse = new(new Linear(new TrendPlunge(dataSet.Orient3.AngleRadians, (dataSet.Orient2.AngleRadians - Math.PI / 2.0)).ApplyDeclination(declination)), GetVector3D(dataSet.LocalPosition, dataSet.TraverseXYZUnit), LinearTraverseExtentMeters(dataSet), dataSet.Orient1.AngleRadians);
                OrientedCoreTraverseData data = new(dataSet.Name, boreholeOrientedCoreTraverse);
                return new DataSetTraverse<OrientedCoreDiscontinuity>(dataSet, (o, d) => BuildOrientedCoreDiscontinuityInputFromDataSet(o, d, boreholeOrientedCoreTraverse), data, unitsForType);
            }
            else if (dataSet.OrientationDataType == eOrientationDataType.CurvedBoreholeOrientedCore)
            {
                // Builds survey data as in the curved televiewer case, but converts LocalPosition
                // with GetVector3D directly.
                SurveyData surveyData = new(dataSet.DeSurveyOption == eDeSurveryOption.LinearAtMidPoints ? SurveyData.eDesurveyOption.LINEAR_MIDPOINTS : SurveyData.eDesurveyOption.LINEAR_ENDPOINTS, GetVector3D(dataSet.LocalPosition, dataSet.TraverseXYZUnit),
                    dataSet.SurveyList.Select(data => new SurveyData.SurveyDataPoint(new Linear(new TrendPlunge(data.Orientation.Trend.AngleRadians, data.Orientation.Plunge.AngleRadians).ApplyDeclination(declination)), RequiredLength(data.Distance, dataSet.SurveyDistanceUnit))).ToList());
                // The curved oriented-core traverse takes the survey plus Orient1 in radians.
                BoreholeOrientedCoreTraverse boreholeOrientedCoreTraverse = new(surveyData, dataSet.Orient1.AngleRadians);
                OrientedCoreTraverseData data = new(dataSet.Name, boreholeOrientedCoreTraverse);
                return new DataSetTraverse<OrientedCoreDiscontinuity>(dataSet, (o, d) => BuildOrientedCoreDiscontinuityInputFromDataSet(o, d, boreholeOrientedCoreTraverse), data, unitsForType);
            }
            // Reached for any OrientationDataType not handled above.
            throw new NotImplementedException("Unknown traverse type.");
        }
    }
}
