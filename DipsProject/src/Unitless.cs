/*
 * Defines a unit type with no measured quantity. It serves as the placeholder unit behind symbols
 * for unitless or unresolved definitions.
 */
using EngineeringUnits;

namespace DipsProject
{
    public record Unitless : UnitTypebase
    {
        public Unitless()
        {
        }

        protected Unitless( UnitTypebase original ) : base( original )
        {
        }

        protected Unitless( PreFix SI, UnitTypebase baseunit ) : base( SI, baseunit )
        {
        }

        protected Unitless( UnitTypebase unit, string NewSymbol, decimal correction ) : base( unit, NewSymbol, correction )
        {
        }

        /// <summary>
        /// The single shared instance that UnitDefinitionVM pairs with stored unit text.
        /// </summary>
        public static readonly Unitless unitless = new Unitless();
    }
}
