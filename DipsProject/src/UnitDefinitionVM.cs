
/*
 * Holds a unit definition as format, type and unit symbol objects, together with the formats,
 * types and per-type symbol lists they can be chosen from. The constructor turns the stored enum
 * values and symbol text into these objects. UnitsDefinitionSelectionVM then reads and writes them
 * directly.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using DipsAPI;

using EngineeringUnits;

using LORRAVIA.CommonCode;

using System.Collections.Generic;
using System.Linq;

namespace DipsProject
{
    public class UnitDefinitionVM : ObservableObject
    {
        public UnitDefinitionVM( UnitDefinition initialUnitDefinition,
                                 IEnumerable<IUnitFormat> availableUnitFormats,
                                 IEnumerable<IUnitType> availableUnitTypes,
                                 Dictionary<IUnitType, IList<IUnitSymbol>> availableUnitSymbols )
        {
            this.availableUnitFormats = availableUnitFormats;
            this.availableUnitTypes = availableUnitTypes;
            this.availableUnitSymbols = availableUnitSymbols;

            unitFormat = EnumViewModel<eUnitFormat, UnitFormatVM>.FromEnumValue( initialUnitDefinition.UnitFormat );
            unitType = EnumViewModel<eUnitType, UnitTypeVM>.FromEnumValue( initialUnitDefinition.UnitType );

            IUnitSymbol? unitResult = null;
            // A unitless type skips the symbol lookup and pairs the stored text with the shared
            // Unitless unit.
            if ( unitType.isUnitless )
            {
                unit = new UnitSymbolVM( initialUnitDefinition.Unit, Unitless.unitless );
                return;
            }

            // The lookup tries, in order: the symbol matching the stored text in the type's list,
            // then that list's first symbol, then the first symbol of whichever dictionary entry
            // enumerates first, then a placeholder built from the stored text. For an empty
            // dictionary, FirstOrDefault yields a default pair whose Value is null, so the third
            // step gives null.
            if ( availableUnitSymbols.TryGetValue( unitType, out var availableSymbols ) )
            {
                unitResult = availableSymbols?.FirstOrDefault( x => x.Symbol == initialUnitDefinition.Unit );
                if ( unitResult == null )
                {
                    unitResult = availableSymbols?.FirstOrDefault();
                }
            }

            if ( unitResult == null )
            {
                unitResult = availableUnitSymbols?.FirstOrDefault().Value?.FirstOrDefault();
            }

            if ( unitResult != null )
            {
                unit = unitResult;
            }
            else
            {
                unit = new UnitSymbolVM( initialUnitDefinition.Unit, Unitless.unitless );
            }
        }

        /// <summary>
        /// Adds the current unit's symbol to a label through LabelHelper, in the wrapped form when
        /// wrapped is true.
        /// </summary>
        public string AddUnitToString( string input, bool wrapped = false )
        {
            if ( !wrapped )
                return LabelHelper.CreateLabelWithUnit( input, unit.Symbol, false );
            else
                return LabelHelper.CreateLabelWithWrappedUnit( input, unit.Symbol );
        }

        public IUnitFormat unitFormat { get; set; }

        public IUnitType unitType { get; set; }

        public IUnitSymbol unit { get; set; }

        public IEnumerable<IUnitFormat> availableUnitFormats { get; }

        public IEnumerable<IUnitType> availableUnitTypes { get; }

        public Dictionary<IUnitType, IList<IUnitSymbol>> availableUnitSymbols { get; }
    }
}
