/*
 * Pairs a display name with an engineering unit and exposes the unit's text as its symbol.
 * Equality compares only that unit text, so two instances with different names but the same unit
 * are equal.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using DipsProject.ViewModels;

using EngineeringUnits;

using LORRAVIA.CommonCode;

using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsProject
{
    public partial class UnitSymbolVM : ObservableObject, IUnitSymbol, IEquatable<UnitSymbolVM>
    {
        [ObservableProperty]
        private string name = string.Empty;

        public UnitSymbolVM( string name, UnitTypebase actualUnit )
        {
            // Assigning the field directly skips the change notification that the generated Name
            // property would raise.
            this.name = name;
            this.actualUnit = actualUnit;
        }

        public string Symbol => actualUnit.Unit.ToString() ?? string.Empty;

        private UnitTypebase actualUnit { get; set; }

        public static List<UnitSymbolVM> ListFromUnits( IEnumerable<UnitTypebase> units )
        {
            // Each symbol's name is set to its unit text, so Name and Symbol start out the same.
            return units.Select( x => new UnitSymbolVM( x.Unit.ToString() ?? string.Empty, x ) ).ToList();
        }

        public bool Equals( UnitSymbolVM? other )
        {
            return ( other is not null &&
                     actualUnit.Unit.ToString()!.Equals( other.actualUnit.Unit.ToString() )
                   );
        }

        public override bool Equals( object? obj )
        {
            return Equals( obj as UnitSymbolVM );
        }

        /// <summary>
        /// Handles a null left operand, so two nulls are equal and a null never equals an instance.
        /// </summary>
        public static bool operator ==( UnitSymbolVM? obj1, UnitSymbolVM? obj2 )
        {
            if ( obj1 is null )
            {
                return obj2 is null;
            }

            return obj1.Equals( obj2 );
        }

        public static bool operator !=( UnitSymbolVM? obj1, UnitSymbolVM? obj2 )
        {
            return !( obj1 == obj2 );
        }

        public override int GetHashCode()
        {
            return actualUnit.GetHashCode();
        }
    }

}
