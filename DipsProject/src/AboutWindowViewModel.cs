using CommunityToolkit.Mvvm.Input;
using LORRAVIA.CommonCode;

namespace DipsProject;

/// <summary>
/// The about box: the program's name, tag line, version, build date and registration, as the
/// application information gives them; its copy command puts them on the clipboard.
/// </summary>
public sealed partial class AboutWindowViewModel : DialogViewModelBase
{
    private readonly IAppInformation appInformation;
    private readonly IClipboard clipboard;

    public AboutWindowViewModel(IAppInformation appInformation, IClipboard clipboard, IDialogLauncher? dialogLauncher = null)
    {
        this.appInformation = appInformation;
        this.clipboard = clipboard;
        // The base constructor takes DefaultTitle before the application information is set: the
        // program's name is added here.
        Title = $"{DefaultTitle} {ProgramName}";
    }

    public override string DefaultTitle => "About";

    public string ProgramName => appInformation.ProgramName;
    public string ProgramTagLine => appInformation.ProgramTagLine;
    public string VersionForAboutDialog => appInformation.VersionForAboutDialog;
    public string BuildDate => appInformation.BuildDate;
    public string ExtendedRegistrationInfo => appInformation.ExtendedRegistrationInfo;

    [RelayCommand]
    private void CopyToClipboard()
    {
        clipboard.SetText($"{ProgramName} {VersionForAboutDialog}\nBuild date: {BuildDate}\n{ExtendedRegistrationInfo}");
    }
}
