using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public static class Unit
    {
        /// <summary>
        /// The kind of quantity a property holds. num and time_shift_property_duration carry no
        /// unit and are never converted.
        /// </summary>
        public enum UnitType
        {
            num,
            length,
            area,
            volume,
            force,
            stress,
            unit_weight,
            time_shift_property_duration,
        }
    }

    /// <summary>
    /// A system of units: for each unit type, the factor that turns a value in this system into
    /// the SI unit (1 for metres, 0.3048 for feet). Unit types without a factor are taken as
    /// already in SI.
    /// </summary>
    public class Units
    {
        private readonly Dictionary<Unit.UnitType, double> _toSI;

        public Units(IDictionary<Unit.UnitType, double> toSIFactors)
        {
            _toSI = new Dictionary<Unit.UnitType, double>(toSIFactors);
        }

        /// <summary>
        /// Converts a spread (a standard deviation or a distance from the mean) of the given unit
        /// type from one system to the other. Being a difference, it is only scaled, never
        /// shifted; unitless types come back unchanged.
        /// </summary>
        public static double SpecialConversions(double value, Units oldUnits, Units newUnits, Unit.UnitType unitType)
        {
            switch (unitType)
            {
                case Unit.UnitType.num:
                case Unit.UnitType.time_shift_property_duration:
                    return value;
            }
            return value * oldUnits.ToSI(unitType) / newUnits.ToSI(unitType);
        }

        private double ToSI(Unit.UnitType unitType) => _toSI.TryGetValue(unitType, out double f) ? f : 1.0;
    }
}
