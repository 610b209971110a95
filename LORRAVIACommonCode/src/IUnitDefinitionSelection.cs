/*
 * Models choosing a unit through three selections: a format, a unit type and a symbol, each with a
 * current value and a list of options. allAvailableUnits groups symbols by type, and
 * currentAvailableUnits lists the symbols offered at present.
 */
using System.Collections.Generic;

namespace LORRAVIA.CommonCode
{
    public interface IUnitDefinitionSelection
    {
        IUnitFormat Format { get; set; }
        IList<IUnitFormat> availableFormats { get; }

        IUnitType UnitType { get; set; }
        IList<IUnitType> AvailableTypes { get; }

        IUnitSymbol UnitSymbol { get; set; }
        IDictionary<IUnitType, IList<IUnitSymbol>> allAvailableUnits { get; }
        IList<IUnitSymbol> currentAvailableUnits { get; }
    }

    public interface IUnitFormat
    {
        string Name { get; }
        bool isNumeric { get; }
    }
    
    public interface IUnitSymbol
    {
        string Name { get; }
        string Symbol { get; }
    }

    public interface IUnitType
    {
        string Name { get; }
        bool isUnitless { get; }
    }
}
