/*
 * Filters an active-document binding so only document view models pass. Forward, it lets through
 * null or an IDocumentViewModel; back, it unwraps a DocumentPanel to the view model it holds.
 */
using LORRAVIA.CommonCode;
using DevExpress.Xpf.Docking;
using System;
using System.Globalization;
using System.Windows.Data;

namespace LORRAVIA.CommonCode_WPF
{
    public class ActiveDocumentViewConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object res = Binding.DoNothing;

            // Any other value yields Binding.DoNothing, which leaves the target unchanged.
            if (value is null || value is IDocumentViewModel)
                res = value;

            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object res = Binding.DoNothing;

            // Panels with other content and any other value also yield DoNothing, so the source
            // keeps its current view model.
            if (value is DocumentPanel dp)
            {
                if (dp.Content is IDocumentViewModel)
                    res = dp.Content;
            }
                
            else if(value is null)
                res = null;

            return res;
        }

        #endregion
    }
}
