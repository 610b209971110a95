/*
 * Builds and maintains the ordered list of column view models that display processed pole data,
 * where each column reads one value from a PoleWithExtraData. The constructor creates fixed
 * columns for orientation, quantity, traverse, distance, weighting, set and location. Custom
 * columns are added later from FullDataFormat descriptions and tracked by descriptor, with a
 * separate list that keeps the order they were added in. Three trackers follow the reporting
 * convention, the unit formatters and whether a set compute exists. Convention and set changes
 * toggle visibility on the existing columns, while unit changes rebuild the length columns and the
 * numeric custom columns through builders that convert from the engine's natural format. Every
 * public change to the set of columns, and every unit change, ends by assigning a fresh list to
 * Columns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using CSharpFunctionalExtensions;
using LORRAVIA.CommonCode;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsData.BearingData;
using DipsData.PoleData;
using DipsProject.DataDescriptors;
using DipsProject.ViewModels;
using DipsComputeFlow.Data;
using DataFormats = DipsProject.DataDescriptors.DataFormats;

namespace DipsProject
{
    /// <summary>
    /// A collection of columns for viewing processed data.
    /// </summary>
    public partial class ProcessedDataColumnCollectionViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// The toolkit generates a public Columns property from this field that raises
        /// PropertyChanged when it is set. Its setter compares by reference, so callers must assign
        /// a new list rather than edit the current one. The constructor writes the field directly,
        /// so no notification is raised there.
        /// </summary>
        [ObservableProperty]
        private IList<IColumnVM> columns;

        /// <summary>
        /// Each tracker delays its first call, so no handler runs before the columns and builders
        /// exist; its ValueToTrack is read below to set the initial visibility and units of the
        /// columns, and its handler runs on later changes.
        /// </summary>
        public ProcessedDataColumnCollectionViewModel(DynamicValue<eOrientationConvention> reportingConventionSource, DynamicValue<AllUnitFormatters> allUnitsSource, DynamicValue<bool> hasSetComputeSource)
        {
            reportingConventionTracker = new DynamicValueTracker<eOrientationConvention>(reportingConventionSource, HandleReportingConventionChanged, delayFirstCall: true);
            allUnitsTracker = new DynamicValueTracker<AllUnitFormatters>(allUnitsSource, HandleAllUnitsChanged, delayFirstCall: true);
            setComputeStatusTracker = new DynamicValueTracker<bool>(hasSetComputeSource, HandleVisSettingsChanged, delayFirstCall: true);

            // naturalLengthModel is the format that the length getters below are treated as
            // returning values in. lengthModel is the user's chosen length unit. The builders
            // compare the two and convert only when they differ.
            IDataFormatterModel<double> naturalLengthModel = DipsEngine.unitsForType(eDataType.Length) as IDataFormatterModel<double>;
            INumericUnitHavingFormatterModel lengthModel = DataFormats.LengthFormatFromFormatModel(allUnitsTracker.ValueToTrack.Length);

            // Angles are read in degrees within [0, 360).
            TrendColumn = new ColumnVM<double>("Trend", new FullDataFormat()
            {
                Format = DataFormats.AngleDegree.Formatter,
                Descriptor = ColumnDataDescriptors.Trend,

            }, isVis: isTrendPlunge(reportingConventionTracker.ValueToTrack), (PoleWithExtraData pwed) => pwed.FPTrend.GetValueAsDegrees(actual: false));

            // Trend and Plunge share one visibility rule: they are shown only under the
            // trend/plunge convention.
            PlungeColumn = new ColumnVM<double>("Plunge", new FullDataFormat()
            {
                Format = DataFormats.AngleDegree.Formatter,
                Descriptor = ColumnDataDescriptors.Plunge,

            }, isVis: isTrendPlunge(reportingConventionTracker.ValueToTrack), (PoleWithExtraData pwed) => pwed.FPPlunge.GetValueAsDegrees(actual: false));

            // Dip is shown for every convention except trend/plunge, while DipDirection and each
            // strike column are shown only for their own convention. For example,
            // StrikeRightDipOrientation leaves Dip and StrikeRight visible and hides the other
            // four orientation columns.
            DipColumn = new ColumnVM<double>("Dip", new FullDataFormat()
            {
                Format = DataFormats.AngleDegree.Formatter,
                Descriptor = ColumnDataDescriptors.Dip,

            }, isVis: isNotTrendPlunge(reportingConventionTracker.ValueToTrack), (PoleWithExtraData pwed) => pwed.GetDipDipDirectionBearing().FPDip.GetValueAsDegrees(actual: false));

            DipDirectionColumn = new ColumnVM<double>("DipDirection", new FullDataFormat()
            {
                Format = DataFormats.AngleDegree.Formatter,
                Descriptor = ColumnDataDescriptors.DipDirection,

            }, isVis: isDipDipDirection(reportingConventionTracker.ValueToTrack), (PoleWithExtraData pwed) => pwed.GetDipDipDirectionBearing().FPDipDirection.GetValueAsDegrees(actual: false));

            StrikeLeftColumn = new ColumnVM<double>("StrikeLeft", new FullDataFormat()
            {
                Format = DataFormats.AngleDegree.Formatter,
                Descriptor = ColumnDataDescriptors.StrikeLeft,

            }, isVis: isStrikeLeft(reportingConventionTracker.ValueToTrack), (PoleWithExtraData pwed) => pwed.GetStrikeLeftDipBearing().FPStrikeL.GetValueAsDegrees(actual: false));

            StrikeRightColumn = new ColumnVM<double>("StrikeRight", new FullDataFormat()
            {
                Format = DataFormats.AngleDegree.Formatter,
                Descriptor = ColumnDataDescriptors.StrikeRight,

            }, isVis: isStrikeRight(reportingConventionTracker.ValueToTrack), (PoleWithExtraData pwed) => pwed.GetStrikeRightDipBearing().FPStrikeR.GetValueAsDegrees(actual: false));

            // Quantity is visible under every convention and is never converted.
            QuantityColumn = new ColumnVM<double>("Quantity", new FullDataFormat()
            {
                Format = new DataFormatter(), // empty formatter because quantity will not be formatted - it is an integer value.
                Descriptor = ColumnDataDescriptors.Quantity,

            }, isVis: true, (PoleWithExtraData pwed) => pwed.Quantity);

            TraverseColumn = new ColumnVM<object>("Traverse", new FullDataFormat()
            {
                Format = new DataFormatter(), // empty formatter, traverse is not a number.
                Descriptor = ColumnDataDescriptors.Traverse,

            }, isVis: true, (PoleWithExtraData pwed) => pwed.Traverse);

            // This column shares the Traverse header and descriptor with TraverseColumn but yields
            // the traverse's Name, or null when the traverse is not an ITraverseData. This is the
            // traverse column that AssembleColumnList lists.
            TraverseNameColumn = new ColumnVM<string>("Traverse", new FullDataFormat()
            {
                Format = new DataFormatter(), // empty formatter, traverse is not a number.
                Descriptor = ColumnDataDescriptors.Traverse,

            }, isVis: true, (PoleWithExtraData pwed) => (pwed.Traverse as
                DipsData.TraverseData.ITraverseData)?.Name);

            // Lifting the value to double? before GetValueOrDefault makes a pole with no distance
            // yield null rather than 0.
            DistanceBuilder = new ColumnBuilderNullableValueType<double>("Distance", ColumnDataDescriptors.Distance, naturalLengthModel, lengthModel, (PoleWithExtraData pwed) => pwed.Distance.Map(v => (double?)v).GetValueOrDefault());
            // The builder is kept so that HandleAllUnitsChanged can rebuild this column in a new
            // unit. A rebuild replaces the column object, which is why the builder-made properties
            // have private setters.
            DistanceColumn = DistanceBuilder.Build();

            // Weighting is built directly rather than through a builder, so a unit change leaves
            // it untouched.
            WeightingColumn = new ColumnVM<double?>("Weighting", new FullDataFormat() {
                Format = new DataFormatter(), // empty formatter because weighting will not be formatted.
                Descriptor = ColumnDataDescriptors.Weight,

            }, isVis: true, (PoleWithExtraData pwed) => pwed.Weight);

            // X, Y and Z each read one component of the optional location vector, so a pole with
            // no location gives null in all three.
            XBuilder = new ColumnBuilderNullableValueType<double>("X", ColumnDataDescriptors.X, naturalLengthModel, lengthModel, (PoleWithExtraData pwed) => pwed.Location.Map((Vector3D x) => x.X).Map(v => (double?)v).GetValueOrDefault());
            XColumn = XBuilder.Build();

            YBuilder = new ColumnBuilderNullableValueType<double>("Y", ColumnDataDescriptors.Y, naturalLengthModel, lengthModel, (PoleWithExtraData pwed) => pwed.Location.Map((Vector3D x) => x.Y).Map(v => (double?)v).GetValueOrDefault());
            YColumn = YBuilder.Build();

            ZBuilder = new ColumnBuilderNullableValueType<double>("Z", ColumnDataDescriptors.Z, naturalLengthModel, lengthModel, (PoleWithExtraData pwed) => pwed.Location.Map((Vector3D x) => x.Z).Map(v => (double?)v).GetValueOrDefault());
            ZColumn = ZBuilder.Build();

            // Persistence is also a length and is rebuilt with the other four length columns when
            // units change.
            PersistanceBuilder = new ColumnBuilderNullableValueType<double>("Persistence", ColumnDataDescriptors.Persistence, naturalLengthModel, lengthModel, (PoleWithExtraData pwed) => pwed.Persistence.Map(v => (double?)v).GetValueOrDefault());
            PersistenceColumn = PersistanceBuilder.Build();

            // Both set columns take their starting visibility from whether a set compute exists.
            SetColumn = new ColumnVM<object>("Set", new FullDataFormat()
            {
                Format = new DataFormatter(), // empty formatter, set is not a number.
                Descriptor = ColumnDataDescriptors.Set,

            }, isVis: setComputeStatusTracker.ValueToTrack, (PoleWithExtraData pwed) => pwed.Set);

            // Yields the set's ID when the set is a SetWithID, otherwise null.
            SetNameColumn = new ColumnVM<string>("Set", new FullDataFormat()
            {
                Format = new DataFormatter(), // empty formatter because set name will not be formatted.
                Descriptor = ColumnDataDescriptors.Set,

            }, isVis: setComputeStatusTracker.ValueToTrack, (PoleWithExtraData pwed) => (pwed.Set as SetWithID)?.ID);

            // Custom column lists are empty at this point, so the list holds only the fixed
            // columns.
            columns = AssembleColumnList();
        }

        #region Standard Properties
        public ColumnVM<double> TrendColumn { get; }
        public ColumnVM<double> PlungeColumn { get; }
        public ColumnVM<double> DipColumn { get; }
        public ColumnVM<double> DipDirectionColumn { get; }
        public ColumnVM<double> StrikeLeftColumn { get; }
        public ColumnVM<double> StrikeRightColumn { get; }
        public ColumnVM<double> QuantityColumn { get; }
        public ColumnVM<object> TraverseColumn { get; }
        public ColumnVM<string> TraverseNameColumn { get; }
        public IColumnVM<double?> DistanceColumn { get; private set; }
        public ColumnVM<double?> WeightingColumn { get; }
        public IColumnVM<double?> XColumn { get; private set; }
        public IColumnVM<double?> YColumn { get; private set; }
        public IColumnVM<double?> ZColumn { get; private set; }
        public IColumnVM<double?> PersistenceColumn { get; private set; }
        public ColumnVM<object> SetColumn { get; }
        public ColumnVM<string> SetNameColumn { get; }
        #endregion

        /// <summary>
        /// Holds one custom column per descriptor. InternalAdd checks this map to ignore a
        /// descriptor that is already present.
        /// </summary>
        private readonly Dictionary<DataDescriptor, IColumnVM> customColumns = new Dictionary<DataDescriptor, IColumnVM>();

        /// <summary>
        /// Only numeric custom columns get a builder. String custom columns are made once and are
        /// not rebuilt on unit changes.
        /// </summary>
        private readonly Dictionary<DataDescriptor, ColumnBuilderBase<double?, double>> customColumnBuilders = new Dictionary<DataDescriptor, ColumnBuilderBase<double?, double>>();

        /// <summary>
        /// Custom columns in the order they were added; AssembleColumnList appends them after the
        /// fixed columns. A rebuilt column replaces its entry at the same index, so the order
        /// survives unit changes.
        /// </summary>
        private readonly List<IColumnVM> columnViewOrder = new List<IColumnVM>();

        /// <summary>
        /// Builders for the five length columns. Each builder's destinationFormatter is swapped
        /// when units change, and the column is then rebuilt from it.
        /// </summary>
        private readonly ColumnBuilderBase<double?, double> DistanceBuilder;
        private readonly ColumnBuilderBase<double?, double> XBuilder;
        private readonly ColumnBuilderBase<double?, double> YBuilder;
        private readonly ColumnBuilderBase<double?, double> ZBuilder;
        private readonly ColumnBuilderBase<double?, double> PersistanceBuilder;


        /// <summary>
        /// Each tracker's ValueToTrack gives the current value, both in the constructor and when a
        /// custom column needs its starting unit.
        /// </summary>
        private readonly DynamicValueTracker<eOrientationConvention>  reportingConventionTracker;
        private readonly DynamicValueTracker<AllUnitFormatters> allUnitsTracker;
        private readonly DynamicValueTracker<bool> setComputeStatusTracker;

        /// <summary>
        /// Stops following the reporting convention, the units and the set compute status.
        /// </summary>
        public void Dispose()
        {
            reportingConventionTracker.Dispose();
            allUnitsTracker.Dispose();
            setComputeStatusTracker.Dispose();
        }


        /// <summary>
        /// Descriptors that already have a custom column are skipped. The list is rebuilt once for
        /// the whole batch, so the view is notified once.
        /// </summary>
        public void AddNewColumnModels(IEnumerable<FullDataFormat> cols)
        {
            foreach (FullDataFormat f in cols)
            {
                InternalAdd(f);
            }

            Columns = AssembleColumnList();
        }

        /// <summary>
        /// Same as AddNewColumnModels for a single description.
        /// </summary>
        public void AddNewColumnModel(FullDataFormat col)
        {
            InternalAdd(col);
            Columns = AssembleColumnList();
        }

        /// <summary>
        /// Replaces all custom columns. Clearing first drops descriptors missing from cols; if cols
        /// repeats a descriptor, only its first entry is kept.
        /// </summary>
        public void SetCustomColumnModels(IEnumerable<FullDataFormat> cols)
        {
            InternalClear();
            foreach (FullDataFormat f in cols)
            {
                InternalAdd(f);
            }

            Columns = AssembleColumnList();
        }

        /// <summary>
        /// Visibility is changed on the existing column objects, so Columns is not reassigned here.
        /// For example, switching to DipDipDirectionOrientation hides Trend, Plunge and both strike
        /// columns and shows Dip and DipDirection.
        /// </summary>
        private void HandleReportingConventionChanged(eOrientationConvention reportingConvention)
        {
            TrendColumn.IsVisible = isTrendPlunge(reportingConvention);
            PlungeColumn.IsVisible = isTrendPlunge(reportingConvention);
            DipColumn.IsVisible = isNotTrendPlunge(reportingConvention);
            DipDirectionColumn.IsVisible = isDipDipDirection(reportingConvention);
            StrikeLeftColumn.IsVisible = isStrikeLeft(reportingConvention);
            StrikeRightColumn.IsVisible = isStrikeRight(reportingConvention);
        }

        /// <summary>
        /// Each length builder gets the new destination unit and builds a new column object. The
        /// replaced properties only reach the view once Columns is reassigned at the end.
        /// </summary>
        private void HandleAllUnitsChanged(AllUnitFormatters allUnits)
        {
            IDataFormatterModel<double> naturalLengthModel = DipsEngine.unitsForType(eDataType.Length) as IDataFormatterModel<double>; // The length model in DipsEngine is not going to change, as that only changes when TXX is loaded, so we can use it like a constant.
            INumericUnitHavingFormatterModel lengthModel = DataFormats.LengthFormatFromFormatModel(allUnits.Length);

            DistanceBuilder.destinationFormatter = lengthModel;
            DistanceColumn = DistanceBuilder.Build();

            XBuilder.destinationFormatter = lengthModel;
            XColumn = XBuilder.Build();

            YBuilder.destinationFormatter = lengthModel;
            YColumn = YBuilder.Build();

            ZBuilder.destinationFormatter = lengthModel;
            ZColumn = ZBuilder.Build();

            PersistanceBuilder.destinationFormatter = lengthModel;
            PersistenceColumn = PersistanceBuilder.Build();

            // Each numeric custom column whose descriptor has one of these six data types moves to
            // the user's unit for that type. Custom columns of other types keep the format they
            // started with.
            UpdateCustomColumnsForUnitType(eDataType.Length, DataFormats.LengthFormatFromFormatModel(allUnits.Length));
            UpdateCustomColumnsForUnitType(eDataType.Angle, DataFormats.AngleFormatFromFormatModel(allUnits.Angle));
            UpdateCustomColumnsForUnitType(eDataType.Area, DataFormats.AreaFormatFromFormatModel(allUnits.Area));
            UpdateCustomColumnsForUnitType(eDataType.Volume, DataFormats.VolumeFormatFromFormatModel(allUnits.Volume));
            UpdateCustomColumnsForUnitType(eDataType.Force, DataFormats.ForceFormatFromFormatModel(allUnits.Force));
            UpdateCustomColumnsForUnitType(eDataType.Pressure, DataFormats.PressureFormatFromFormatModel(allUnits.Pressure));

            Columns = AssembleColumnList(); // Columns will have updated when formats changed, so notify the view that the columns need to be refreshed.
        }

        /// <summary>
        /// Rebuilds every numeric custom column of the given data type in the target format. Only
        /// the values in customColumns and columnViewOrder are written; the dictionary being
        /// enumerated is not changed, so the loop can continue.
        /// </summary>
        private void UpdateCustomColumnsForUnitType(eDataType dataType, IDataFormatterModel<double> targetFormatModel)
        {
            foreach (KeyValuePair<DataDescriptor, ColumnBuilderBase<double?, double>> kvp in customColumnBuilders)
            {
                if (kvp.Key.DataType == dataType)
                {
                    kvp.Value.destinationFormatter = targetFormatModel;
                    IColumnVM<double?> colVM = kvp.Value.Build();
                    customColumns[kvp.Key] = colVM;
                    // The rebuilt column is matched to its old entry by descriptor. The index is
                    // -1 when no entry carries that descriptor, and the order list is then left as
                    // it was.
                    int index = columnViewOrder.FindIndex(c => c.UnitType.Descriptor.Equals(kvp.Key));
                    if (index >= 0)
                    {
                        columnViewOrder[index] = colVM;
                    }
                }
            }
        }

        /// <summary>
        /// Only SetNameColumn's visibility is toggled, in place, so Columns is not reassigned.
        /// </summary>
        private void HandleVisSettingsChanged(bool hasSetCompute)
        {            
            SetNameColumn.IsVisible = hasSetCompute;
        }

        /// <summary>
        /// Returns a new list on each call, built from the current property values. For this reason
        /// it must run after any column rebuild for the view to see the new objects. Fixed columns
        /// come first in a set order, followed by the custom columns.
        /// </summary>
        private List<IColumnVM> AssembleColumnList()
        {
            List <IColumnVM> columns = new List<IColumnVM>
            {
                TrendColumn,
                PlungeColumn,
                DipColumn,
                DipDirectionColumn,
                StrikeLeftColumn,
                StrikeRightColumn,
                QuantityColumn,
                TraverseNameColumn,
                DistanceColumn,
                WeightingColumn,
                SetNameColumn,

                XColumn,
                YColumn,
                ZColumn,
                PersistenceColumn,
            };

            foreach (IColumnVM colVM in columnViewOrder)
            {
                columns.Add(colVM);
            }

            return columns;
        }

        /// <summary>
        /// The kind of column is chosen from the format model that the descriptor's data type gives
        /// for col.Format. A string model yields a plain string column shown in the engine's
        /// natural format. A double model yields a builder-made column that starts in the user's
        /// current unit for that type.
        /// </summary>
        private void InternalAdd(FullDataFormat col)
        {
            if (customColumns.ContainsKey(col.Descriptor))
            {
                return; // don't add it again if the custom column already exists.
            }

            // col.Format only decides the column kind; the column's own display format comes from
            // the engine or the user's units.
            IDataFormatterModel formatModel = DataTypes.TypeModelFromType(col.Descriptor.DataType).FormatModel(col.Format);
            IColumnVM? newColVM = null;
            if (formatModel is IDataFormatterModel<string> stringFormatModel)
            {
                IDataFormatterModel naturalFormatModel = DipsEngine.unitsForType(col.Descriptor.DataType);

                FullDataFormat desiredFormat = new FullDataFormat {
                    Descriptor = col.Descriptor,
                    Format = naturalFormatModel.Formatter
                };

                // The raw extra value is parsed with the string format model, and a failed parse,
                // like a missing value, shows as an empty string.
                newColVM = new ColumnVM<string>(col.Descriptor.DataName.DataName, desiredFormat, isVis: true, (PoleWithExtraData pwed) => pwed.GetExtraData(col.Descriptor).Map((object x) => x as string).Map(delegate (string x)                {
                    return stringFormatModel.Parse(x).GetValueOrDefault(string.Empty);
                }).GetValueOrDefault(string.Empty));

            }
            else if (formatModel is IDataFormatterModel<double>)
            {
                IDataFormatterModel<double> naturalFormatModel = DipsEngine.unitsForType(col.Descriptor.DataType) as IDataFormatterModel<double>;
                IDataFormatterModel<double> initialDestinationModel = GetInitialFormatModelForDataType(col.Descriptor.DataType);
                // The stored extra value is unboxed with a cast to double, so it must be held as a
                // boxed double. A missing value gives null.
                var colbuilder = new ColumnBuilderNullableValueType<double>(col.Descriptor.DataName.DataName, col.Descriptor, naturalFormatModel, initialDestinationModel, (PoleWithExtraData pwed) => pwed.GetExtraData(col.Descriptor).Map((object x) => (double)x).Map(v => (double?)v).GetValueOrDefault());
                // Registering the builder is what lets UpdateCustomColumnsForUnitType rebuild this
                // column later.
                customColumnBuilders.Add(col.Descriptor, colbuilder);
                newColVM = colbuilder.Build();
            }

            // The ContainsKey check above guarantees that this Add does not meet an existing key.
            customColumns.Add(col.Descriptor, newColVM);
            columnViewOrder.Add(newColVM);
        }

        /// <summary>
        /// Returns the live order list itself, so the caller sees later additions, rebuilds and
        /// clears.
        /// </summary>
        public IEnumerable<IColumnVM> GetCustomColumns()
        {
            return columnViewOrder;
        }

        /// <summary>
        /// All three collections are emptied together so that descriptors, builders and order stay
        /// consistent.
        /// </summary>
        private void InternalClear()
        {
            customColumns.Clear();
            customColumnBuilders.Clear();
            columnViewOrder.Clear();
        }

        /// <summary>
        /// The format that a numeric column of the given data type starts in: the user's current
        /// unit for that type, or the engine's natural format for types without a unit choice.
        /// </summary>
        private IDataFormatterModel<double> GetInitialFormatModelForDataType(eDataType dataType)
        {
            AllUnitFormatters allUnits = allUnitsTracker.ValueToTrack;
            // The six typed cases match those in HandleAllUnitsChanged, so a new custom column
            // starts in the same unit that a later unit change would give it.
            return dataType switch
            {
                eDataType.Length => DataFormats.LengthFormatFromFormatModel(allUnits.Length),
                eDataType.Angle => DataFormats.AngleFormatFromFormatModel(allUnits.Angle),
                eDataType.Area => DataFormats.AreaFormatFromFormatModel(allUnits.Area),
                eDataType.Volume => DataFormats.VolumeFormatFromFormatModel(allUnits.Volume),
                eDataType.Force => DataFormats.ForceFormatFromFormatModel(allUnits.Force),
                eDataType.Pressure => DataFormats.PressureFormatFromFormatModel(allUnits.Pressure),
                _ => (IDataFormatterModel<double>)DipsEngine.unitsForType(dataType),
            };
        }

        /// <summary>
        /// Orientation convention tests used both for the starting visibility and on each
        /// convention change.
        /// </summary>
        private static bool isTrendPlunge(eOrientationConvention type)
        {
            return type == eOrientationConvention.TrendPlungeOrientation;
        }

        private static bool isNotTrendPlunge(eOrientationConvention type)
        {
            return type != eOrientationConvention.TrendPlungeOrientation;
        }

        private static bool isDipDipDirection(eOrientationConvention type)
        {
            return type == eOrientationConvention.DipDipDirectionOrientation;
        }
        
        private static bool isStrikeLeft(eOrientationConvention type)
        {
            return type == eOrientationConvention.StrikeLeftDipOrientation;
        }
        
        private static bool isStrikeRight(eOrientationConvention type)
        {
            return type == eOrientationConvention.StrikeRightDipOrientation;
        }

        /// <summary>
        /// Keeps everything needed to make a column, so the column can be rebuilt after
        /// destinationFormatter changes. TOut is the value the column shows, and TDataFormatter is
        /// the value type both formatters handle.
        /// </summary>
        private abstract class ColumnBuilderBase<TOut, TDataFormatter> {
            public ColumnBuilderBase(string fieldName, DataDescriptor desriptor, IDataFormatterModel<TDataFormatter> naturalFormatter, IDataFormatterModel<TDataFormatter> initDesFormatter, Func<PoleWithExtraData, TOut> getterUnderNaturalFormat)
            {
                this.fieldName = fieldName;
                this.desriptor = desriptor;
                this.naturalFormatter = naturalFormatter;
                this.getterUnderNaturalFormat = getterUnderNaturalFormat;

                // Builder-made columns start visible and nothing here changes that.
                this.isVis = true;
                this.destinationFormatter = initDesFormatter;
            }

            public bool isVis { get; set; }
            public IDataFormatterModel<TDataFormatter> destinationFormatter { get; set; }

            protected readonly string fieldName;
            protected readonly DataDescriptor desriptor;
            protected readonly IDataFormatterModel<TDataFormatter> naturalFormatter;
            protected readonly Func<PoleWithExtraData, TOut> getterUnderNaturalFormat;

            protected abstract Func<PoleWithExtraData, TOut> mapFunc();

            /// <summary>
            /// Each call makes a new column and fixes the current destination format into it as its
            /// display format. The converting getter returned by mapFunc reads destinationFormatter
            /// each time it runs.
            /// </summary>
            public IColumnVM<TOut> Build ()
            {
                var desFormat = new FullDataFormat() {
                    Descriptor = desriptor,
                    Format = (destinationFormatter as IDataFormatterModel).Formatter,
                };
                return new ColumnVM<TOut>(fieldName, desFormat, isVis, mapFunc());
            } 
        }

        /// <summary>
        /// For nullable value columns, a null from the getter passes through unconverted, and any
        /// other value is converted.
        /// </summary>
        private class ColumnBuilderNullableValueType<T> : ColumnBuilderBase<T?, T> where T : struct
        {
            public ColumnBuilderNullableValueType(string fieldName, DataDescriptor desriptor, IDataFormatterModel<T> naturalFormatter, IDataFormatterModel<T> initDesFormatter, Func<PoleWithExtraData, T?> getterUnderNaturalFormat) : base(fieldName, desriptor, naturalFormatter, initDesFormatter, getterUnderNaturalFormat)                {
            }

            protected override Func<PoleWithExtraData, T?> mapFunc()
            {
                // When the destination equals the natural format, the raw getter is returned and
                // no conversion runs. Otherwise a natural value of 10 goes to
                // destinationFormatter.Convert with naturalFormatter as the source, so a
                // destination unit ten times smaller would show 100.
                if (naturalFormatter.Equals(destinationFormatter))
                {
                    return getterUnderNaturalFormat;
                } else
                {
                    return (PoleWithExtraData pwed) => {
                        T? naturalValue = getterUnderNaturalFormat(pwed);
                        if (!naturalValue.HasValue)
                        {
                            return null;
                        }
                        return destinationFormatter.Convert(naturalValue.Value, naturalFormatter);
                    };
                }
            }
        }

        /// <summary>
        /// Same scheme for non-nullable values: there is no null check, so every value is passed to
        /// Convert whenever the two formats differ.
        /// </summary>
        private class ColumnBuilder<T> : ColumnBuilderBase<T, T>
        {
            public ColumnBuilder(string fieldName, DataDescriptor desriptor, IDataFormatterModel<T> naturalFormatter, IDataFormatterModel<T> initDesFormatter, Func<PoleWithExtraData, T> getterUnderNaturalFormat) : base(fieldName, desriptor, naturalFormatter, initDesFormatter, getterUnderNaturalFormat)
            {
            }

            protected override Func<PoleWithExtraData, T> mapFunc()
            {
                if (naturalFormatter.Equals(destinationFormatter))
                {
                    return getterUnderNaturalFormat;
                }
                else
                {
                    return (PoleWithExtraData pwed) => {
                        T naturalValue = getterUnderNaturalFormat(pwed);
                        return destinationFormatter.Convert(naturalValue, naturalFormatter);
                    };
                }
            }
        }
    }
}
