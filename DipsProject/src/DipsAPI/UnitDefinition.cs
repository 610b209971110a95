/*
 * Declares the fixed set of display units as shared record instances, each combining a format from
 * eUnitFormat, a quantity kind from eUnitType and a symbol taken from UnitStrings. The enum names
 * resolve through the static import of DataFormats. Every field is static readonly, so each
 * instance is built once when the type is first used and the field never points elsewhere. Callers
 * may still build other combinations with the public constructor.
 */
using static DipsProject.DataDescriptors.DataFormats;

namespace DipsAPI
{
    /// <summary>
    /// How a value is shown: its format, the kind of quantity and the unit's symbol. Two definitions
    /// with the same three parts are equal, so a definition built from stored text finds its unit.
    /// </summary>
    public record UnitDefinition(eUnitFormat UnitFormat, eUnitType UnitType, string Unit)
    {
        /// <summary>
        /// Unitless and Text share UnitType and an empty Unit, so UnitFormat alone tells them
        /// apart: Numeric versus Text makes the two records unequal.
        /// </summary>
        public static readonly UnitDefinition Unitless = new(eUnitFormat.Numeric, eUnitType.Unitless, string.Empty);
        /// <summary>
        /// Percent keeps UnitType Unitless and differs only by its Percentage format and symbol, so
        /// code that groups by UnitType puts it beside Unitless and Text rather than in a kind of
        /// its own.
        /// </summary>
        public static readonly UnitDefinition Percent = new(eUnitFormat.Percentage, eUnitType.Unitless, UnitStrings.RatioPercent);
        public static readonly UnitDefinition Text = new(eUnitFormat.Text, eUnitType.Unitless, string.Empty);

        /// <summary>
        /// The seven length entries share format and type, so Unit alone separates them; if two
        /// UnitStrings constants held the same text, those two definitions would compare equal.
        /// </summary>
        public static readonly UnitDefinition LengthMeter = new(eUnitFormat.Numeric, eUnitType.Length, UnitStrings.LengthMeter);
        public static readonly UnitDefinition LengthCentimeter = new(eUnitFormat.Numeric, eUnitType.Length, UnitStrings.LengthCentimeter);
        public static readonly UnitDefinition LengthKilometer = new(eUnitFormat.Numeric, eUnitType.Length, UnitStrings.LengthKilometer);
        public static readonly UnitDefinition LengthMillimeter = new(eUnitFormat.Numeric, eUnitType.Length, UnitStrings.LengthMillimeter);
        public static readonly UnitDefinition LengthFoot = new(eUnitFormat.Numeric, eUnitType.Length, UnitStrings.LengthFoot);
        public static readonly UnitDefinition LengthInch = new(eUnitFormat.Numeric, eUnitType.Length, UnitStrings.LengthInch);
        public static readonly UnitDefinition LengthMile = new(eUnitFormat.Numeric, eUnitType.Length, UnitStrings.LengthMile);

        /// <summary>
        /// The two angle entries follow the same rule: Numeric format, Angle type, and only the
        /// symbol differs.
        /// </summary>
        public static readonly UnitDefinition AngleDegree = new(eUnitFormat.Numeric, eUnitType.Angle, UnitStrings.AngleDegree);
        public static readonly UnitDefinition AngleRadian = new(eUnitFormat.Numeric, eUnitType.Angle, UnitStrings.AngleRadian);

        /// <summary>
        /// Area entries mix metric and imperial symbols under one Area type; nothing here records
        /// which system a symbol belongs to.
        /// </summary>
        public static readonly UnitDefinition AreaSquareKilometer = new(eUnitFormat.Numeric, eUnitType.Area, UnitStrings.AreaSquareKilometer);
        public static readonly UnitDefinition AreaSquareMeter = new(eUnitFormat.Numeric, eUnitType.Area, UnitStrings.AreaSquareMeter);
        public static readonly UnitDefinition AreaSquareCentimeter = new(eUnitFormat.Numeric, eUnitType.Area, UnitStrings.AreaSquareCentimeter);
        public static readonly UnitDefinition AreaSquareMile = new(eUnitFormat.Numeric, eUnitType.Area, UnitStrings.AreaSquareMile);
        public static readonly UnitDefinition AreaSquareFoot = new(eUnitFormat.Numeric, eUnitType.Area, UnitStrings.AreaSquareFoot);
        public static readonly UnitDefinition AreaSquareInch = new(eUnitFormat.Numeric, eUnitType.Area, UnitStrings.AreaSquareInch);

        /// <summary>
        /// Volume has only cubic metre and cubic foot; any other volume unit needs a new definition
        /// here or elsewhere.
        /// </summary>
        public static readonly UnitDefinition VolumeCubicMeter = new(eUnitFormat.Numeric, eUnitType.Volume, UnitStrings.VolumeCubicMeter);
        public static readonly UnitDefinition VolumeCubicFoot = new(eUnitFormat.Numeric, eUnitType.Volume, UnitStrings.VolumeCubicFoot);

        /// <summary>
        /// Force entries, like the rest, are Numeric; no entry outside the first three uses the
        /// Percentage or Text format.
        /// </summary>
        public static readonly UnitDefinition ForceKilonewton = new(eUnitFormat.Numeric, eUnitType.Force, UnitStrings.ForceKilonewton);
        public static readonly UnitDefinition ForceMeganewton = new(eUnitFormat.Numeric, eUnitType.Force, UnitStrings.ForceMeganewton);
        public static readonly UnitDefinition ForceTonneForce = new(eUnitFormat.Numeric, eUnitType.Force, UnitStrings.ForceTonneForce);
        public static readonly UnitDefinition ForceShortTonForce = new(eUnitFormat.Numeric, eUnitType.Force, UnitStrings.ForceShortTonForce);
        public static readonly UnitDefinition ForcePoundForce = new(eUnitFormat.Numeric, eUnitType.Force, UnitStrings.ForcePoundForce);
        public static readonly UnitDefinition ForcePoundal = new(eUnitFormat.Numeric, eUnitType.Force, UnitStrings.ForcePoundal);

        /// <summary>
        /// Pressure entries are all Numeric with the Pressure type, so only their symbols
        /// distinguish them.
        /// </summary>
        public static readonly UnitDefinition PressureKilopascal = new(eUnitFormat.Numeric, eUnitType.Pressure, UnitStrings.PressureKilopascal);
        public static readonly UnitDefinition PressureMegapascal = new(eUnitFormat.Numeric, eUnitType.Pressure, UnitStrings.PressureMegapascal);
        public static readonly UnitDefinition PressureTonneForcePerSquareMeter = new(eUnitFormat.Numeric, eUnitType.Pressure, UnitStrings.PressureTonneForcePerSquareMeter);
        public static readonly UnitDefinition PressureKilopoundForcePerSquareFoot = new(eUnitFormat.Numeric, eUnitType.Pressure, UnitStrings.PressureKilopoundForcePerSquareFoot);
        public static readonly UnitDefinition PressureKilopoundForcePerSquareInch = new(eUnitFormat.Numeric, eUnitType.Pressure, UnitStrings.PressureKilopoundForcePerSquareInch);
        public static readonly UnitDefinition PressurePoundForcePerSquareFoot = new(eUnitFormat.Numeric, eUnitType.Pressure, UnitStrings.PressurePoundForcePerSquareFoot);
        public static readonly UnitDefinition PressurePoundForcePerSquareInch = new(eUnitFormat.Numeric, eUnitType.Pressure, UnitStrings.PressurePoundForcePerSquareInch);
    }
}
