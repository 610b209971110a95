using System;
using System.Windows.Data;
using static DipsProject.ViewModels.BaecherDFNWizard.DFNSetVm;

/*
    Converts between the selected view mode of a DFN set and an index on the Tab Control to set the current focus.
    Options:
    "None"
    "Intensity"
    "Geometry"
*/

namespace DipsProject.ViewModels.BaecherDFNWizard
{
    /// <summary>
    /// Maps a set's view mode to a tab index and back; None maps to -1 so no tab is selected, and
    /// any unknown value falls back to the Intensity tab.
    /// </summary>
    public sealed class DFNSetViewModeToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ViewMode vExpr)
                return vExpr switch
                {
                    ViewMode.None => -1,
                    ViewMode.Intensity => 0,
                    ViewMode.Geometry => 1,
                    _ => 0,
                };
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any index other than -1, 0 or 1, or a non-int value, is read as Intensity so the
            // binding always gets a valid mode.
            if (value is int i)
                return i switch
                {
                    -1 => ViewMode.None,
                    0 => ViewMode.Intensity,
                    1 => ViewMode.Geometry,
                    _ => ViewMode.Intensity,
                };
            return ViewMode.Intensity;
        }
    }
}
