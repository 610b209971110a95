
/*
 * Drives the unit selection controls by reading and writing the format, type and symbol held in a
 * UnitDefinitionVM, so both objects share the same state. Choices cascade. Setting Format notifies
 * AvailableTypes and, if the current type is missing from the full type list, selects the first
 * type. Setting UnitType notifies the type's symbol list and picks its first symbol if the current
 * one is absent. GetUnitDefinition turns the current choices back into a plain UnitDefinition.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using DipsAPI;

using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.CommonCode;

namespace DipsProject
{
    public class UnitsDefinitionSelectionVM : ObservableObject, IUnitDefinitionSelection
    {
        public UnitsDefinitionSelectionVM( UnitDefinitionVM unitDefinitionVM )
        {
            this.unitDefinitionVM = unitDefinitionVM;

            allAvailableUnits = unitDefinitionVM.availableUnitSymbols;

            // The format and type sequences are copied into new lists, while the symbol dictionary
            // is shared with the UnitDefinitionVM.
            availableFormats = new List<IUnitFormat>();
            ( (List<IUnitFormat>)availableFormats ).AddRange( unitDefinitionVM.availableUnitFormats );

            _availableTypes = new List<IUnitType>();
            ( (List<IUnitType>)_availableTypes ).AddRange( unitDefinitionVM.availableUnitTypes );
        }

        public UnitDefinition GetUnitDefinition()
        {
            UnitFormatVM? unitFormat = Format as UnitFormatVM;
            // Values that are not the VM classes fall back to Text, Unitless and an empty symbol.
            eUnitFormat format = unitFormat?.enumValue ?? eUnitFormat.Text;

            UnitTypeVM? unitType = UnitType as UnitTypeVM;
            eUnitType type = unitType?.enumValue ?? eUnitType.Unitless;

            return new UnitDefinition( format, type, UnitSymbol?.Symbol ?? string.Empty );
        }

        public UnitDefinitionVM unitDefinitionVM { get; }

        public IUnitFormat Format
        {
            get
            {
                return unitDefinitionVM.unitFormat;
            }
            set
            {
                if ( unitDefinitionVM.unitFormat != value )
                {
                    unitDefinitionVM.unitFormat = value;
                    OnPropertyChanged();
                    OnPropertyChanged( nameof( AvailableTypes ) );

                    // This check uses the unfiltered type list. Switching to a non-numeric format
                    // therefore keeps the current type, even though AvailableTypes becomes empty.
                    if ( !_availableTypes.Contains( UnitType ) && _availableTypes.Any() )
                    {
                        UnitType = _availableTypes.First();
                    }
                }
                // Raised even when the format is unchanged.
                OnPropertyChanged( nameof( IsUnitTypeEnabled ) );
            }
        }

        public IList<IUnitFormat> availableFormats { get; }

        public IUnitType UnitType
        {
            get
            {
                return unitDefinitionVM.unitType;
            }
            set
            {
                if ( !Equals( unitDefinitionVM.unitType, value ) )
                {
                    unitDefinitionVM.unitType = value;
                    OnPropertyChanged();
                    OnPropertyChanged( nameof( currentAvailableUnits ) );

                    if ( !currentAvailableUnits.Contains( UnitSymbol ) && currentAvailableUnits.Any() )
                    {
                        UnitSymbol = currentAvailableUnits.First();
                    }
                }
                OnPropertyChanged( nameof( IsUnitEnabled ) );
            }
        }

        public IList<IUnitType> AvailableTypes
        {
            get
            {
                // Only the Numeric format offers unit types. Any other format returns a fresh
                // empty list, which turns IsUnitTypeEnabled off.
                return Format is UnitFormatVM format && format == UnitFormatVM.Numeric
                    ? _availableTypes
                    : new List<IUnitType>();
            }
        }

        public bool IsUnitTypeEnabled
        {
            get
            {
                return AvailableTypes.Any();
            }
        }

        public IUnitSymbol UnitSymbol
        {
            get
            {
                return unitDefinitionVM.unit;
            }
            set
            {
                if ( !Equals( unitDefinitionVM.unit, value ) )
                {
                    unitDefinitionVM.unit = value;
                    OnPropertyChanged();
                }
            }
        }

        public IDictionary<IUnitType, IList<IUnitSymbol>> allAvailableUnits { get; }

        public IList<IUnitSymbol> currentAvailableUnits
        {
            get
            {
                // A type with no entry yields a fresh empty list. IsUnitEnabled then becomes
                // false, and the UnitType setter selects no symbol.
                return allAvailableUnits.TryGetValue( UnitType, out var units )
                    ? units
                    : new List<IUnitSymbol>();
            }
        }

        public bool IsUnitEnabled
        {
            get
            {
                return currentAvailableUnits.Any();
            }
        }

        public void restore_defaults()
        {
        }

        private readonly IList<IUnitType> _availableTypes;
    }
}
