// Stand-in for the EngineeringUnits library's quantities (BaseUnit, Length, Angle): written from
// the callers in this product, not from the library's source. A quantity is an amount in a unit;
// As gives the amount in another unit of the same kind, or in the unit that a unit system holds
// for that kind.
using System;

namespace EngineeringUnits
{
    public class BaseUnit
    {
        public BaseUnit(double value, UnitTypebase unit)
        {
            Value = value;
            Unit = unit;
        }

        public double Value { get; }

        public UnitTypebase Unit { get; }

        /// <summary>The amount in the target unit; a unit of another kind of quantity throws.</summary>
        public double As(UnitTypebase target)
        {
            if (target.Dimension != Unit.Dimension)
                throw new InvalidOperationException($"Cannot convert {Unit.Dimension} in '{Unit.Unit}' to {target.Dimension} in '{target.Unit}'");
            return Convert(target.FactorToSI);
        }

        /// <summary>The amount in the system's unit of the same kind; a system without one throws.</summary>
        public double As(UnitSystem system)
        {
            RawUnit raw = system.UnitOf(Unit.Dimension)
                ?? throw new InvalidOperationException($"The unit system '{system}' has no unit of {Unit.Dimension}");
            return Convert(raw.FactorToSI);
        }

        private double Convert(decimal targetFactorToSI)
        {
            if (Unit.FactorToSI == targetFactorToSI)
                return Value;
            // The factors are exact decimals; their ratio is taken before the amount is scaled.
            return Value * (double)(Unit.FactorToSI / targetFactorToSI);
        }

        public override bool Equals(object? obj) =>
            obj is BaseUnit other && other.GetType() == GetType() && other.Value == Value && other.Unit == Unit;

        public override int GetHashCode() => HashCode.Combine(Value, Unit);
    }

    public class Length : BaseUnit
    {
        public Length(double value, Units.LengthUnit unit) : base(value, unit)
        {
        }
    }

    public class Angle : BaseUnit
    {
        public Angle(double value, Units.AngleUnit unit) : base(value, unit)
        {
        }
    }
}
