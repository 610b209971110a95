/*
 * Tests that start workspaces with an environment variable pointed at a folder of the test's own,
 * answer dialogs through the launcher's OnShow callback, and check what outlives a workspace. A
 * saved 2D stereonet template and project defaults are read back by a second workspace, a
 * preference change reaches the project, a fake key helper records the shortcut bindings so Ctrl+S
 * can be run, and a docking layout saved with a project is handed back when it opens. The first
 * two tests delete their folder in a finally block.
 */
using System.IO;
using CommunityToolkit.Mvvm.Messaging;
using DipsApp;
using DipsAPI;
using DipsProject;
using DipsProject.ViewModels;
using DipsWorkspaceContext;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.KeyboardShortcuts;
using LORRAVIA.CommonCode_WPF.KeyboardShortcuts;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// A 2D stereonet view template and the project defaults come back in the next workspace;
/// units and reporting convention; preferences; keyboard shortcuts. The program keeps templates,
/// defaults and shortcuts under the system's temporary folder (TMPDIR) and preferences under the
/// user's configuration folder (XDG_CONFIG_HOME): both point at a folder of the test's own.
/// </summary>
[Collection("Workspace")]
public class JobTemplatesTests
{
    /// <summary>Binds nothing: records each key binding as "Ctrl+Shift+Alt+Key" with its command.</summary>
    private sealed class RecordingKeyHelper : IKeyHelper
    {
        /// <summary>
        /// KeyFromString sets keyVal to the input's length, so IsNoneKey treats only an empty key
        /// string as no key.
        /// </summary>
        private sealed record Key(int keyVal, string keyName) : IKeyModel;
        private sealed class Modifiers : IModifierKey
        {
            public bool isCtrl { get; set; }
            public bool isShift { get; set; }
            public bool isAlt { get; set; }
            public bool isNone => !(isCtrl || isShift || isAlt);
        }
        public List<(string Keys, IUICommandModel Command)> Bindings { get; } = new();
        public bool IsFunctionKey(IKeyModel key) => false;
        public bool IsNoneKey(IKeyModel key) => key.keyVal == 0;
        public IModifierKey GetModifiers(string input)
        {
            // Spaces are removed and case is folded so that "ctrl + s" and "Ctrl+S" give the same
            // modifiers, and a modifier counts only when "+" follows it. For example, "Ctrl +
            // Shift+S" becomes "CTRL+SHIFT+S", which sets isCtrl and isShift and leaves isAlt
            // false.
            string text = input.Replace(" ", "").ToUpperInvariant();
            return new Modifiers { isCtrl = text.Contains("CTRL+"), isShift = text.Contains("SHIFT+"), isAlt = text.Contains("ALT+") };
        }
        public IKeyModel KeyFromString(string input) => new Key(input.Length, input);
        public void ClearBindings() => Bindings.Clear();
        /// <summary>
        /// Modifiers are always written in Ctrl, Shift, Alt order, whatever order the input used,
        /// so a lookup of the exact text "Ctrl+S" finds the binding. The key name is kept as given.
        /// </summary>
        public void CreateKeyBinding(IKeyModel key, IModifierKey m, IUICommandModel commandModel) =>
            Bindings.Add(($"{(m.isCtrl ? "Ctrl+" : "")}{(m.isShift ? "Shift+" : "")}{(m.isAlt ? "Alt+" : "")}{key.keyName}", commandModel));
        public string getUserInputString(IKeyModel key) => key.keyName;
    }

    /// <summary>
    /// Sets a process-wide variable only while run executes and restores the earlier value even if
    /// run throws. When there was no earlier value, restoring with null removes the variable.
    /// Callers with nothing to return pass a lambda that returns 0.
    /// </summary>
    private static T WithEnvironment<T>(string variable, string value, Func<T> run)
    {
        string? before = Environment.GetEnvironmentVariable(variable);
        Environment.SetEnvironmentVariable(variable, value);
        try { return run(); }
        finally { Environment.SetEnvironmentVariable(variable, before); }
    }

