using EngineeringUnits.Units;

namespace Dallatix.Units
{
    /// <summary>
    /// Units the product reports in that the unit library does not list.
    /// </summary>
    public static class CustomUnits
    {
        /// <summary>One short ton-force (2000 pound-force) per square foot.</summary>
        public static readonly PressureUnit ShortTonForcePerFootSquared = new(PressureUnit.PoundForcePerSquareFoot, "tonf/ft²", 2000m);
    }
}
