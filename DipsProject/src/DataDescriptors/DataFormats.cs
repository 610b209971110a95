/*
 * Builds a fixed set of formatter models that read, write and convert values for text, unitless
 * numbers, percentages and the length, angle, area, volume, force and pressure quantities. Each
 * quantity has shared static instances, a property that enumerates them, and a FromFormatModel
 * method that picks one by the DataFormat string of a DataFormatter. For lengths and the other
 * unit quantities, an unknown string throws InvalidOperationException. Numeric instances are
 * private NumericUnitDataFormatter objects that pair a DataFormatter symbol with an
 * EngineeringUnits unit, so conversion wraps a value in the source formatter's unit and reads it
 * out in the target's. Text uses a pass-through StringDataFormatter. A separate dictionary maps
 * units back to DataFormatter symbols and falls back to a new DataFormatter for unlisted units.
 */
using CSharpFunctionalExtensions;
using DipsAPI;
using EngineeringUnits;
using EngineeringUnits.Units;
using Dallatix.Units;

namespace DipsProject.DataDescriptors;

/// <summary>
/// Static fields initialize in textual order. The enumeration getters and FromFormatModel switches
/// read the unit fields only when called, after type initialization, so they can name fields
/// declared further down; a field initializer that read a later reference-type field would see null
/// instead.
/// </summary>
public static class DataFormats
{
    // Text Format
    public static readonly IDataFormatterModel<string> TextFormat
        = new StringDataFormatter(DataTypes.TextDataTypeModel, new DataFormatter());

    /// <summary>
    /// The iterator restarts on each enumeration and yields the one shared TextFormat instance, the
    /// same object TextFormatFromFormatModel returns, so reference comparison between them holds.
    /// </summary>
    public static IEnumerable<IDataFormatterModel<string>> TextFormats
    {
        get
        {
            yield return TextFormat;
        }
    }

    /// <summary>
    /// The model argument is never read, so every DataFormatter, even one whose DataFormat names a
    /// unit, resolves to TextFormat without an exception. The unitless and ratio lookups below
    /// follow the same rule.
    /// </summary>
    public static IDataFormatterModel<string> TextFormatFromFormatModel(DataFormatter model)
    {
        return TextFormat;
    }

    // Unitless Format
    public static readonly INumericUnitHavingFormatterModel UnitlessFormat
        = new NumericUnitDataFormatter(DataTypes.UnitlessNumericDataTypeModel, new DataFormatter(""), Unitless.unitless);

    /// <summary>
    /// Unitless has exactly one format, so this sequence and UnitlessFormatFromFormatModel always
    /// agree on UnitlessFormat.
    /// </summary>
    public static IEnumerable<INumericUnitHavingFormatterModel> UnitlessFormats
    {
        get
        {
            yield return UnitlessFormat;
        }
    }

    public static INumericUnitHavingFormatterModel UnitlessFormatFromFormatModel(DataFormatter model)
    {
        return UnitlessFormat;
    }

    // Ratio Format
    public static readonly INumericUnitHavingFormatterModel Percent
        = new NumericUnitDataFormatter(DataTypes.RatioDataTypeModel, new DataFormatter("%"), RatioUnit.Percent);

    /// <summary>
    /// Percent is the only ratio format. RatioFormatFromFormatModel returns it for every argument,
    /// so a DataFormat other than "%" is accepted rather than rejected as in the length or pressure
    /// lookups.
    /// </summary>
    public static IEnumerable<INumericUnitHavingFormatterModel> RatioFormats
    {
        get
        {
            yield return Percent;
        }
    }

    public static INumericUnitHavingFormatterModel RatioFormatFromFormatModel(DataFormatter model)
    {
        return Percent;
    }

