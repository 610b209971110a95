using System.IO;
using System.Net;
using System.Net.Sockets;
using CommunityToolkit.Mvvm.Messaging;
using DipsApp.Views;
using DipsProject;
using DipsProject.ViewModels;
using DipsApp;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.CheckForUpdates;
using LORRAVIA.CommonCode.Ribbons;
using Xunit;
using TrendPlunge = DipsData.BearingData.TrendPlunge;

namespace Dips.Tests;

/// <summary>
/// The program's shell as a user meets it: the ribbon's buttons enabled as their commands can run,
/// the window's title and status bar, the scripting server's Start and Stop on the UI thread, About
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

    /// <summary>Before the scripting server runs, its Stop is disabled and stopping it does nothing.</summary>
    [Fact]
    public void StopBeforeTheScriptingServerRunsDoesNothing() => JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobShell-{Guid.NewGuid():N}"), (ws, _, _) =>
    {
        var status = ws.ScriptingStatus;
        Assert.False(status.StopCommand.CanExecute(null));
        status.StopCommand.Execute(null);
        Assert.False(status.IsRunning);
        Assert.True(status.RunCommand.CanExecute(null));
    });

    /// <summary>Every item of the ribbon, as RibbonView draws them: the File menu's and the tabs', with their sub-items.</summary>
    private static IEnumerable<RibbonItemModel> Items(RibbonViewModel ribbon)
    {
        static IEnumerable<RibbonItemModel> With(RibbonItemModel item) => new[] { item }.Concat((item switch
        {
            RibbonDropdownItemModel dropdown => dropdown.Commands,
            RibbonPopupFileItemModel popup => popup.Commands,
            _ => item.searchableChildren?.OfType<RibbonItemModel>() ?? [],
        }).SelectMany(With));
        return ribbon.MenuItems.Concat(ribbon.Categories.SelectMany(c => c.Tabs).SelectMany(t => t.Groups).SelectMany(g => g.Commands)).SelectMany(With);
    }

    /// <summary>Whether each item's button shows enabled, followed as RibbonView follows it: asked again whenever its command's can-run state changes.</summary>
    private static Dictionary<RibbonItemModel, bool> Shown(IEnumerable<RibbonItemModel> items)
    {
        var shown = new Dictionary<RibbonItemModel, bool>();
        foreach (var item in items)
        {
            shown[item] = item.IsEnabled;
            if (item.uiCommand?.relayCommand is { } command)
                command.CanExecuteChanged += (_, _) => shown[item] = item.IsEnabled;
        }
        return shown;
    }

    [Fact]
    public void EveryRibbonItemAnswersWhetherItsCommandCanRun() => JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobShell-{Guid.NewGuid():N}"), (ws, _, _) =>
    {
        var items = Items(ws.ribbonViewModel).ToList();
        Assert.Contains(items, i => i.uiCommand?.relayCommand == ws.projectCommands!.OrientationDataCommand);
        Assert.All(items, i => _ = i.IsEnabled);
    });

    /// <summary>
    /// While a trend line is placed the other Add buttons are disabled (two tools are not placed at
    /// once); cancelled, the program is idle and they are enabled again.
    /// </summary>
    [Fact]
    public void WhileAToolIsPlacedTheOtherAddButtonsAreDisabled() => JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobShell-{Guid.NewGuid():N}"), (ws, _, _) =>
    {
        ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
        var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
        var shown = Shown(Items(ws.ribbonViewModel).Where(i => i.uiCommand?.Name is "AddPitchGridCommand" or "AddArrowToolCommand" or "AddCircularSetWindowCommand"));
        Assert.Equal(3, shown.Count);
        Assert.All(shown.Values, Assert.True);

        ws.annotationCommands!.AddTrendLineCommand.Execute(null);
        Assert.All(shown.Values, Assert.False);
        ((TempTrendLineToolEntity)stereonet.TempEntityTracker.ActiveTempEntity!).CancelCommand.Execute(null);
        Assert.All(shown.Values, Assert.True);
    });

    [Fact]
    public void AnEditMarksTheTitleAndItsUndoClearsTheMark() => JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobShell-{Guid.NewGuid():N}"), (ws, _, _) =>
    {
        string? title = null;
        ws.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(ws.DocTitle)) title = ws.DocTitle; };
        // Imperial chosen in the status bar's units.
        ws.unitSelectorVM.imperialUnits = true;
        Assert.Equal("Dips - Project 1 *", title);
        ws.projectCommands!.UndoCommand.Execute(null);
        Assert.Equal("Dips - Project 1", title);
    });

    /// <summary>
    /// The orientation under the mouse on a 2D stereonet, as its control maps the mouse's logical
    /// point through the view's projection (Stereonet2DDrawing) and the view hands it to its view
    /// model turned as the vector mode shows it, is shown in the status bar in the reporting
    /// convention; beyond the net's rim, nothing.
    /// </summary>
    [Fact]
    public void TheStatusBarShowsTheOrientationUnderTheMouse() => JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobShell-{Guid.NewGuid():N}"), (ws, _, _) =>
    {
        ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
        var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
        var projection = Stereonet2DDrawing.Projection(stereonet);
        // The project reports trend and plunge.
        void Mouse(DipsStereonet.Vector2D logical) => stereonet.Orientation = Stereonet2DDrawing.Orientation(stereonet, projection.T1ToT2(logical));
        Mouse(projection.T2ToT1(new TrendPlunge(300 * TestPoles.Deg, 60 * TestPoles.Deg)));
        Assert.Equal("300/60", ws.stereonetMousePosition.MousePosition);
        Mouse(new DipsStereonet.Vector2D(1.2, 0));
        Assert.Equal("", ws.stereonetMousePosition.MousePosition);
        // In dip vector mode the dip vector 045/30 under the mouse is the pole 225/60 that a press there places.
        stereonet.VectorMode.SetState(DipsAPI.eVectorMode.Dip).Do();
        Mouse(projection.T2ToT1(new TrendPlunge(45 * TestPoles.Deg, 30 * TestPoles.Deg)));
        Assert.Equal("225/60", ws.stereonetMousePosition.MousePosition);
    });

    /// <summary>A scripting server that cannot listen at the port typed (taken meanwhile) says why.</summary>
    [Fact]
    public void AScriptingServerThatCannotStartTellsTheUser() => JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobShell-{Guid.NewGuid():N}"), (ws, _, launcher) =>
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        var status = ws.ScriptingStatus;
        status.AutoAssignPort = false;
        status.Port = port;
        Assert.True(status.RunCommand.CanExecute(null));
        var taken = new TcpListener(IPAddress.Loopback, port);
        try
        {
            taken.Start();
        }
        catch (SocketException)
        {
            // Another program took the port first: it is taken all the same.
        }
        try
        {
            status.RunCommand.Execute(null);
            Assert.False(status.IsRunning);
            Assert.StartsWith("Manage Scripting Server: ", Assert.Single(launcher.Errors));
        }
        finally
        {
            taken.Stop();
        }
    });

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
