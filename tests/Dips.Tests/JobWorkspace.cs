using System.Collections.Concurrent;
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
    /// Runs a scripting test on the workspace that create makes: on a plain context, since the
    /// services reach the project on the context of the thread that made the workspace and the test
    /// awaits the server; at the end the server is stopped and the workspace released.
    /// </summary>
    internal static async Task Scripted(object recipient, Launcher launcher, Func<DipsWorkspace> create, Func<DipsWorkspace, Task> test)
    {
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        var ws = create();
        try
        {
            await test(ws);
        }
        finally
        {
            if (ws.ScriptingStatus.IsRunning) ws.ScriptingStatus.Stop();
            SynchronizationContext.SetSynchronizationContext(previous);
            Release(ws, recipient, launcher);
        }
    }

    /// <summary>
    /// Unregisters what the workspace, the dialog launcher and the test registered with the messenger.
    /// </summary>
    internal static void Release(DipsWorkspace ws, params object[] recipients)
    {
        UiThread.End();
        foreach (var recipient in recipients)
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        WeakReferenceMessenger.Default.UnregisterAll(ws);
    }

    /// <summary>
    /// The test thread as App's UI thread: the background compute hands its results back to it (as the awaits do to
    /// WPF's dispatcher) and they run only while the test waits, never in the middle of a step.
    /// </summary>
    internal sealed class UiThread : SynchronizationContext, IDisposable
    {
        private readonly BlockingCollection<(SendOrPostCallback Work, object? State)> queue = new();
        private readonly SynchronizationContext? previous = Current;
        public UiThread() => SetSynchronizationContext(this);
        public override void Post(SendOrPostCallback d, object? state) => queue.Add((d, state));
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// The test thread's UI thread, made now unless the test has one (install it before the workspace is made). A test that
        /// set a plain context of its own (the scripting tests, which await the server's answers) keeps it.
        /// </summary>
        public static UiThread? Install() => Current is UiThread ui ? ui : Current?.GetType() == typeof(SynchronizationContext) ? null : new UiThread();

        /// <summary>Waits until done holds (10 s at most), running meanwhile what the background hands back to the test's UI thread.</summary>
        public static void Wait(Func<bool> done, int settle = 0)
        {
            if (Current is UiThread ui)
                ui.Until(done, settle);
            else
                for (var until = DateTime.UtcNow.AddSeconds(10); !done() && DateTime.UtcNow < until;) Thread.Sleep(20);
        }

        /// <summary>At the test's end: runs what is still handed back, then removes the test's UI thread.</summary>
        public static void End()
        {
            if (Current is not UiThread ui) return;
            ui.Until(() => true);
            ui.Dispose();
        }

        /// <summary>Runs what the background hands back until done holds (10 s at most), then for settle ms more.</summary>
        public void Until(Func<bool> done, int settle = 100)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!done() && DateTime.UtcNow < until) Pump();
            for (var quiet = DateTime.UtcNow.AddMilliseconds(settle); DateTime.UtcNow < quiet;) Pump();
        }

        private void Pump()
        {
            if (queue.TryTake(out var item, 10)) item.Work(item.State);
        }

        public void Dispose() => SetSynchronizationContext(previous);
    }
}
