using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace LORRAVIA.CommonCode_WPF.View;

/// <summary>
/// Gives null when any of the bound values is null, so a trigger on null fires for a row whose
/// state is not set; otherwise it gives true. A value whose property the row does not have
/// (UnsetValue) is not null, so such rows keep their normal look.
/// </summary>
public class NullValueConverter : IMultiValueConverter
{
    public object? Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        return values.Any(v => v == null) ? null : true;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