    /// <summary>
    /// Various UnitString formatter model
    /// </summary>
    public static class UnitStrings
    {
        /// <summary>
        /// These symbols set the DataFormatter of each static unit format and of each value in the
        /// unit dictionary. The FromFormatModel switches compare against string literals equal to
        /// these constants rather than the constants themselves, so an edit here must be repeated
        /// in the matching switch arm.
        /// </summary>
        public const string LengthMeter = "m";
        public const string LengthCentimeter = "cm";
        public const string LengthKilometer = "km";
        public const string LengthMillimeter = "mm";
        public const string LengthFoot = "ft";
        public const string LengthInch = "in";
        public const string LengthMile = "mi";
        public const string AngleDegree = "°";
        public const string AngleRadian = "rad";
        public const string AreaSquareKilometer = "km²";
        public const string AreaSquareMeter = "m²";
        public const string AreaSquareCentimeter = "cm²";
        public const string AreaSquareMile = "mi²";
        public const string AreaSquareFoot = "ft²";
        public const string AreaSquareInch = "in²";
        public const string RatioPercent = "%";
        public const string VolumeCubicMeter = "m³";
        public const string VolumeCubicFoot = "ft³";
        public const string ForceKilonewton = "kN";
        public const string ForceMeganewton = "MN";
        public const string ForceTonneForce = "tf";
        /// <summary>
        /// The symbol contains a space and parentheses, and the force switch matches it only as
        /// this exact text.
        /// </summary>
        public const string ForceShortTonForce = "tonf (US)";
        public const string ForcePoundForce = "lbf";
        public const string ForcePoundal = "pdl";
        public const string PressureKilopascal = "kPa";
        public const string PressureMegapascal = "MPa";
        public const string PressureTonneForcePerSquareMeter = "tf/m²";
        /// <summary>
        /// This symbol is paired with CustomUnits.ShortTonForcePerFootSquared, both in
        /// PressureTonfPerSquareFoot and in the unit dictionary, not with a PressureUnit member.
        /// </summary>
        public const string PressureTonneForcePerSquareFoot = "tonf/ft²";
        public const string PressureKilopoundForcePerSquareFoot = "kip/ft²";
        public const string PressureKilopoundForcePerSquareInch = "ksi";
        public const string PressurePoundForcePerSquareFoot = "psf";
        public const string PressurePoundForcePerSquareInch = "psi";
    }



    /// <summary>
    /// Yields the seven length formats in this fixed order. Each enumeration returns the same
    /// shared instances.
    /// </summary>
    public static IEnumerable<INumericUnitHavingFormatterModel> LengthFormats
    {
        get
        {
            yield return LengthMeter;
            yield return LengthCentimeter;
            yield return LengthKilometer;
            yield return LengthMillimeter;
            yield return LengthFoot;
            yield return LengthInch;
            yield return LengthMile;
        }
    }


    /// <summary>
    /// Matching is an exact, case-sensitive comparison of model.DataFormat against the length
    /// symbols. For example, "km" returns LengthKilometer, while "KM" or " km" reaches the discard
    /// arm and throws InvalidOperationException, so stored symbols must be passed unaltered.
    /// </summary>
    public static INumericUnitHavingFormatterModel LengthFormatFromFormatModel(DataFormatter model)
    {
        return model.DataFormat switch
        {
            "m" => LengthMeter,
            "cm" => LengthCentimeter,
            "km" => LengthKilometer,
            "mm" => LengthMillimeter,
            "ft" => LengthFoot,
            "in" => LengthInch,
            "mi" => LengthMile,
            _ => throw new InvalidOperationException("Invalid Length Format"),
        };
    }

    /// <summary>
    /// Only degree and radian are offered, and AngleFormatFromFormatModel accepts exactly these two
    /// symbols.
    /// </summary>
    public static IEnumerable<INumericUnitHavingFormatterModel> AngleFormats
    {
        get
        {
            yield return AngleDegree;
            yield return AngleRadian;
        }
    }


    /// <summary>
    /// The degree arm matches only the single ° character; any other text, including "deg", throws.
    /// </summary>
    public static INumericUnitHavingFormatterModel AngleFormatFromFormatModel(DataFormatter model)
    {
        return model.DataFormat switch
        {
            "°" => AngleDegree,
            "rad" => AngleRadian,
            _ => throw new InvalidOperationException("Invalid Angle Format"),
        };
    }

    public static IEnumerable<INumericUnitHavingFormatterModel> AreaFormats
    {
        get
        {
            yield return AreaSquareKilometer;
            yield return AreaSquareMeter;
            yield return AreaSquareCentimeter;
            yield return AreaSquareMile;
            yield return AreaSquareFoot;
            yield return AreaSquareInch;
        }
    }