    [Fact]
    public void ATemplateAndTheProjectDefaultsComeBackInTheNextWorkspace()
    {
        string temp = Directory.CreateTempSubdirectory("JobTemplates").FullName;
        var recipient = new object();
        // The replies are registered on recipient so that the finally block can unregister them
        // together.
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => m.Reply(new JobWorkspace.NoSystemInformation()));
        WeakReferenceMessenger.Default.Register<HelpPageRetrieverRequestMessage>(recipient, (_, m) => m.Reply(null!));
        var launcher = new JobWorkspace.Launcher(Path.Combine(temp, "unused.dips9"));
        DipsWorkspace? first = null, second = null;
        JobWorkspace.UiThread.Install();
        try
        {
            // The folder is taken while the workspace is created: the template saved later, after
            // TMPDIR is restored, still lands under temp, as the assert below checks.
            first = WithEnvironment("TMPDIR", temp, () => DipsStart.CreateWorkspace(launcher));
            var project = Assert.IsType<Project>(first.ActiveProject);
            first.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            first.stereonetCommands!.ContourPresetCommand.Execute(null);
            // The rename dialog's name, "Contours", becomes the caption of the load command
            // checked in the second workspace.
            launcher.OnShow = vm => { Assert.IsType<RenameDialogVM>(vm).Name = "Contours"; vm.OkayAction(); };
            first.stereonetCommands.SaveStereonet2DTemplateCommand.Execute(null);
            Assert.Single(Directory.GetFiles(Path.Combine(temp, Persister.DIPS9_TEMP_FILE_SUBDIRECTORY, Persister.DIPS9_STEREONET2D_VIEW_TEMPLATE_SUBDIRECTORY)));

            // Project settings: imperial units and dip / dip direction, also saved as the defaults.
            launcher.OnShow = vm =>
            {
                var settings = Assert.IsType<ProjectSettingsDialogVM>(vm);
                settings.SelectedUnitSystem = ProjectSettingsDialogVM.UnitSystemVM.Imperial;
                settings.SelectedOrientationConvention = OrientationConventionVM.DipDipDirectionOrientation;
                // OnShow is replaced inside the settings handler so that the defaults dialog
                // opened by DefaultsCommand is accepted first, and the settings dialog is accepted
                // after it.
                launcher.OnShow = defaults => Assert.IsType<DefaultsDlgVM>(defaults).OkayAction();
                settings.DefaultsCommand.Execute(null);
                settings.OkayAction();
            };
            first.projectCommands!.ProjectSettingsCommand.Execute(null);
            Assert.True(first.unitSelectorVM.imperialUnits);
            Assert.True(first.reportingConventionSelectorVM.dipDipDirection);
            // The ribbon's selectors change the project's values.
            first.unitSelectorVM.metricUnits = true;
            first.reportingConventionSelectorVM.trendPlunge = true;
            Assert.Equal(eUnitSystem.Metric, project.ReportingUnitConvention.Value);
            Assert.Equal(eOrientationConvention.TrendPlungeOrientation, project.ReportingOrientationConvention.Value);

            // The next copy of the program starts its project from the defaults, and the template
            // read back from its file loads into its own 2D stereonet.
            WeakReferenceMessenger.Default.UnregisterAll(first);
            second = WithEnvironment("TMPDIR", temp, () => DipsStart.CreateWorkspace(launcher));
            var fresh = Assert.IsType<Project>(second.ActiveProject);
            Assert.Equal(eUnitSystem.Imperial, fresh.ReportingUnitConvention.Value);
            Assert.Equal(eOrientationConvention.DipDipDirectionOrientation, fresh.ReportingOrientationConvention.Value);
            second.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var view = Assert.IsType<DipsStereonet2DUCViewModel>(second.ActiveDocumentView!.ContentViewModel);
            // A fresh view starts with contours hidden; loading the template shows them and hides
            // the poles.
            Assert.False(view.PresetOptions.ContourEntityVisibility.IsVisible);
            var load = Assert.Single(second.loadPresetSelectorVM!.LoadPresetCommands);
            Assert.Equal("Contours", load.Caption);
            load.relayCommand.Execute(null);
            Assert.True(view.PresetOptions.ContourEntityVisibility.IsVisible);
            Assert.False(view.PresetOptions.PoleEntityVisibility.IsVisible);
            Assert.Empty(launcher.Errors);
        }
        finally
        {
            JobWorkspace.UiThread.End();
            // Either workspace may still be null if its creation threw.
            foreach (var ws in new[] { first, second })
                if (ws is not null) WeakReferenceMessenger.Default.UnregisterAll(ws);
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
            WeakReferenceMessenger.Default.UnregisterAll(launcher);
            Directory.Delete(temp, true);
        }
    }

    [Fact]
    public void PreferencesAreSavedAndCtrlSSavesTheProject()
    {
        string temp = Directory.CreateTempSubdirectory("JobTemplates").FullName;
        string file = Path.Combine(temp, "Shortcut.dips9");
        try
        {
            JobOrientationDataTests.WithWorkspace(file, (ws, project, launcher) =>
            {
                WithEnvironment("XDG_CONFIG_HOME", temp, () =>
                {
                    launcher.OnShow = vm =>
                    {
                        var preferences = Assert.IsType<PreferencesDialogVM>(vm);
                        // The preference starts ticked; the test relies on that default.
                        Assert.True(preferences.AllowAutomaticClusterAnalysisUsageTracking);
                        preferences.AllowAutomaticClusterAnalysisUsageTracking = false;
                        preferences.OkayAction();
                    };
                    ws.fileCommands!.PreferencesCommand.Execute(null);
                    Assert.False(project.GetAllowAutomaticClusterAnalysisUsageTracking());
                    return 0;
                });

                // With OnShow null, no dialog is answered while the shortcuts are bound and run.
                launcher.OnShow = null;
                var keys = new RecordingKeyHelper();
                WithEnvironment("TMPDIR", temp, () => { DipsStart.BindKeyboardShortcuts(ws, launcher, keys); return 0; });
                // Runs the command bound to exactly "Ctrl+S". The project is saved to its own
                // file, which becomes non-empty and stays the project's path.
                keys.Bindings.First(b => b.Keys == "Ctrl+S").Command.relayCommand!.Execute(null);
                Assert.True(new FileInfo(file).Length > 0);
                Assert.Equal(file, project.FilePath);

                ws.fileCommands!.KeyboardShortcutsCommand.Execute(null);
                // The shortcuts command only has to show its editor; the last model the launcher
                // showed is checked.
                Assert.IsType<EditKeyboardShortcutsViewModel>(launcher.Shown.Last());
                Assert.Empty(launcher.Errors);
            });
        }
        finally
        {
            Directory.Delete(temp, true);
        }
    }

    [Fact]
    public void TheDockingLayoutIsSavedWithTheProjectAndRestoredWhenItOpens()
    {
        // The file name is made unique with a GUID so that runs do not share a file.
        string file = Path.Combine(Path.GetTempPath(), $"JobTemplatesLayout-{Guid.NewGuid():N}.dips9");
        byte[] layout = "<Layout><Group Selected=\"ViewStateID_PoleDataGrid\" /></Layout>"u8.ToArray();
        var restored = new List<byte[]>();
        JobOrientationDataTests.WithWorkspace(file, (ws, project, launcher) =>
        {
            // The bytes given to CaptureLayoutXml at save are the ones that RestoreLayoutXml must
            // receive on open.
            ws.CaptureLayoutXml = () => layout;
            ws.fileCommands!.SaveFileAsCommand.Execute(null);

            // The first workspace leaves the default messenger before the second is made.
            WeakReferenceMessenger.Default.UnregisterAll(ws);
            var fresh = DipsStart.CreateWorkspace(launcher);
            fresh.RestoreLayoutXml = restored.Add;
            fresh.fileCommands!.OpenFileCommand.Execute(null);
            WeakReferenceMessenger.Default.UnregisterAll(fresh);
            // Opening must restore the layout exactly once, with bytes equal to the saved ones.
            Assert.Equal(layout, Assert.Single(restored));
            Assert.Empty(launcher.Errors);
        });
    }
}
