// Stand-in for the EngineeringUnits library's unit types (EngineeringUnits.Units): written from the
// callers in this product, not from the library's source. Each unit is a symbol and an exact
// factor to the SI unit of its kind; SI is the kind's SI unit.
namespace EngineeringUnits.Units
{
    public record LengthUnit : UnitTypebase
    {
        public static readonly LengthUnit Meter = new("m", 1m);
        public static readonly LengthUnit SI = Meter;
        public static readonly LengthUnit Centimeter = new(PreFix.centi, Meter);
        public static readonly LengthUnit Kilometer = new(PreFix.kilo, Meter);
        public static readonly LengthUnit Millimeter = new(PreFix.milli, Meter);
        public static readonly LengthUnit Inch = new("in", 0.0254m);
        public static readonly LengthUnit Foot = new(Inch, "ft", 12m);
        public static readonly LengthUnit Mile = new(Foot, "mi", 5280m);

        private LengthUnit(string symbol, decimal factorToSI) : base(symbol, Dimension.Length, factorToSI) { }
        private LengthUnit(PreFix SI, LengthUnit baseunit) : base(SI, baseunit) { }
        private LengthUnit(LengthUnit unit, string NewSymbol, decimal correction) : base(unit, NewSymbol, correction) { }
    }

    public record AngleUnit : UnitTypebase
    {
        public static readonly AngleUnit Radian = new("rad", 1m);
        public static readonly AngleUnit SI = Radian;
        // π/180 to 28 significant digits.
        public static readonly AngleUnit Degree = new("°", 0.0174532925199432957692369077m);

        private AngleUnit(string symbol, decimal factorToSI) : base(symbol, Dimension.Angle, factorToSI) { }
    }

    public record AreaUnit : UnitTypebase
    {
        public static readonly AreaUnit SquareMeter = new("m²", 1m);
        public static readonly AreaUnit SI = SquareMeter;
        public static readonly AreaUnit SquareKilometer = new("km²", 1_000_000m);
        public static readonly AreaUnit SquareCentimeter = new("cm²", 0.0001m);
        public static readonly AreaUnit SquareMile = new("mi²", 1609.344m * 1609.344m);
        public static readonly AreaUnit SquareFoot = new("ft²", 0.3048m * 0.3048m);
        public static readonly AreaUnit SquareInch = new("in²", 0.0254m * 0.0254m);

        private AreaUnit(string symbol, decimal factorToSI) : base(symbol, Dimension.Area, factorToSI) { }
    }

    public record VolumeUnit : UnitTypebase
    {
        public static readonly VolumeUnit CubicMeter = new("m³", 1m);
        public static readonly VolumeUnit SI = CubicMeter;
        public static readonly VolumeUnit CubicFoot = new("ft³", 0.3048m * 0.3048m * 0.3048m);

        private VolumeUnit(string symbol, decimal factorToSI) : base(symbol, Dimension.Volume, factorToSI) { }
    }

    public record ForceUnit : UnitTypebase
    {
        public static readonly ForceUnit Newton = new("N", 1m);
        public static readonly ForceUnit SI = Newton;
        public static readonly ForceUnit Kilonewton = new(PreFix.kilo, Newton);
        public static readonly ForceUnit Meganewton = new(PreFix.mega, Newton);
        // Standard gravity 9.80665 m/s² times one tonne, one pound (0.45359237 kg) and 2000 pounds.
        public static readonly ForceUnit TonneForce = new("tf", 9806.65m);
        public static readonly ForceUnit PoundForce = new("lbf", 0.45359237m * 9.80665m);
        public static readonly ForceUnit ShortTonForce = new(PoundForce, "tonf (US)", 2000m);
        // One pound times one foot per second squared.
        public static readonly ForceUnit Poundal = new("pdl", 0.45359237m * 0.3048m);

        private ForceUnit(string symbol, decimal factorToSI) : base(symbol, Dimension.Force, factorToSI) { }
        private ForceUnit(PreFix SI, ForceUnit baseunit) : base(SI, baseunit) { }
        private ForceUnit(ForceUnit unit, string NewSymbol, decimal correction) : base(unit, NewSymbol, correction) { }
    }

    public record PressureUnit : UnitTypebase
    {
        public static readonly PressureUnit Pascal = new("Pa", 1m);
        public static readonly PressureUnit SI = Pascal;
        public static readonly PressureUnit Kilopascal = new(PreFix.kilo, Pascal);
        public static readonly PressureUnit Megapascal = new(PreFix.mega, Pascal);
        public static readonly PressureUnit TonneForcePerSquareMeter = new("tf/m²", 9806.65m);
        public static readonly PressureUnit PoundForcePerSquareFoot = new("psf", 0.45359237m * 9.80665m / (0.3048m * 0.3048m));
        public static readonly PressureUnit PoundForcePerSquareInch = new("psi", 0.45359237m * 9.80665m / (0.0254m * 0.0254m));
        public static readonly PressureUnit KilopoundForcePerSquareFoot = new(PoundForcePerSquareFoot, "kip/ft²", 1000m);
        public static readonly PressureUnit KilopoundForcePerSquareInch = new(PoundForcePerSquareInch, "ksi", 1000m);

        private PressureUnit(string symbol, decimal factorToSI) : base(symbol, Dimension.Pressure, factorToSI) { }
        private PressureUnit(PreFix SI, PressureUnit baseunit) : base(SI, baseunit) { }
        public PressureUnit(PressureUnit unit, string NewSymbol, decimal correction) : base(unit, NewSymbol, correction) { }
    }

    public record RatioUnit : UnitTypebase
    {
        public static readonly RatioUnit Percent = new("%", 0.01m);

        private RatioUnit(string symbol, decimal factorToSI) : base(symbol, Dimension.Ratio, factorToSI) { }
    }
}
