using LORRAVIA.CommonCode;

namespace DipsProject;

/// <summary>
/// The program's identity for the about box, the support window and the registry lookup: the
/// fixed name, version line, icons and tag line given here, and the build and version details read
/// from the system information.
/// </summary>
public sealed class ApplicationInfo : IAppInformation
{
    private readonly ISystemInformation systemInformation;

    public ApplicationInfo(ISystemInformation systemInformation, string programName, string majorVersion,
        string programIconSource, string dallatixIconSource, string programTagLine)
    {
        this.systemInformation = systemInformation;
        ProgramName = programName;
        MajorVersion = majorVersion;
        ProgramIconSource = programIconSource;
        DallatixIconSource = dallatixIconSource;
        ProgramTagLine = programTagLine;
    }

    public string ProgramName { get; }
    public string MajorVersion { get; }
    public string ProgramIconSource { get; }
    public string DallatixIconSource { get; }
    public string ProgramTagLine { get; }

    /// <summary>The build date with its time of day.</summary>
    public string BuildDate => systemInformation.GetBuildDateString("yyyy-MM-dd HH:mm");
    public string BuildDateNoTime => systemInformation.GetBuildDateString();

    /// <summary>The version as a number, e.g. "9.012".</summary>
    public string Version => systemInformation.GetAppVersion();

    /// <summary>The product version as the about box shows it.</summary>
    public string VersionForAboutDialog => $"Version {systemInformation.GetAppVersion(false)}";

    public string ExtendedRegistrationInfo => systemInformation.GetExtendedRegistrationInfo();
    public string SystemInfoText => systemInformation.GetSystemInfoText();
}
