/*
 * Truncates status text to at most 80 characters for display. Non-string values produce
 * Binding.DoNothing, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LORRAVIA.CommonCode_WPF
{
    public class ProgressTextConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object res = Binding.DoNothing;

            if (value is string strVal)
            {
                const int max_length = 80;

                if (strVal.Length <= max_length)
                    res = strVal;
                else
                {
                    // Keeps the first 77 characters and appends three dots, so a 100-character
                    // string becomes exactly 80 characters.
                    res = strVal[..(max_length - 3)] + "...";
                }
            }

            return res;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
