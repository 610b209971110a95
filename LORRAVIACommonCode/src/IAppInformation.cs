/*
 * Read-only application facts as strings: several version forms, build dates with and without
 * time, program name, tag line, icon sources, and registration and system information text.
 */
using System;

namespace LORRAVIA.CommonCode
{
    public interface IAppInformation
    {
        string BuildDate { get; }
        string VersionForAboutDialog { get; }
        string Version { get; }
        string MajorVersion { get; }
        string ProgramName { get; }
        string ProgramTagLine { get; }
        string ProgramIconSource { get; }
        string DallatixIconSource { get; }
        string BuildDateNoTime { get; }
        string ExtendedRegistrationInfo { get; }

        string SystemInfoText { get; }
    }
}
