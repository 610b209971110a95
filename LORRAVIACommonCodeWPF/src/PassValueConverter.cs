using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Resources;


namespace LORRAVIA.CommonCode_WPF
{
    /// <summary>
    /// Bridges an int view-model property and a SpinEdit, which works in decimals; ConvertBack
    /// brings the edited value back to int.
    /// </summary>
    public class SpinEditIntConverter : IValueConverter
    {
        /// <summary>
        /// Needed because the ValidationRule for the SpinEdit converts the value taken in into a decimal
        /// An int is handed to the SpinEdit as a decimal; a null value becomes zero, anything else is passed through.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                int intValue = (int)value;
                return (decimal)intValue;
            }

            // Non-int values pass through unchanged, so a decimal or double source reaches the
            // SpinEdit as it is.
            return value ?? decimal.Zero;
        }


        /// <summary>
        /// Does generic conversion of input (value) to an int, unless it can't handle it
        /// The ConverterParameter, if it is an int, is the value returned for null or unconvertible input
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>An int</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returned for null, DBNull or unconvertible input unless the ConverterParameter is a
            // string that parses as an int.
            int defaultValue = -1;

            // If the parameter is convertable to an int, use it
            if (parameter is string && int.TryParse((string)parameter, out int dv))
            {
                defaultValue = dv;
            }

            // DBNull is treated like null so database-backed bindings get the default instead of
            // an exception.
            if (value == null || value is DBNull)
            {
                return defaultValue;
            }

            if (value is int)
            {
                int intValue = (int)value;
                return intValue;
            }

            // attempt to convert it to an int
            if (value is decimal)
            {
                // The cast truncates toward zero, so 3.9 becomes 3 and -3.9 becomes -3; it throws
                // OverflowException beyond the int range.
                decimal lValue = (decimal)value;
                return (int)lValue;
            }

            if (value is long)
            {
                long lValue = (long)value;
                return (int)lValue;
            }

            if (value is double)
            {
                double lValue = (double)value;
                // Truncates like the decimal case; outside an unchecked context a value beyond the
                // int range does not throw and gives an unspecified result.
                return (int)lValue;
            }

            // failing all of that, can it be converted to an int at all ?
            if (value is IConvertible iValue)
            {
                // Strings and other IConvertible values are parsed with the binding culture and
                // may throw on bad text or overflow.
                return iValue.ToInt32(culture);
            }

            return defaultValue;
        }
    }

    /// <summary>
    /// This converter is used to display an appropriate error message when the value is outside of the range for a SpinEdit.
    /// </summary>
    public class SpinEditErrorTooltipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding must pass the SpinEdit itself, not its value, so both bounds can be
            // read.
            if (value is DevExpress.Xpf.Editors.SpinEdit)
            {
                var spinEdit = (DevExpress.Xpf.Editors.SpinEdit)value;
                if (spinEdit.MaxValue != null && spinEdit.MinValue != null)
                {
                    return string.Format("Value out of range. Value must be between {0} and {1}.", spinEdit.MinValue, spinEdit.MaxValue);
                }

                if (spinEdit.MaxValue != null && spinEdit.MinValue == null)
                {
                    return string.Format("Value out of range. Value must be less than or equal to {0}.", spinEdit.MaxValue);
                }

                if (spinEdit.MaxValue == null && spinEdit.MinValue != null)
                {
                    return string.Format("Value out of range. Value must be greater than or equal to {0}.", spinEdit.MinValue);
                }
            }

            // Reached when the value is not a SpinEdit or it has neither bound set.
            return "Value out of range.";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
