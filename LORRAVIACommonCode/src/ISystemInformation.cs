/*
 * Reports system, app version, registration and build date details. The build date is available as
 * a DateTime or as a string in a chosen format.
 */
using System;

namespace LORRAVIA.CommonCode;
public interface ISystemInformation
{
    string GetSystemInfoText();
    string GetAppVersion(bool as_number = true);
    string GetExtendedRegistrationInfo();
    string GetBuildDateString(string format = "yyyy-MM-dd");
    DateTime GetBuildDateTime();
}
