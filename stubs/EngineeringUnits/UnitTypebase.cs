// Stand-in for the EngineeringUnits library's UnitTypebase (the base of every unit type): written
// from the callers in this product, not from the library's source. A unit is its UnitSystem (one
// raw unit with a symbol, a kind of quantity and a factor to SI).
using System;
using System.Collections.Generic;

namespace EngineeringUnits
{
    public abstract record UnitTypebase
    {
        /// <summary>A dimensionless unit with an empty symbol and factor 1.</summary>
        protected UnitTypebase()
        {
            Unit = new UnitSystem(new List<RawUnit> { new RawUnit(string.Empty, Dimension.Unitless, 1m) }, string.Empty);
        }

        /// <summary>A new unit of the given kind, its symbol and its factor to SI.</summary>
        protected UnitTypebase(string symbol, Dimension dimension, decimal factorToSI)
        {
            Unit = new UnitSystem(new List<RawUnit> { new RawUnit(symbol, dimension, factorToSI) }, symbol);
        }

        /// <summary>The base unit scaled by an SI prefix (kilo of metre is the kilometre).</summary>
        protected UnitTypebase(PreFix SI, UnitTypebase baseunit)
            : this(PrefixSymbol(SI) + baseunit.Unit, baseunit.Dimension, PrefixFactor(SI) * baseunit.FactorToSI)
        {
        }

        /// <summary>
        /// A unit that is correction times the given unit, printed as NewSymbol (the short ton-force
        /// is 2000 pound-force).
        /// </summary>
        protected UnitTypebase(UnitTypebase unit, string NewSymbol, decimal correction)
            : this(NewSymbol, unit.Dimension, unit.FactorToSI * correction)
        {
        }

        public UnitSystem Unit { get; init; }

        internal Dimension Dimension => Unit.ListOfUnits[0].Dimension;

        internal decimal FactorToSI => Unit.ListOfUnits[0].FactorToSI;

        private static string PrefixSymbol(PreFix prefix) => prefix switch
        {
            PreFix.nano => "n",
            PreFix.micro => "µ",
            PreFix.milli => "m",
            PreFix.centi => "c",
            PreFix.deci => "d",
            PreFix.SI => string.Empty,
            PreFix.deka => "da",
            PreFix.hecto => "h",
            PreFix.kilo => "k",
            PreFix.mega => "M",
            PreFix.giga => "G",
            _ => throw new ArgumentOutOfRangeException(nameof(prefix))
        };

        private static decimal PrefixFactor(PreFix prefix) => prefix switch
        {
            PreFix.nano => 1e-9m,
            PreFix.micro => 1e-6m,
            PreFix.milli => 1e-3m,
            PreFix.centi => 1e-2m,
            PreFix.deci => 1e-1m,
            PreFix.SI => 1m,
            PreFix.deka => 1e1m,
            PreFix.hecto => 1e2m,
            PreFix.kilo => 1e3m,
            PreFix.mega => 1e6m,
            PreFix.giga => 1e9m,
            _ => throw new ArgumentOutOfRangeException(nameof(prefix))
        };
    }
}