    /// <summary>
    /// The ² in each key is a single superscript character, so a symbol written as "m2" matches no
    /// arm and throws.
    /// </summary>
    public static INumericUnitHavingFormatterModel AreaFormatFromFormatModel(DataFormatter model)
    {
        return model.DataFormat switch
        {
            "km²" => AreaSquareKilometer,
            "m²" => AreaSquareMeter,
            "cm²" => AreaSquareCentimeter,
            "mi²" => AreaSquareMile,
            "ft²" => AreaSquareFoot,
            "in²" => AreaSquareInch,
            _ => throw new InvalidOperationException("Invalid Area Format"),
        };
    }

    /// <summary>
    /// Only cubic metre and cubic foot exist for volume, matching the two switch arms below and the
    /// two volume entries in the unit dictionary.
    /// </summary>
    public static IEnumerable<INumericUnitHavingFormatterModel> VolumeFormats
    {
        get
        {
            yield return VolumeCubicMeter;
            yield return VolumeCubicFoot;
        }
    }

    public static INumericUnitHavingFormatterModel VolumeFormatFromFormatModel(DataFormatter model)
    {
        return model.DataFormat switch
        {
            "m³" => VolumeCubicMeter,
            "ft³" => VolumeCubicFoot,
            _ => throw new InvalidOperationException("Invalid Volume Format"),
        };
    }

    /// <summary>
    /// Six force formats, yielded in the same order as the arms of ForceFormatFromFormatModel.
    /// </summary>
    public static IEnumerable<INumericUnitHavingFormatterModel> ForceFormats
    {
        get
        {
            yield return ForceKilonewton;
            yield return ForceMeganewton;
            yield return ForceTonneForce;
            yield return ForceShortTonForce;
            yield return ForcePoundForce;
            yield return ForcePoundal;
        }
    }

    public static INumericUnitHavingFormatterModel ForceFormatFromFormatModel(DataFormatter model)
    {
        return model.DataFormat switch
        {
            "kN" => ForceKilonewton,
            "MN" => ForceMeganewton,
            "tf" => ForceTonneForce,
            "tonf (US)" => ForceShortTonForce,
            "lbf" => ForcePoundForce,
            "pdl" => ForcePoundal,
            _ => throw new InvalidOperationException("Invalid Force Format"),
        };
    }

    /// <summary>
    /// The custom-unit PressureTonfPerSquareFoot is yielded fourth here, while its switch arm below
    /// comes seventh; enumeration order and switch order are independent of each other.
    /// </summary>
    public static IEnumerable<INumericUnitHavingFormatterModel> PressureFormats
    {
        get
        {
            yield return PressureKilopascal;
            yield return PressureMegapascal;
            yield return PressureTonneForcePerSquareMeter;
            yield return PressureTonfPerSquareFoot;
            yield return PressureKilopoundForcePerSquareFoot;
            yield return PressureKilopoundForcePerSquareInch;
            yield return PressurePoundForcePerSquareFoot;
            yield return PressurePoundForcePerSquareInch;
        }
    }


    /// <summary>
    /// All eight pressure symbols are distinct, so arm order does not change the result. "tonf/ft²"
    /// resolves to the custom-unit format, and any other unlisted text throws
    /// InvalidOperationException.
    /// </summary>
    public static INumericUnitHavingFormatterModel PressureFormatFromFormatModel(DataFormatter model)
    {
        return model.DataFormat switch
        {
            "kPa" => PressureKilopascal,
            "MPa" => PressureMegapascal,
            "tf/m²" => PressureTonneForcePerSquareMeter,
            "kip/ft²" => PressureKilopoundForcePerSquareFoot,
            "ksi" => PressureKilopoundForcePerSquareInch,
            "psf" => PressurePoundForcePerSquareFoot,
            "tonf/ft²" => PressureTonfPerSquareFoot,
            "psi" => PressurePoundForcePerSquareInch,
            _ => throw new InvalidOperationException("Invalid Pressure Format"),
        };
    }

