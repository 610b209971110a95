/*
 * Maps the application's two reporting conventions, metric (MPa) and imperial (tons, ft), onto
 * unit collections and engineering unit systems, and translates between the units library's unit
 * objects and the API's UnitDefinition values. A shared SettableState<eUnitSystem> holds the
 * selected convention, and every current-unit property is recomputed from it on each read. When
 * that state changes, the view model raises IsMetric and broadcasts a UnitsChangedMessage. Static
 * tables list the selectable units per quantity, and a two-way dictionary pair converts unit
 * objects to definitions and back, falling back to unitless for anything not listed.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DipsAPI;
using EngineeringUnits;
using EngineeringUnits.Units;
using LORRAVIA.CommonCode;
using Dallatix.Units;

namespace DipsProject
{
    /// <summary>
    /// View model over a convention state it does not own, so other holders of the same
    /// SettableState see and drive the same selection.
    /// </summary>
    public class DipsUnitsVM : ObservableObject, IProvideDipsUnits
    {
        private readonly SettableState<eUnitSystem> reportingUnitConvention;

        /// <summary>
        /// Builds the system from the first raw unit of each of six quantities in the fixed order
        /// angle, length, area, volume, pressure, force; First() throws InvalidOperationException
        /// if any of those unit lists is empty.
        /// </summary>
        public static UnitSystem GetUnitSystemFromUnitsCollection(UnitsCollection unitsCollection)
        {
            return new UnitSystem(
                new List<RawUnit>
                {
                    unitsCollection.angle.Unit.ListOfUnits.First(),
                    unitsCollection.length.Unit.ListOfUnits.First(),
                    unitsCollection.area.Unit.ListOfUnits.First(),
                    unitsCollection.volume.Unit.ListOfUnits.First(),
                    unitsCollection.pressure.Unit.ListOfUnits.First(),
                    unitsCollection.force.Unit.ListOfUnits.First()
                });
        }

        // Units.
        public static UnitSystem metricUnits = GetUnitSystemFromUnitsCollection(UnitsCollection.MetricMPA);
        /// <summary>
        /// Both systems are computed once, during static initialization, from the two fixed
        /// collections.
        /// </summary>
        public static UnitSystem imperialUnits = GetUnitSystemFromUnitsCollection(UnitsCollection.ImperialTonsFt);

        public bool IsMetric
        {
            // Only Metric counts as metric; any other value of the shared state reads as
            // imperial.
            get => reportingUnitConvention.Value == eUnitSystem.Metric;
            // Setting false always stores Imperial. The setter raises no PropertyChanged itself;
            // notification comes only through the ValueChanged handler attached in the
            // constructor.
            set => reportingUnitConvention.SetState(value ? eUnitSystem.Metric : eUnitSystem.Imperial).Do();
        }

        public DipsUnitsVM(SettableState<eUnitSystem> reportingUnitConvention)
        {
            this.reportingUnitConvention = reportingUnitConvention;
            // Only IsMetric gets a PropertyChanged; CurrentUnitsCollection, length, angle and the
            // definition properties change with it but are not announced, so consumers must listen
            // for UnitsChangedMessage to refresh them.
            this.reportingUnitConvention.ValueChanged += _ =>
            {
                OnPropertyChanged(nameof(IsMetric));
                WeakReferenceMessenger.Default.Send(new UnitsChangedMessage(this));
            };
        }

        /// <summary>
        /// Allocates a new UnitSystem on every read rather than returning metricUnits or
        /// imperialUnits.
        /// </summary>
        public UnitSystem CurrentUnitSystem => GetUnitSystemFromUnitsCollection(CurrentUnitsCollection);

        public UnitsCollection CurrentUnitsCollection => IsMetric ? UnitsCollection.MetricMPA : UnitsCollection.ImperialTonsFt;

        public LengthUnit length => CurrentUnitsCollection.length;
        public AngleUnit angle => CurrentUnitsCollection.angle;

        /// <summary>
        /// Goes through the lookup table, so a unit missing from it yields UnitDefinition.Unitless
        /// rather than an error.
        /// </summary>
        public UnitDefinition LengthUnitDefinition => UnitDefinitionFromUnitTypebase(length);
        public UnitDefinition AngleUnitDefinition => UnitDefinitionFromUnitTypebase(angle);

        /// <summary>
        /// Lists the units offered per quantity, in the order the GetAll iterators yield them;
        /// Unitless gets an empty list, and ratio units such as Percent appear only in the
        /// conversion tables, not here.
        /// </summary>
        public static readonly Dictionary<IUnitType, IList<IUnitSymbol>> AllUnitsDict = new()
        {
            { UnitTypeVM.Unitless, [] },

            { UnitTypeVM.Length, [.. UnitSymbolVM.ListFromUnits(GetAllLengthUnits())] },
            { UnitTypeVM.Angle, [.. UnitSymbolVM.ListFromUnits(GetAllAngleUnits())] },
            { UnitTypeVM.Area, [.. UnitSymbolVM.ListFromUnits(GetAllAreaUnits())] },
            { UnitTypeVM.Volume, [.. UnitSymbolVM.ListFromUnits(GetAllVolumeUnits())] },

            { UnitTypeVM.Force, [.. UnitSymbolVM.ListFromUnits(GetAllForceUnits())] },
            { UnitTypeVM.Pressure, [.. UnitSymbolVM.ListFromUnits(GetAllPressureUnits())] },
        };

        /// <summary>
        /// Each of these lazy iterators restarts from the first unit on every enumeration, and its
        /// yield order sets the order of the matching AllUnitsDict list.
        /// </summary>
        public static IEnumerable<LengthUnit> GetAllLengthUnits()
        {
            yield return LengthUnit.Meter;
            yield return LengthUnit.Centimeter;
            yield return LengthUnit.Kilometer;
            yield return LengthUnit.Millimeter;
            yield return LengthUnit.Foot;
            yield return LengthUnit.Inch;
            yield return LengthUnit.Mile;
        }

        public static IEnumerable<AngleUnit> GetAllAngleUnits()
        {
            yield return AngleUnit.Degree;
            yield return AngleUnit.Radian;
        }

        public static IEnumerable<AreaUnit> GetAllAreaUnits()
        {
            yield return AreaUnit.SquareKilometer;
            yield return AreaUnit.SquareMeter;
            yield return AreaUnit.SquareCentimeter;
            yield return AreaUnit.SquareMile;
            yield return AreaUnit.SquareFoot;
            yield return AreaUnit.SquareInch;
        }

        public static IEnumerable<VolumeUnit> GetAllVolumeUnits()
        {
            yield return VolumeUnit.CubicMeter;
            yield return VolumeUnit.CubicFoot;
        }

        public static IEnumerable<ForceUnit> GetAllForceUnits()
        {
            yield return ForceUnit.Kilonewton;
            yield return ForceUnit.Meganewton;
            yield return ForceUnit.TonneForce;
            yield return ForceUnit.ShortTonForce;
            yield return ForceUnit.PoundForce;
            yield return ForceUnit.Poundal;
        }

        public static IEnumerable<PressureUnit> GetAllPressureUnits()
        {
            yield return PressureUnit.Kilopascal;
            yield return PressureUnit.Megapascal;
            yield return PressureUnit.TonneForcePerSquareMeter;
            yield return PressureUnit.KilopoundForcePerSquareFoot;
            yield return PressureUnit.KilopoundForcePerSquareInch;
            yield return PressureUnit.PoundForcePerSquareFoot;
            yield return PressureUnit.PoundForcePerSquareInch;
        }

        /// <summary>
        /// Returns the forward table's value collection, so it includes UnitDefinition.Unitless and
        /// UnitDefinition.Percent as well as every dimensional unit.
        /// </summary>
        public static IEnumerable<UnitDefinition> GetAllUnitDefinitions() => _unitTypebase2UnitDefinition.Values;

        #region Conversion functions

        public static UnitTypebase UnitTypebaseFromUnitDefinition(UnitDefinition unitDefinition)
        {
            // For example UnitDefinition.LengthFoot returns LengthUnit.Foot, while any definition
            // absent from the table returns Unitless.unitless instead of throwing.
            return _unitDefinition2UnitTypebase.TryGetValue(unitDefinition, out var v) ? v : Unitless.unitless;
        }
        public static UnitDefinition UnitDefinitionFromUnitTypebase(UnitTypebase? unitTypebase)
        {
            // A null argument and an unlisted unit both end at UnitDefinition.Unitless.
            if (unitTypebase is not null && _unitTypebase2UnitDefinition.TryGetValue(unitTypebase, out var v))
                return v;

            return UnitDefinition.Unitless;
        }

        /// <summary>
        /// Each key may appear once, since the collection initializer's Add throws on a duplicate
        /// key; each value must also be unique, because the reverse table is built from these
        /// pairs.
        /// </summary>
        private static readonly Dictionary<UnitTypebase, UnitDefinition> _unitTypebase2UnitDefinition = new()
        {
            // Unitless
            { Unitless.unitless, UnitDefinition.Unitless },
            { RatioUnit.Percent, UnitDefinition.Percent },

            // Length
            { LengthUnit.Meter, UnitDefinition.LengthMeter },
            { LengthUnit.Centimeter, UnitDefinition.LengthCentimeter },
            { LengthUnit.Kilometer, UnitDefinition.LengthKilometer },
            { LengthUnit.Millimeter, UnitDefinition.LengthMillimeter },
            { LengthUnit.Foot, UnitDefinition.LengthFoot },
            { LengthUnit.Inch, UnitDefinition.LengthInch },
            { LengthUnit.Mile, UnitDefinition.LengthMile },

            // Angle
            { AngleUnit.Degree, UnitDefinition.AngleDegree },
            { AngleUnit.Radian, UnitDefinition.AngleRadian },

            // Area
            { AreaUnit.SquareKilometer, UnitDefinition.AreaSquareKilometer },
            { AreaUnit.SquareMeter, UnitDefinition.AreaSquareMeter },
            { AreaUnit.SquareCentimeter, UnitDefinition.AreaSquareCentimeter },
            { AreaUnit.SquareMile, UnitDefinition.AreaSquareMile },
            { AreaUnit.SquareFoot, UnitDefinition.AreaSquareFoot },
            { AreaUnit.SquareInch, UnitDefinition.AreaSquareInch },

            // Volume
            { VolumeUnit.CubicMeter, UnitDefinition.VolumeCubicMeter },
            { VolumeUnit.CubicFoot, UnitDefinition.VolumeCubicFoot },

            // Force
            { ForceUnit.Kilonewton, UnitDefinition.ForceKilonewton },
            { ForceUnit.Meganewton, UnitDefinition.ForceMeganewton },
            { ForceUnit.TonneForce, UnitDefinition.ForceTonneForce },
            { ForceUnit.ShortTonForce, UnitDefinition.ForceShortTonForce },
            { ForceUnit.PoundForce, UnitDefinition.ForcePoundForce },
            { ForceUnit.Poundal, UnitDefinition.ForcePoundal },

            // Pressure
            { PressureUnit.Kilopascal, UnitDefinition.PressureKilopascal },
            { PressureUnit.Megapascal, UnitDefinition.PressureMegapascal },
            { PressureUnit.TonneForcePerSquareMeter, UnitDefinition.PressureTonneForcePerSquareMeter },
            { PressureUnit.KilopoundForcePerSquareFoot, UnitDefinition.PressureKilopoundForcePerSquareFoot },
            { PressureUnit.KilopoundForcePerSquareInch, UnitDefinition.PressureKilopoundForcePerSquareInch },
            { PressureUnit.PoundForcePerSquareFoot, UnitDefinition.PressurePoundForcePerSquareFoot },
            { PressureUnit.PoundForcePerSquareInch, UnitDefinition.PressurePoundForcePerSquareInch }
        };
        /// <summary>
        /// Static initializers run in textual order, so this must stay below the forward table;
        /// ToDictionary throws ArgumentException if two units map to the same definition.
        /// </summary>
        private static Dictionary<UnitDefinition, UnitTypebase> _unitDefinition2UnitTypebase = _unitTypebase2UnitDefinition.ToDictionary(x => x.Value, x => x.Key);
        #endregion
    }
}
