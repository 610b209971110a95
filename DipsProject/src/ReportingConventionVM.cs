/*
 * Wraps a shared settable orientation convention as a bindable property with a display name: reads
 * come from the state's Value, writes go through SetState(value).Do(), and each ValueChanged on
 * the state raises PropertyChanged for reportingConvention.
 */
using DipsAPI;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DipsProject
{
    public class ReportingConventionVM : ObservableObject
    {
        public ReportingConventionVM(SettableState<eOrientationConvention> reportingOrientationConvention)
        {
            this.reportingOrientationConvention = reportingOrientationConvention;
            this.reportingOrientationConvention.ValueChanged += (x) => OnPropertyChanged(nameof(reportingConvention));
        }

        public eOrientationConvention reportingConvention
        {
            get => reportingOrientationConvention.Value;
            // The setter does not raise a notification itself; it comes back through the
            // ValueChanged handler.
            set => reportingOrientationConvention.SetState(value).Do();
        }

        /// <summary>
        /// Looked up anew on each read from the current convention value.
        /// </summary>
        public string ReportingConventionName => EnumViewModel<eOrientationConvention, OrientationConventionVM>.
            FromEnumValue(reportingConvention).DisplayName;

        private readonly SettableState<eOrientationConvention> reportingOrientationConvention;
    }
}
