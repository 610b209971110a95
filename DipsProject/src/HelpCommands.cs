/*
 * Registers the help-menu commands in a shared lookup keyed by command name, and implements each
 * one: opening help, showing the technical-support and about dialogs, running or toggling update
 * checks, opening an update folder and opening a web page. Most handlers get their dependencies
 * when they run, by sending request messages through the default weak-reference messenger.
 * Application info and an update checker are built fresh on every call rather than kept. The
 * dialog launcher passed to the constructor is the only stored state.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.CheckForUpdates;
using LORRAVIA.IconLibrary;

namespace DipsProject;

public sealed partial class HelpCommands : CommandList
{
    private IDialogLauncher dialogLauncher;

    /// <summary>
    /// The [RelayCommand] attribute on a method such as Help generates the HelpCommand property
    /// passed here, so renaming a handler method changes the property this method must reference.
    /// </summary>
    public override void CreateCommands(Dictionary<string, IUICommandModel> lookup)
    {
        CommandManager.AddCommandToLookup("HelpCommand", new UICommandModel("Documentation", "Documentation", "View help documentation", "View help documentation", IconLibraryMap.InfoHelp.Name, HelpCommand), lookup);
        CommandManager
            .AddCommandToLookup("TechnicalSupportCommand", new UICommandModel("Technical Support", "Technical Support", "Open technical support window", "Open technical support window", IconLibraryMap.TechnicalSupport.Name, TechnicalSupportCommand), lookup);
        CommandManager.AddCommandToLookup("AboutCommand",
            new UICommandModel("About", "About", "Display program information, version, copyright", "Display program information, version, copyright", IconLibraryMap.Information.Name, AboutCommand), lookup);
        CommandManager.AddCommandToLookup("CheckForUpdatesCommand",
            new UICommandModel("Check For Updates", "Check For Updates", "Check for updates to this program", "Check for updates to this program", IconLibraryMap.Update.Name, CheckForUpdatesCommand), lookup);
        // Reads the automatic-check setting once, while the commands are created, to set the
        // checkable item's starting state; this method does not read it again after later toggles.
        CommandManager.AddCommandToLookup("CheckForUpdatesAutomaticallyCommand",
            new CheckableUICommandModel(GetCheckForUpdatesAutomatically(), "Check For Updates Automatically", "Check For Updates Automatically", "Toggle check for updates automatically", "Toggle check for updates automatically", IconLibraryMap.UpdateAuto.Name, CheckForUpdatesAutomaticallyCommand), lookup);
        CommandManager.AddCommandToLookup("CheckForDallatixUpdatesCommand",
            new UICommandModel("Check For Dallatix Updates", "Check For Dallatix Updates", "Check for Dallatix updates", "Check for Dallatix updates", IconLibraryMap.UpdateDallatix.Name, CheckForDallatixUpdatesCommand), lookup);
        CommandManager.AddCommandToLookup("RSInsightCommand",
                new UICommandModel("RSInsight", "RSInsight", "Access RSInsight", "Access RSInsight", IconLibraryMap.RSInsight.Name, RSInsightCommand), lookup);
    }

    public HelpCommands(IActiveOpViewRetriever avr, IDialogLauncher dialogLauncher) : base(avr)
    {
        this.dialogLauncher = dialogLauncher;
    }

    [RelayCommand]
    private void Help(object param)
    {
        // An empty page name is sent, so the recipient of the message decides which page opens.
        WeakReferenceMessenger.Default.Send(new LaunchHelpPageMessage(string.Empty));
    }

    /// <summary>
    /// Static, so the update checker and other callers can build the same application description
    /// without an instance; the "\n" splits the subtitle across two lines.
    /// </summary>
    public static IAppInformation GetApplicationInfo(ISystemInformation systemInformation)
    {
        return new ApplicationInfo(systemInformation, "Dips", "9.0", "/Dips;component/Resources/Dips_icon.ico", "DallatixLogoWithText", "Graphical and Statistical\nAnalysis of Orientation Data");
    }

    [RelayCommand]
    private void TechnicalSupport()
    {
        var systemInformation = WeakReferenceMessenger.Default.Send(new SystemInformationRequestMessage()).Response;
        var clipboard = WeakReferenceMessenger.Default.Send(new ClipboardRequestMessage()).Response;
        
        var vm = new TechnicalSupportWindowViewModel(
            GetApplicationInfo(systemInformation),
            clipboard,
            null 
        );

        dialogLauncher.ShowDialog(vm, waitForClose: true);
    }

    [RelayCommand]
    private void About()
    {
        var systemInformation = WeakReferenceMessenger.Default.Send(new SystemInformationRequestMessage()).Response;
        var clipboard = WeakReferenceMessenger.Default.Send(new ClipboardRequestMessage()).Response;
        
        var vm = new AboutWindowViewModel(GetApplicationInfo(systemInformation), clipboard, dialogLauncher: dialogLauncher);
        dialogLauncher.ShowDialog(vm, waitForClose: true);
    }

    /// <summary>
    /// Being static, this method cannot reach the injected dialog launcher and requests one over
    /// the messenger instead. Each call builds a new checker from the current license data and from
    /// registry info derived from the application info.
    /// </summary>
    public static CheckForUpdates GetCheckForUpdates()
    {
        var systemInformation = WeakReferenceMessenger.Default.Send(new SystemInformationRequestMessage()).Response;
        var licenseData = WeakReferenceMessenger.Default.Send(new LicenseDataRequestMessage()).Response;
        var dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;
        var registryInfo = new RegistryInfo(GetApplicationInfo(systemInformation));

        return new CheckForUpdates(licenseData, registryInfo, dialogLauncher);
    }

    [RelayCommand]
    private void CheckForUpdates()
    {
        var chk = GetCheckForUpdates();
        chk.check_for_updates(true);
    }

    private bool GetCheckForUpdatesAutomatically()
    {
        // A full checker is built here only to read the stored automatic-check flag.
        var chk = GetCheckForUpdates();
        return chk.getAutomaticCheckInRegistry();
    }

    [RelayCommand]
    private void CheckForUpdatesAutomatically()
    {
        var chk = GetCheckForUpdates();
        chk.toggle_automatic_check_for_updates();
    }

    [RelayCommand]
    private void CheckForDallatixUpdates()
    {
        var chk = GetCheckForUpdates(); 
        // The registry value is handed to the process starter exactly as read.
        var updateFolder = chk.ReadRocUpdatePathFromRegistry();
        ProcessHelper.StartProcess(updateFolder);
    }


    [RelayCommand]
    private void RSInsight()
    {
        // Any exception from starting the process is discarded, so the command does nothing
        // instead of failing.
        try
        {
            ProcessHelper.StartProcess("https://insight.example/rsinsight");
        }
        catch (Exception)
        {
            //ignore
        }
    }

}
