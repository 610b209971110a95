
/*
 * Wraps each eUnitFormat value in a shared instance that carries a display name and is exposed
 * through IUnitFormat.
 */
using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject
{
    public class UnitFormatVM : EnumViewModel<eUnitFormat, UnitFormatVM>, IUnitFormat
    {
        protected UnitFormatVM( eUnitFormat enumValue, string displayName ) : base( enumValue, displayName ) { }

        protected override UnitFormatVM convertToSelf() => this;

        public string Name => DisplayName;

        /// <summary>
        /// UnitsDefinitionSelectionVM offers unit types only while the selected format compares
        /// equal to the Numeric instance.
        /// </summary>
        public bool isNumeric => enumValue == eUnitFormat.Numeric;

        public static readonly UnitFormatVM Numeric = new UnitFormatVM( eUnitFormat.Numeric, "Numeric" );
        public static readonly UnitFormatVM Text = new UnitFormatVM( eUnitFormat.Text, "Text" );
        public static readonly UnitFormatVM Currency = new UnitFormatVM( eUnitFormat.Currency, "Currency" );
        public static readonly UnitFormatVM Date = new UnitFormatVM( eUnitFormat.Date, "Date" );
        public static readonly UnitFormatVM Percentage = new UnitFormatVM( eUnitFormat.Percentage, "Percentage" );
    }
}