    // Length Formats
    public static readonly INumericUnitHavingFormatterModel LengthMeter
        = new NumericUnitDataFormatter(DataTypes.LengthTypeModel, new DataFormatter(UnitStrings.LengthMeter), LengthUnit.Meter);

    /// <summary>
    /// Every length format has DataTypes.LengthTypeModel as its owner. Only the symbol and the unit
    /// differ, and Convert scales values by the unit.
    /// </summary>
    public static readonly INumericUnitHavingFormatterModel LengthCentimeter
        = new NumericUnitDataFormatter(DataTypes.LengthTypeModel, new DataFormatter(UnitStrings.LengthCentimeter), LengthUnit.Centimeter);

    public static readonly INumericUnitHavingFormatterModel LengthKilometer
        = new NumericUnitDataFormatter(DataTypes.LengthTypeModel, new DataFormatter(UnitStrings.LengthKilometer), LengthUnit.Kilometer);

    public static readonly INumericUnitHavingFormatterModel LengthMillimeter
        = new NumericUnitDataFormatter(DataTypes.LengthTypeModel, new DataFormatter(UnitStrings.LengthMillimeter), LengthUnit.Millimeter);

    public static readonly INumericUnitHavingFormatterModel LengthFoot
        = new NumericUnitDataFormatter(DataTypes.LengthTypeModel, new DataFormatter(UnitStrings.LengthFoot), LengthUnit.Foot);

    public static readonly INumericUnitHavingFormatterModel LengthInch
        = new NumericUnitDataFormatter(DataTypes.LengthTypeModel, new DataFormatter(UnitStrings.LengthInch), LengthUnit.Inch);

    public static readonly INumericUnitHavingFormatterModel LengthMile
        = new NumericUnitDataFormatter(DataTypes.LengthTypeModel, new DataFormatter(UnitStrings.LengthMile), LengthUnit.Mile);

    // Angle Formats
    public static readonly INumericUnitHavingFormatterModel AngleDegree
        = new NumericUnitDataFormatter(DataTypes.AngleTypeModel, new DataFormatter(UnitStrings.AngleDegree), AngleUnit.Degree);

    /// <summary>
    /// Angle conversion goes through BaseUnit.As. For example, AngleRadian.Convert(180,
    /// AngleDegree) yields about 3.14159.
    /// </summary>
    public static readonly INumericUnitHavingFormatterModel AngleRadian
        = new NumericUnitDataFormatter(DataTypes.AngleTypeModel, new DataFormatter(UnitStrings.AngleRadian), AngleUnit.Radian);

    // Area Formats
    public static readonly INumericUnitHavingFormatterModel AreaSquareKilometer
        = new NumericUnitDataFormatter(DataTypes.AreaTypeModel, new DataFormatter(UnitStrings.AreaSquareKilometer), AreaUnit.SquareKilometer);

    /// <summary>
    /// Area formats share DataTypes.AreaTypeModel, and each pairs its superscript symbol with an
    /// AreaUnit member.
    /// </summary>
    public static readonly INumericUnitHavingFormatterModel AreaSquareMeter
        = new NumericUnitDataFormatter(DataTypes.AreaTypeModel, new DataFormatter(UnitStrings.AreaSquareMeter), AreaUnit.SquareMeter);

    public static readonly INumericUnitHavingFormatterModel AreaSquareCentimeter
        = new NumericUnitDataFormatter(DataTypes.AreaTypeModel, new DataFormatter(UnitStrings.AreaSquareCentimeter), AreaUnit.SquareCentimeter);

    public static readonly INumericUnitHavingFormatterModel AreaSquareMile
        = new NumericUnitDataFormatter(DataTypes.AreaTypeModel, new DataFormatter(UnitStrings.AreaSquareMile), AreaUnit.SquareMile);

    public static readonly INumericUnitHavingFormatterModel AreaSquareFoot
        = new NumericUnitDataFormatter(DataTypes.AreaTypeModel, new DataFormatter(UnitStrings.AreaSquareFoot), AreaUnit.SquareFoot);

