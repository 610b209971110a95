/*
 * Describes one table column by name, units, numeric flag, value type and optional default value.
 * The single-argument constructor yields a unitless double column, and Header combines name and
 * units through LabelHelper on every read.
 */
using System;

namespace LORRAVIA.CommonCode
{
    public class ColumnHeader
    {
        public readonly Type DataType;
        public readonly object DefaultValue;
        public ColumnHeader(string name, string unitsName, bool isNumeric, Type dataType, object? defaultValue = null )
        {
            Name = name;
            Units = unitsName;
            IsNumeric = isNumeric;
            DataType = dataType;
            // defaultValue is stored as given and stays null when the caller omits it.
            DefaultValue = defaultValue;
        }
        /// <summary>
        /// A numeric column of doubles without units, e.g. an X or Y coordinate.
        /// </summary>
        public ColumnHeader(string name) : this(name, string.Empty, true, typeof(double))
        {
        }
        public string Name { get; }
        public string Units { get; }
        public bool IsNumeric { get; }

        /// <summary>
        /// Computed on each access rather than cached, so it reflects Name and Units as they stand.
        /// </summary>
        public string Header { get => LabelHelper.CreateLabelWithUnit(Name, Units, false); }
    }
}
