
/*
 * Wraps each eUnitType value in a shared instance that carries a display name and is exposed
 * through IUnitType.
 */
using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject
{
    public class UnitTypeVM : EnumViewModel<eUnitType, UnitTypeVM>, IUnitType
    {
        protected UnitTypeVM( eUnitType enumValue, string displayName ) : base( enumValue, displayName ) { }

        /// <summary>
        /// UnitDefinitionVM checks this to skip the symbol lookup and pair the stored unit text
        /// with the shared Unitless unit.
        /// </summary>
        public bool isUnitless
        {
            get
            {
                return enumValue == eUnitType.Unitless;
            }
        }

        public string Name => DisplayName;

        protected override UnitTypeVM convertToSelf() => this;

        /// <summary>
        /// Each unit type listed here has one shared instance, named by the display text given
        /// beside it.
        /// </summary>
        public static readonly UnitTypeVM Unitless = new UnitTypeVM( eUnitType.Unitless, "Unitless" );
        public static readonly UnitTypeVM Length = new UnitTypeVM( eUnitType.Length, "Length" );
        public static readonly UnitTypeVM Area = new UnitTypeVM( eUnitType.Area, "Area" );
        public static readonly UnitTypeVM Volume = new UnitTypeVM( eUnitType.Volume, "Volume" );
        public static readonly UnitTypeVM Force = new UnitTypeVM( eUnitType.Force, "Force" );
        public static readonly UnitTypeVM Pressure = new UnitTypeVM( eUnitType.Pressure, "Pressure" );
        public static readonly UnitTypeVM Angle = new UnitTypeVM( eUnitType.Angle, "Angle" );
    }
}
