using CommunityToolkit.Mvvm.Input;
using LORRAVIA.CommonCode;

namespace DipsProject;

/// <summary>
/// The technical support window: the program's version and the system's description, which its
/// copy command puts on the clipboard for a support request.
/// </summary>
public sealed partial class TechnicalSupportWindowViewModel : DialogViewModelBase
{
    private readonly IAppInformation appInformation;
    private readonly IClipboard clipboard;

    public TechnicalSupportWindowViewModel(IAppInformation appInformation, IClipboard clipboard, IDialogLauncher? dialogLauncher)
    {
        this.appInformation = appInformation;
        this.clipboard = clipboard;
    }

    public override string DefaultTitle => "Technical Support";

    public string SystemInfoText => appInformation.SystemInfoText;

    [RelayCommand]
    private void CopyToClipboard()
    {
        clipboard.SetText($"{appInformation.ProgramName} {appInformation.Version}\n{SystemInfoText}");
    }
}