    public static readonly INumericUnitHavingFormatterModel AreaSquareInch
        = new NumericUnitDataFormatter(DataTypes.AreaTypeModel, new DataFormatter(UnitStrings.AreaSquareInch), AreaUnit.SquareInch);
    // Volme Formats
    public static readonly INumericUnitHavingFormatterModel VolumeCubicMeter
        = new NumericUnitDataFormatter(DataTypes.VolumeTypeModel, new DataFormatter(UnitStrings.VolumeCubicMeter), VolumeUnit.CubicMeter);

    /// <summary>
    /// Conversion follows the units. For example, VolumeCubicFoot.Convert(1, VolumeCubicMeter)
    /// gives roughly 35.31.
    /// </summary>
    public static readonly INumericUnitHavingFormatterModel VolumeCubicFoot
        = new NumericUnitDataFormatter(DataTypes.VolumeTypeModel, new DataFormatter(UnitStrings.VolumeCubicFoot), VolumeUnit.CubicFoot);

    // Force Formats
    public static readonly INumericUnitHavingFormatterModel ForceKilonewton
        = new NumericUnitDataFormatter(DataTypes.ForceTypeModel, new DataFormatter(UnitStrings.ForceKilonewton), ForceUnit.Kilonewton);

    /// <summary>
    /// Force formats mix SI, tonne-force and pound-based units under one owner type. For example,
    /// ForceKilonewton.Convert(1, ForceMeganewton) gives 1000.
    /// </summary>
    public static readonly INumericUnitHavingFormatterModel ForceMeganewton
        = new NumericUnitDataFormatter(DataTypes.ForceTypeModel, new DataFormatter(UnitStrings.ForceMeganewton), ForceUnit.Meganewton);

    public static readonly INumericUnitHavingFormatterModel ForceTonneForce
        = new NumericUnitDataFormatter(DataTypes.ForceTypeModel, new DataFormatter(UnitStrings.ForceTonneForce), ForceUnit.TonneForce);

    public static readonly INumericUnitHavingFormatterModel ForceShortTonForce
        = new NumericUnitDataFormatter(DataTypes.ForceTypeModel, new DataFormatter(UnitStrings.ForceShortTonForce), ForceUnit.ShortTonForce);

    public static readonly INumericUnitHavingFormatterModel ForcePoundForce
        = new NumericUnitDataFormatter(DataTypes.ForceTypeModel, new DataFormatter(UnitStrings.ForcePoundForce), ForceUnit.PoundForce);

    public static readonly INumericUnitHavingFormatterModel ForcePoundal
        = new NumericUnitDataFormatter(DataTypes.ForceTypeModel, new DataFormatter(UnitStrings.ForcePoundal), ForceUnit.Poundal);

    // Pressure Formats
    public static readonly INumericUnitHavingFormatterModel PressureKilopascal
        = new NumericUnitDataFormatter(DataTypes.PressureTypeModel, new DataFormatter(UnitStrings.PressureKilopascal), PressureUnit.Kilopascal);
    /// <summary>
    /// For example, PressureKilopascal.Convert(1, PressureMegapascal) gives 1000.
    /// </summary>
    public static readonly INumericUnitHavingFormatterModel PressureMegapascal
        = new NumericUnitDataFormatter(DataTypes.PressureTypeModel, new DataFormatter(UnitStrings.PressureMegapascal), PressureUnit.Megapascal);
    public static readonly INumericUnitHavingFormatterModel PressureTonneForcePerSquareMeter
        = new NumericUnitDataFormatter(DataTypes.PressureTypeModel, new DataFormatter(UnitStrings.PressureTonneForcePerSquareMeter), PressureUnit.TonneForcePerSquareMeter);
    public static readonly INumericUnitHavingFormatterModel PressureKilopoundForcePerSquareFoot
        = new NumericUnitDataFormatter(DataTypes.PressureTypeModel, new DataFormatter(UnitStrings.PressureKilopoundForcePerSquareFoot), PressureUnit.KilopoundForcePerSquareFoot);
    public static readonly INumericUnitHavingFormatterModel PressureKilopoundForcePerSquareInch
        = new NumericUnitDataFormatter(DataTypes.PressureTypeModel, new DataFormatter(UnitStrings.PressureKilopoundForcePerSquareInch), PressureUnit.KilopoundForcePerSquareInch);
    public static readonly INumericUnitHavingFormatterModel PressurePoundForcePerSquareFoot
        = new NumericUnitDataFormatter(DataTypes.PressureTypeModel, new DataFormatter(UnitStrings.PressurePoundForcePerSquareFoot), PressureUnit.PoundForcePerSquareFoot);
    public static readonly INumericUnitHavingFormatterModel PressurePoundForcePerSquareInch
        = new NumericUnitDataFormatter(DataTypes.PressureTypeModel, new DataFormatter(UnitStrings.PressurePoundForcePerSquareInch), PressureUnit.PoundForcePerSquareInch);
    /// <summary>
    /// Pressure format built on a custom unit from Dallatix.Units rather than on a PressureUnit
    /// member. Its symbol comes from UnitStrings.PressureTonneForcePerSquareFoot.
    /// </summary>
    public static readonly INumericUnitHavingFormatterModel PressureTonfPerSquareFoot
        = new NumericUnitDataFormatter(DataTypes.PressureTypeModel, new DataFormatter(UnitStrings.PressureTonneForcePerSquareFoot), CustomUnits.ShortTonForcePerFootSquared);


