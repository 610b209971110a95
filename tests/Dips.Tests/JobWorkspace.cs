using CommunityToolkit.Mvvm.Messaging;
using DipsWorkspaceContext;
using LORRAVIA.CommonCode;

namespace Dips.Tests;

/// <summary>
/// What the job tests give the workspace they make: a dialog launcher that shows nothing and the
/// system information the workspace asks for as it starts.
/// </summary>
internal static class JobWorkspace
{
    internal sealed class Launcher : IDialogLauncher
    {
        public List<DialogViewModelBase> Shown { get; } = new();
        public IHelpPageRetriever helpPageRetriever => null!;
        public void ShowDialog(DialogViewModelBase vm, bool waitForClose = true, bool performValidation = false) => Shown.Add(vm);
        public void ShowGroupedProperties(IEnumerable<DialogViewModelBase> viewModels, GroupedPropertyWindowVM vm, bool waitForClose = true, bool performValidation = false) => Shown.AddRange(viewModels);
        public void ShowErrorMessageBox(string title, string message) => throw new InvalidOperationException($"{title}: {message}");
        public bool ShowOkCancelErrorMessageBox(string title, string message) => throw new InvalidOperationException($"{title}: {message}");
        public bool ShowAffirmativeCancelMessageBox(string title, string message, string affirmativeButtonText, string cancelButtonText, double minDialogWidth = 360, double maxDialogWidth = 560) => true;
        public bool ShowYesNoMessageBox(string title, string message, out bool wasCanceled, bool includeCancel = false) { wasCanceled = false; return true; }
        public bool ShowOpenFileDialog(out IList<string> filenames, string filterString, bool multiSelect = false, string initialDir = "") { filenames = []; return false; }
        public bool ShowSaveFileDialog(string defaultFilename, string filterString, out string fileName, string initialDir = "") { fileName = ""; return false; }
        public bool ShowPickFolderDialog(out string folderPath, string initialDir = "") { folderPath = ""; return false; }
    }

    internal sealed class NoSystemInformation : ISystemInformation
    {
        public string GetSystemInfoText() => string.Empty;
        public string GetAppVersion(bool as_number = true) => "9.0";
        public string GetExtendedRegistrationInfo() => string.Empty;
        public string GetBuildDateString(string format = "yyyy-MM-dd") => string.Empty;
        public DateTime GetBuildDateTime() => DateTime.MinValue;
    }

    /// <summary>
    /// Unregisters what the workspace, the dialog launcher and the test registered with the messenger.
    /// </summary>
    internal static void Release(DipsWorkspace ws, params object[] recipients)
    {
        foreach (var recipient in recipients)
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        WeakReferenceMessenger.Default.UnregisterAll(ws);
    }
}
