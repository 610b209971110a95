namespace DipsAPI;

/// <summary>
/// The unit a value is shown in: its format, the kind of quantity and the unit's symbol. Two
/// definitions with the same three parts are equal, so a definition built from a user's choice
/// finds the matching named one.
/// </summary>
[ProtoBuf.ProtoContract]
public sealed class UnitDefinition : IEquatable<UnitDefinition>
{
    [ProtoBuf.ProtoMember(1)] public eUnitFormat UnitFormat { get; private set; }
    [ProtoBuf.ProtoMember(2)] public eUnitType UnitType { get; private set; }
    [ProtoBuf.ProtoMember(3)] public string Unit { get; private set; } = string.Empty;

    private UnitDefinition() { }

    public UnitDefinition(eUnitFormat unitFormat, eUnitType unitType, string unit)
    {
        UnitFormat = unitFormat;
        UnitType = unitType;
        Unit = unit;
    }

    public static readonly UnitDefinition Unitless = new(eUnitFormat.Numeric, eUnitType.Unitless, string.Empty);
    public static readonly UnitDefinition Percent = new(eUnitFormat.Percentage, eUnitType.Unitless, "%");
    public static readonly UnitDefinition Text = new(eUnitFormat.Text, eUnitType.Unitless, string.Empty);

    public static readonly UnitDefinition LengthMeter = new(eUnitFormat.Numeric, eUnitType.Length, "m");
    public static readonly UnitDefinition LengthCentimeter = new(eUnitFormat.Numeric, eUnitType.Length, "cm");
    public static readonly UnitDefinition LengthKilometer = new(eUnitFormat.Numeric, eUnitType.Length, "km");
    public static readonly UnitDefinition LengthMillimeter = new(eUnitFormat.Numeric, eUnitType.Length, "mm");
    public static readonly UnitDefinition LengthFoot = new(eUnitFormat.Numeric, eUnitType.Length, "ft");
    public static readonly UnitDefinition LengthInch = new(eUnitFormat.Numeric, eUnitType.Length, "in");
    public static readonly UnitDefinition LengthMile = new(eUnitFormat.Numeric, eUnitType.Length, "mi");

    public static readonly UnitDefinition AngleDegree = new(eUnitFormat.Numeric, eUnitType.Angle, "°");
    public static readonly UnitDefinition AngleRadian = new(eUnitFormat.Numeric, eUnitType.Angle, "rad");

    public static readonly UnitDefinition AreaSquareKilometer = new(eUnitFormat.Numeric, eUnitType.Area, "km²");
    public static readonly UnitDefinition AreaSquareMeter = new(eUnitFormat.Numeric, eUnitType.Area, "m²");
    public static readonly UnitDefinition AreaSquareCentimeter = new(eUnitFormat.Numeric, eUnitType.Area, "cm²");
    public static readonly UnitDefinition AreaSquareMile = new(eUnitFormat.Numeric, eUnitType.Area, "mi²");
    public static readonly UnitDefinition AreaSquareFoot = new(eUnitFormat.Numeric, eUnitType.Area, "ft²");
    public static readonly UnitDefinition AreaSquareInch = new(eUnitFormat.Numeric, eUnitType.Area, "in²");

    public static readonly UnitDefinition VolumeCubicMeter = new(eUnitFormat.Numeric, eUnitType.Volume, "m³");
    public static readonly UnitDefinition VolumeCubicFoot = new(eUnitFormat.Numeric, eUnitType.Volume, "ft³");

    public static readonly UnitDefinition ForceKilonewton = new(eUnitFormat.Numeric, eUnitType.Force, "kN");
    public static readonly UnitDefinition ForceMeganewton = new(eUnitFormat.Numeric, eUnitType.Force, "MN");
    public static readonly UnitDefinition ForceTonneForce = new(eUnitFormat.Numeric, eUnitType.Force, "tf");
    public static readonly UnitDefinition ForceShortTonForce = new(eUnitFormat.Numeric, eUnitType.Force, "tonf");
    public static readonly UnitDefinition ForcePoundForce = new(eUnitFormat.Numeric, eUnitType.Force, "lbf");
    public static readonly UnitDefinition ForcePoundal = new(eUnitFormat.Numeric, eUnitType.Force, "pdl");

    public static readonly UnitDefinition PressureKilopascal = new(eUnitFormat.Numeric, eUnitType.Pressure, "kPa");
    public static readonly UnitDefinition PressureMegapascal = new(eUnitFormat.Numeric, eUnitType.Pressure, "MPa");
    public static readonly UnitDefinition PressureTonneForcePerSquareMeter = new(eUnitFormat.Numeric, eUnitType.Pressure, "tf/m²");
    public static readonly UnitDefinition PressureKilopoundForcePerSquareFoot = new(eUnitFormat.Numeric, eUnitType.Pressure, "ksf");
    public static readonly UnitDefinition PressureKilopoundForcePerSquareInch = new(eUnitFormat.Numeric, eUnitType.Pressure, "ksi");
    public static readonly UnitDefinition PressurePoundForcePerSquareFoot = new(eUnitFormat.Numeric, eUnitType.Pressure, "psf");
    public static readonly UnitDefinition PressurePoundForcePerSquareInch = new(eUnitFormat.Numeric, eUnitType.Pressure, "psi");

    public bool Equals(UnitDefinition? other) =>
        other is not null && UnitFormat == other.UnitFormat && UnitType == other.UnitType && string.Equals(Unit, other.Unit, StringComparison.Ordinal);

    public override bool Equals(object? obj) => obj is UnitDefinition other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(UnitFormat, UnitType, Unit);
}
