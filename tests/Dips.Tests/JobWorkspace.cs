using System.IO;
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
    /// <summary>
    /// Shows nothing and records the dialogs, errors and questions it is given. The file dialogs
    /// answer the path (the folder dialog its folder, or the given folder); without a path they are
    /// cancelled. Questions are answered with Answer; errors throw when ThrowOnError is set.
    /// </summary>
    internal sealed class Launcher(string? path = null, string? folder = null) : IDialogLauncher
    {
        public List<DialogViewModelBase> Shown { get; } = new();
        public List<string> Errors { get; } = new();
        public List<string> Questions { get; } = new();
        public Action<DialogViewModelBase>? OnShow { get; set; }
        public bool ThrowOnError { get; init; }
        public bool Answer { get; init; }
        public IHelpPageRetriever helpPageRetriever => null!;
        public void ShowDialog(DialogViewModelBase vm, bool waitForClose = true, bool performValidation = false) { Shown.Add(vm); OnShow?.Invoke(vm); }
        public void ShowGroupedProperties(IEnumerable<DialogViewModelBase> viewModels, GroupedPropertyWindowVM vm, bool waitForClose = true, bool performValidation = false) => Shown.AddRange(viewModels);
        public void ShowErrorMessageBox(string title, string message) => Error(title, message);
        public bool ShowOkCancelErrorMessageBox(string title, string message) { Error(title, message); return false; }
        public bool ShowAffirmativeCancelMessageBox(string title, string message, string affirmativeButtonText, string cancelButtonText, double minDialogWidth = 360, double maxDialogWidth = 560) => Answer;
        public bool ShowYesNoMessageBox(string title, string message, out bool wasCanceled, bool includeCancel = false) { Questions.Add(title); wasCanceled = includeCancel && !Answer; return Answer; }
        public bool ShowOpenFileDialog(out IList<string> filenames, string filterString, bool multiSelect = false, string initialDir = "") { filenames = path == null ? [] : [path]; return path != null; }
        public bool ShowSaveFileDialog(string defaultFilename, string filterString, out string fileName, string initialDir = "") { fileName = path ?? ""; return path != null; }
        public bool ShowPickFolderDialog(out string folderPath, string initialDir = "") { folderPath = folder ?? Path.GetDirectoryName(path) ?? ""; return folderPath != ""; }

        private void Error(string title, string message)
        {
            if (ThrowOnError)
                throw new InvalidOperationException($"{title}: {message}");
            Errors.Add($"{title}: {message}");
        }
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
