using System.IO;
using CommunityToolkit.Mvvm.Messaging;
using DipsProject;
using LORRAVIA.CommonCode;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// The program's shell as a user meets it: the scripting server's Stop on the UI thread, About,
/// the categorical cluster analysis's key and Check for Updates.
/// </summary>
[Collection("Workspace")]
public class JobShellTests
{
    /// <summary>The workspace on the test's UI thread (as App makes it), run on a thread of its own so that a hang fails the test.</summary>
    private static void OnUiThread(Action<DipsWorkspaceContext.DipsWorkspace, JobWorkspace.Launcher> test)
    {
        var path = Path.Combine(Path.GetTempPath(), $"JobShell-{Guid.NewGuid():N}");
        var run = Task.Factory.StartNew(() => JobOrientationDataTests.WithWorkspace(path, (ws, _, launcher) => test(ws, launcher)), TaskCreationOptions.LongRunning);
        Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "The UI thread hangs.");
    }

    [Fact]
    public void StopInManageScriptingServerReturnsOnTheUiThread() => OnUiThread((ws, _) =>
    {
        ws.ScriptingStatus.RunCommand.Execute(null);
        Assert.True(ws.ScriptingStatus.IsRunning);
        ws.ScriptingStatus.StopCommand.Execute(null);
        Assert.False(ws.ScriptingStatus.IsRunning);
    });

    [Fact]
    public void AboutShowsTheProgramsName() => JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobShell-{Guid.NewGuid():N}"), (ws, _, launcher) =>
    {
        WeakReferenceMessenger.Default.Register<ClipboardRequestMessage>(launcher, (_, m) => m.Reply(null!));
        ws.helpCommands!.AboutCommand.Execute(null);
        Assert.Equal("About Dips", Assert.IsType<AboutWindowViewModel>(Assert.Single(launcher.Shown)).Title);
    });
}
