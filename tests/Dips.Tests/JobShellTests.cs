using System.IO;
using CommunityToolkit.Mvvm.Messaging;
using DipsProject;
using DipsApp;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.CheckForUpdates;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// The program's shell as a user meets it: the scripting server's Stop on the UI thread, About
/// and Check for Updates.
/// </summary>
[Collection("Workspace")]
public class JobShellTests
{
    /// <summary>
    /// On the workspace's UI thread (as App makes it, with a context that runs what is posted to it
    /// only while that thread is free), run on a thread of its own so that a hang fails the test.
    /// </summary>
    [Fact]
    public void StopInManageScriptingServerReturnsOnTheUiThread()
    {
        var run = Task.Factory.StartNew(() => JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobShell-{Guid.NewGuid():N}"), (ws, _, _) =>
        {
            ws.ScriptingStatus.RunCommand.Execute(null);
            Assert.True(ws.ScriptingStatus.IsRunning);
            ws.ScriptingStatus.StopCommand.Execute(null);
            Assert.False(ws.ScriptingStatus.IsRunning);
        }), TaskCreationOptions.LongRunning);
        Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "Stop waits for the UI thread that it holds.");
    }

    [Fact]
    public void AboutShowsTheProgramsName() => JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobShell-{Guid.NewGuid():N}"), (ws, _, launcher) =>
    {
        WeakReferenceMessenger.Default.Register<ClipboardRequestMessage>(launcher, (_, m) => m.Reply(null!));
        ws.helpCommands!.AboutCommand.Execute(null);
        Assert.Equal("About Dips", Assert.IsType<AboutWindowViewModel>(Assert.Single(launcher.Shown)).Title);
    });

    /// <summary>The version that the program's installation records in the registry, which only Windows has.</summary>
    private sealed class Installed(string version) : IRegistryInfo
    {
        public string VersionFromRegistry => version;
        public string MajorVersion => "9";
        public string RegistryProgramPath => string.Empty;
        public string DallatixRegistryRoot => string.Empty;
    }

    [Fact]
    public void CheckForUpdatesAsksTheUpdateServiceThatTheSettingNames()
    {
        using var service = UpdateService.UpdateServiceHost.Start(0, "9.1");
        Environment.SetEnvironmentVariable("DIPS_UPDATE_URL", service.Urls.Single());
        try
        {
            JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobShell-{Guid.NewGuid():N}"), (_, _, launcher) =>
            {
                // The check that Updates makes (HelpCommands.GetCheckForUpdates) with the licence
                // stand-in's data; the registry key that keeps the reminder is Windows' alone.
                void Check(string installed, Func<bool> answered)
                {
                    new CheckForUpdates(UnlicensedData.Instance, new Installed(installed), launcher).check_for_updates(null!, true);
                    JobWorkspace.UiThread.Wait(answered);
                }
                Check("9.1.0", () => launcher.Errors.Count > 0);
                Assert.Equal(["Error: This is the latest version available"], launcher.Errors);
                Check("9.0.2", () => launcher.Shown.Count > 0);
                Assert.IsType<UpdateOptionsWindowViewModel>(Assert.Single(launcher.Shown));
            });
        }
        finally
        {
            Environment.SetEnvironmentVariable("DIPS_UPDATE_URL", null);
        }
    }
}
