using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace LORRAVIA.CommonCode_WPF
{
    public class DrawingToMediaColorConverter : IValueConverter
    {
        /// <summary>
        /// Casts assume a Drawing colour or null. Any other type throws InvalidCastException. This
        /// direction returns a Media colour, the reverse of ConvertBack.
        /// </summary>
        public object Convert(object value, Type targetType,[AllowNull] object parameter, CultureInfo culture)
        {
            System.Drawing.Color? drawingColour = (System.Drawing.Color?)value;

            return drawingColour == null ? null : ((System.Drawing.Color)drawingColour).ToMediaColor();
        }

        public object ConvertBack(object value, Type targetType, [AllowNull] object parameter, CultureInfo culture)
        {
            // Media to Drawing. All four channels are copied byte for byte, so nothing is lost.
            System.Windows.Media.Color? mediaColour = (System.Windows.Media.Color?)value;

            return mediaColour == null ? null : ((System.Windows.Media.Color)mediaColour).ToDrawingColor();
        }
    }
}
