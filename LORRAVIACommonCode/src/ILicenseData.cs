/*
 * License facts read by the update checks: expiry flag and date, trial flag, program names
 * including a web-update form, and update URLs.
 */
using System;

namespace LORRAVIA.CommonCode
{
    public interface ILicenseData
    {
        bool isMplusExpired { get; }
        bool isTrialLicense { get; }

        DateTime mPlusExpiryDate { get; }

        string programName { get; }
        string programNameWebUpdate { get; }

        string webUpdatesURL { get; }
        string webUpdatesMPlusExpiredUrl { get; }
    }
}
