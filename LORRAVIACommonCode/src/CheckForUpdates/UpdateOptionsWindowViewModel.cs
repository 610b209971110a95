using System;

namespace LORRAVIA.CommonCode.CheckForUpdates
{
    /// <summary>
    /// The dialog offering a newer version: download it, be reminded later, or stop being asked.
    /// </summary>
    public class UpdateOptionsWindowViewModel : DialogViewModelBase
    {
        public UpdateOptionsWindowViewModel(ILicenseData licenseInfo)
        {
            LicenseInfo = licenseInfo;
        }

        public override string DefaultTitle => "Update Available";

        public ILicenseData LicenseInfo { get; }

        public Uri MoreInfoURI { get; set; }

        public Uri CheckUpdatesURI { get; set; }

        public NotifyTime NotifyFutureDays { get; set; }

        public UpdateOptionsResult UpdateResult { get; set; }
    }
}
