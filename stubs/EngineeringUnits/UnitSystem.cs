// Stand-in for the EngineeringUnits library (unit types, quantities and conversions): written from
// the callers in this product, not from the library's source. A RawUnit is one named unit of one
// kind of quantity with its factor to the SI unit of that kind; a UnitSystem is a list of raw
// units (a unit's own system holds the one raw unit it is made of, a mixed system holds one raw
// unit per kind of quantity) and prints as its symbol.
using System.Collections.Generic;
using System.Linq;

namespace EngineeringUnits
{
    /// <summary>The kind of quantity a raw unit measures; two units convert only within one kind.</summary>
    public enum Dimension
    {
        Unitless,
        Ratio,
        Angle,
        Length,
        Area,
        Volume,
        Force,
        Pressure
    }

    /// <summary>SI prefixes; each scales a unit by a power of ten.</summary>
    public enum PreFix
    {
        nano,
        micro,
        milli,
        centi,
        deci,
        SI,
        deka,
        hecto,
        kilo,
        mega,
        giga
    }

    public sealed class RawUnit
    {
        public RawUnit(string symbol, Dimension dimension, decimal factorToSI)
        {
            Symbol = symbol;
            Dimension = dimension;
            FactorToSI = factorToSI;
        }

        public string Symbol { get; }

        public Dimension Dimension { get; }

        /// <summary>How many SI units of its kind one of this unit is (0.3048 for the foot).</summary>
        public decimal FactorToSI { get; }

        public override string ToString() => Symbol;
    }

    public sealed class UnitSystem
    {
        private readonly string? symbol;

        public UnitSystem(List<RawUnit> units, string? symbol = null)
        {
            ListOfUnits = units;
            this.symbol = symbol;
        }

        public List<RawUnit> ListOfUnits { get; }

        /// <summary>The raw unit of the given kind, or null when the system holds none.</summary>
        internal RawUnit? UnitOf(Dimension dimension) => ListOfUnits.FirstOrDefault(x => x.Dimension == dimension);

        public override string ToString() => symbol ?? string.Join("·", ListOfUnits.Select(x => x.Symbol));
    }
}