    /// <summary>
    /// Couples an owning double type model, a DataFormatter that carries the symbol, and an
    /// EngineeringUnits unit. The class is private, so instances come only from the DataFormats
    /// fields, and Convert can demand that the source formatter be this exact class.
    /// </summary>
    private class NumericUnitDataFormatter : INumericUnitHavingFormatterModel
    {
        /// <summary>
        /// One shared failure value is returned for every rejected input, so the error text is the
        /// same whatever the input was.
        /// </summary>
        public static readonly Result<double> NotANumberError = Result.Failure<double>("Value is not a valid number");

        public NumericUnitDataFormatter(IDataTypeModel<double> OwningTypeModel, DataFormatter Formatter, UnitTypebase engineeringUnit)
        {
            this.OwningTypeModel = OwningTypeModel;
            this.Formatter = Formatter;
            EngineeringUnit = engineeringUnit;
        }

        /// <summary>
        /// The unit that Convert reads from the source formatter and targets on the receiving one.
        /// It sets the scale of every value this format handles.
        /// </summary>
        public UnitTypebase EngineeringUnit { get; }

        public DataFormatter Formatter { get; }
        /// <summary>
        /// Name mirrors Formatter.DataFormat, the property the FromFormatModel switches read.
        /// Passing a format's own Formatter to its lookup therefore selects the same format again
        /// whenever that text matches a switch arm.
        /// </summary>
        public string Name { get => Formatter.DataFormat; }
        public IDataTypeModel<double> OwningTypeModel { get; }
        /// <summary>
        /// The non-generic interface view returns the same double type model, so code holding only
        /// IDataFormatterModel sees the same owner.
        /// </summary>
        IDataTypeModel IDataFormatterModel.OwningTypeModel { get => OwningTypeModel; }

        /// <summary>
        /// The double.TryParse overload without a provider uses the current culture. In en-US,
        /// "1,5" reads as 15, because the comma is a thousands separator, while in de-DE it reads
        /// as 1.5. UnParse also uses the current culture, so text round-trips only while the
        /// culture stays the same.
        /// </summary>
        public Result<double> Parse(string input)
        {
            // Null or unparsable text fails TryParse. Text that parses to NaN or an infinity, such
            // as the culture's NaN symbol, is rejected as well, so a successful Result always
            // holds a finite double.
            if (double.TryParse(input, out double value) && !double.IsNaN(value) && !double.IsInfinity(value))
            {
                return value;
            }
            return NotANumberError;
        }

        /// <summary>
        /// Boxes a successful double as object through Map. A failure passes through with the same
        /// error message.
        /// </summary>
        Result<object> IDataFormatterModel.Parse(string input) => Parse(input).Map(x => (object)x);

