using EngineeringUnits.Units;

namespace Dallatix.Units
{
    /// <summary>
    /// The unit of each kind of quantity that a project reports in.
    /// </summary>
    public sealed class UnitsCollection
    {
        public readonly AngleUnit angle;
        public readonly LengthUnit length;
        public readonly AreaUnit area;
        public readonly VolumeUnit volume;
        public readonly PressureUnit pressure;
        public readonly ForceUnit force;

        private UnitsCollection(AngleUnit angle, LengthUnit length, AreaUnit area, VolumeUnit volume, PressureUnit pressure, ForceUnit force)
        {
            this.angle = angle;
            this.length = length;
            this.area = area;
            this.volume = volume;
            this.pressure = pressure;
            this.force = force;
        }

        /// <summary>Metres with stresses in megapascals and forces in meganewtons.</summary>
        public static readonly UnitsCollection MetricMPA = new(AngleUnit.Degree, LengthUnit.Meter, AreaUnit.SquareMeter,
            VolumeUnit.CubicMeter, PressureUnit.Megapascal, ForceUnit.Meganewton);

        /// <summary>Feet with stresses in short tons-force per square foot and forces in short tons-force.</summary>
        public static readonly UnitsCollection ImperialTonsFt = new(AngleUnit.Degree, LengthUnit.Foot, AreaUnit.SquareFoot,
            VolumeUnit.CubicFoot, CustomUnits.ShortTonForcePerFootSquared, ForceUnit.ShortTonForce);
    }
}
