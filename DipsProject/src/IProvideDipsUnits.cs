using DipsAPI;
using EngineeringUnits.Units;

namespace DipsProject
{
    /// <summary>
    /// The project's current length unit, for view models that show lengths in it.
    /// </summary>
    public interface IProvideDipsUnits
    {
        LengthUnit length { get; }

        UnitDefinition LengthUnitDefinition { get; }
    }
}