        /// <summary>
        /// The receiving formatter is the target and fromFormatter is the source. For example,
        /// LengthMeter.Convert(2.5, LengthKilometer) wraps 2.5 in kilometres and reads it back as
        /// 2500 metres. This method does not compare the two OwningTypeModel values.
        /// </summary>
        public double Convert(double from, IDataFormatterModel<double> fromFormatter)
        {
            // Only a NumericUnitDataFormatter carries an EngineeringUnit. Any other
            // IDataFormatterModel<double> implementation falls through to InvalidCastException.
            if (fromFormatter is NumericUnitDataFormatter fromFormatterModel)
            {
                var baseUnit = new BaseUnit(from, fromFormatterModel.EngineeringUnit);
                var converted = baseUnit.As(EngineeringUnit);
                return converted;
            }
            throw new InvalidCastException("incompatible conversion attempted");
        }

        /// <summary>
        /// Both checks must pass before delegating. The value must be a boxed double, so a boxed
        /// int or float fails, and the source must be a double formatter. The generic overload then
        /// also requires a NumericUnitDataFormatter.
        /// </summary>
        public object Convert(object from, IDataFormatterModel fromFormatter)
        {
            if (from is double value)
            {
                if (fromFormatter is IDataFormatterModel<double> fromFormatterModel)
                {
                    return Convert(value, fromFormatterModel);
                }
            }
            throw new InvalidCastException("incompatible conversion attempted");
        }

        public string UnParse(double o)
        {
            // Writes the value with the default ToString under the current culture and adds no
            // unit symbol, so the Name has to be shown separately when the unit matters.
            return o.ToString();
        }

        /// <summary>
        /// Accepts only a boxed double. Anything else, including null, fails the type test and
        /// throws InvalidCastException.
        /// </summary>
        public string UnParse(object o)
        {
            if (o is double value)
            {
                return UnParse(value);
            }
            throw new InvalidCastException("incompatible conversion attempted");
        }
    }

    /// <summary>
    /// Text counterpart with no units: parse, convert and unparse hand back their input. Only the
    /// non-generic overloads can throw, when they are given something other than a string.
    /// </summary>
    private class StringDataFormatter : IDataFormatterModel<string>
    {
        public StringDataFormatter(IDataTypeModel<string> OwningTypeModel, DataFormatter Formatter)
        {
            this.OwningTypeModel = OwningTypeModel;
            this.Formatter = Formatter;
        }
        public DataFormatter Formatter { get; }
        /// <summary>
        /// Name is fixed as "Text" and does not come from Formatter, unlike the numeric formats,
        /// whose Name is their DataFormat.
        /// </summary>
        public string Name => "Text";
        public IDataTypeModel<string> OwningTypeModel { get; }
        IDataTypeModel IDataFormatterModel.OwningTypeModel => OwningTypeModel;

        /// <summary>
        /// fromFormatter is not read, so a string value comes back unchanged whichever string
        /// formatter it came from.
        /// </summary>
        public string Convert(string from, IDataFormatterModel<string> fromFormatter)
        {
            return from;
        }

        /// <summary>
        /// A null from fails the string type test and throws, whereas the generic overload would
        /// return null unchanged.
        /// </summary>
        public object Convert(object from, IDataFormatterModel fromFormatter)
        {
            if (from is string value)
            {
                if (fromFormatter is IDataFormatterModel<string> fromFormatterModel)
                {
                    return Convert(value, fromFormatterModel);
                }
            }
            throw new InvalidCastException("incompatible conversion attempted");
        }

        /// <summary>
        /// The library's implicit conversion wraps the input as a successful Result. No check is
        /// made on the text, so this overload never reports a parse error.
        /// </summary>
        public Result<string> Parse(string input)
        {
            return input;
        }

        Result<object> IDataFormatterModel.Parse(string input) => Parse(input);

        public string UnParse(string o)
        {
            return o;
        }

        /// <summary>
        /// The same type rule as Convert applies: only a string is accepted, and null throws
        /// InvalidCastException.
        /// </summary>
        public string UnParse(object o)
        {
            if (o is string value)
            {
                return UnParse(value);
            }
            throw new InvalidCastException("incompatible conversion attempted");
        }
    }

