/*
 * Exposes the active project's reporting convention as four mutually exclusive bool properties
 * plus a display name, shaped for radio-button style bindings. It holds one ReportingConventionVM
 * at a time and turns any property change on it into change notices for all five properties. When
 * the active project changes it switches to that project's view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsProject;
using LORRAVIA.CommonCode;

namespace DipsWorkspaceContext
{
    public class ReportingConventionSelectorVM : ObservableObject, IListenForChangeProjects
    {
        /// <summary>
        /// The current convention view model. When it is null, all four flags read false, the name
        /// reads null and setting a flag only raises notices.
        /// </summary>
        ReportingConventionVM prc;

        public ReportingConventionSelectorVM(ReportingConventionVM reportingConventionVM, IRaiseProjectChanged raiseProject)
        {
            this.prc = reportingConventionVM;
            raiseProject.ActiveProjectChanged += this.OnActiveProjectChanged;
            prc.PropertyChanged += this.OnReportingConventionVMPropertyChanged;
        }

        public string? reportingConventionString => prc?.ReportingConventionName;

        private bool GetReportingConvention(DipsAPI.eOrientationConvention type)
        {
            if (prc == null) return false;
            return prc.reportingConvention == type;
        }
        /// <summary>
        /// Notices are raised even when prc is null, so bindings refresh to the all-false state.
        /// </summary>
        private void SetReportingConvention(DipsAPI.eOrientationConvention type)
        {
            if (prc != null) prc.reportingConvention = type;
            this.RaiseAllReportingConvention();
        }

        public bool dipDipDirection
        {
            get => this.GetReportingConvention(DipsAPI.eOrientationConvention.DipDipDirectionOrientation);
            // The assigned bool is not read: any assignment selects this convention, and the other
            // three flags read false because all four compare against the same field.
            set { this.SetReportingConvention(DipsAPI.eOrientationConvention.DipDipDirectionOrientation); }
        }
        public bool strikeLeftDip
        {
            get => this.GetReportingConvention(DipsAPI.eOrientationConvention.StrikeLeftDipOrientation);
            set { this.SetReportingConvention(DipsAPI.eOrientationConvention.StrikeLeftDipOrientation); }
        }
        public bool strikeRightDip
        {
            get => this.GetReportingConvention(DipsAPI.eOrientationConvention.StrikeRightDipOrientation);
            set { this.SetReportingConvention(DipsAPI.eOrientationConvention.StrikeRightDipOrientation); }
        }
        public bool trendPlunge
        {
            get => this.GetReportingConvention(DipsAPI.eOrientationConvention.TrendPlungeOrientation);
            set { this.SetReportingConvention(DipsAPI.eOrientationConvention.TrendPlungeOrientation); }
        }

        private void RaiseAllReportingConvention()
        {
            this.OnPropertyChanged(nameof(this.dipDipDirection));
            this.OnPropertyChanged(nameof(this.strikeLeftDip));
            this.OnPropertyChanged(nameof(this.strikeRightDip));
            this.OnPropertyChanged(nameof(this.trendPlunge));
            this.OnPropertyChanged(nameof(this.reportingConventionString));
        }
        private void OnReportingConventionVMPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.RaiseAllReportingConvention();
        }
        /// <summary>
        /// A project that is not a Project leaves the current view model in place. The handler is
        /// unhooked from the old view model before replacing it, so the old project's changes stop
        /// raising notices here, and all properties are then re-raised for the new one.
        /// </summary>
        public void OnActiveProjectChanged(object? sender, LORRAVIA.CommonCode.IProject proj)
        {
            if(proj is Project p)
            {
                if (this.prc != null)
                {
                    prc.PropertyChanged -= this.OnReportingConventionVMPropertyChanged;
                }
                this.prc = p.ReportingConventionVM;
                if(prc != null)
                {
                    prc.PropertyChanged += this.OnReportingConventionVMPropertyChanged;
                }
                this.RaiseAllReportingConvention();
            }
        }
    }
}