    /// <summary>
    /// Reverse lookup from unit to symbol, with 31 entries covering the length, angle, area,
    /// volume, force and pressure units; the unitless and percent units are not keys. Its
    /// DataFormatter values are separate instances from those inside the static format fields. A
    /// repeated key would make the collection initializer throw, which fails initialization of the
    /// whole DataFormats class.
    /// </summary>
    private static readonly Dictionary<UnitTypebase, DataFormatter> _unitTypebaseToDataFormatter = new()
    {
        { LengthUnit.Meter, new DataFormatter(UnitStrings.LengthMeter) },
        { LengthUnit.Centimeter, new DataFormatter(UnitStrings.LengthCentimeter) },
        { LengthUnit.Kilometer, new DataFormatter(UnitStrings.LengthKilometer) },
        { LengthUnit.Millimeter, new DataFormatter(UnitStrings.LengthMillimeter) },
        { LengthUnit.Foot, new DataFormatter(UnitStrings.LengthFoot) },
        { LengthUnit.Inch, new DataFormatter(UnitStrings.LengthInch) },
        { LengthUnit.Mile, new DataFormatter(UnitStrings.LengthMile) },
        { AngleUnit.Degree, new DataFormatter(UnitStrings.AngleDegree) },
        { AngleUnit.Radian, new DataFormatter(UnitStrings.AngleRadian) },
        { AreaUnit.SquareKilometer, new DataFormatter(UnitStrings.AreaSquareKilometer) },
        { AreaUnit.SquareMeter, new DataFormatter(UnitStrings.AreaSquareMeter) },
        { AreaUnit.SquareCentimeter, new DataFormatter(UnitStrings.AreaSquareCentimeter) },
        { AreaUnit.SquareMile, new DataFormatter(UnitStrings.AreaSquareMile) },
        { AreaUnit.SquareFoot, new DataFormatter(UnitStrings.AreaSquareFoot) },
        { AreaUnit.SquareInch, new DataFormatter(UnitStrings.AreaSquareInch) },
        { VolumeUnit.CubicMeter, new DataFormatter(UnitStrings.VolumeCubicMeter) },
        { VolumeUnit.CubicFoot, new DataFormatter(UnitStrings.VolumeCubicFoot) },
        { ForceUnit.Kilonewton, new DataFormatter(UnitStrings.ForceKilonewton) },
        { ForceUnit.Meganewton, new DataFormatter(UnitStrings.ForceMeganewton) },
        { ForceUnit.TonneForce, new DataFormatter(UnitStrings.ForceTonneForce) },
        { ForceUnit.ShortTonForce, new DataFormatter(UnitStrings.ForceShortTonForce) },
        { ForceUnit.PoundForce, new DataFormatter(UnitStrings.ForcePoundForce) },
        { ForceUnit.Poundal, new DataFormatter(UnitStrings.ForcePoundal) },
        { PressureUnit.Kilopascal, new DataFormatter(UnitStrings.PressureKilopascal) },
        { PressureUnit.Megapascal, new DataFormatter(UnitStrings.PressureMegapascal) },
        { PressureUnit.TonneForcePerSquareMeter, new DataFormatter(UnitStrings.PressureTonneForcePerSquareMeter) },
        { CustomUnits.ShortTonForcePerFootSquared, new DataFormatter(UnitStrings.PressureTonneForcePerSquareFoot) },
        { PressureUnit.KilopoundForcePerSquareFoot, new DataFormatter(UnitStrings.PressureKilopoundForcePerSquareFoot) },
        { PressureUnit.KilopoundForcePerSquareInch, new DataFormatter(UnitStrings.PressureKilopoundForcePerSquareInch) },
        { PressureUnit.PoundForcePerSquareFoot, new DataFormatter(UnitStrings.PressurePoundForcePerSquareFoot) },
        { PressureUnit.PoundForcePerSquareInch, new DataFormatter(UnitStrings.PressurePoundForcePerSquareInch) }
    };

    /// <summary>
    /// A listed unit returns the DataFormatter stored in the table, the same instance on every
    /// call. An unlisted unit, such as RatioUnit.Percent, gets a fresh parameterless DataFormatter
    /// on each call instead of an exception. Key matching depends on how UnitTypebase implements
    /// equality and hashing.
    /// </summary>
    public static DataFormatter DataFormatterFromEngineeringUnit(UnitTypebase engineeringUnit)
    {
        return _unitTypebaseToDataFormatter.TryGetValue(engineeringUnit, out var formatter) ? formatter : new();
    }
}
