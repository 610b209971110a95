using System.IO;
using CommunityToolkit.Mvvm.Messaging;
using DipsApp;
using DipsProject;
using DipsWorkspaceContext;
using LORRAVIA.CommonCode;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// The workspace as App makes it (DipsStart.CreateWorkspace), with a dialog launcher that records
/// what it is asked to show and answers the file dialogs with one path.
/// </summary>
[Collection("Workspace")]
public class DipsStartTests
{
    private static void AssertOpensOnItsPoleDataGrid(DipsWorkspace ws, Project project)
    {
        var doc = Assert.Single(ws.DocumentViews.GetViewsForProject(project));
        Assert.IsType<ProcessedDataGridViewModel>(doc.ContentViewModel);
        Assert.Same(doc, ws.ActiveDocumentView);
    }

    [Fact]
    public void NewSaveAndOpenGoThroughAProjectFile()
    {
        string file = Path.Combine(Path.GetTempPath(), $"DipsStartTests-{Guid.NewGuid():N}.dips9");
        var newProcesses = new List<OpenNewProcessMessage>();
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<OpenNewProcessMessage>(recipient, (_, m) => newProcesses.Add(m));
        // App answers the system information request that the workspace sends as it starts.
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => m.Reply(new JobWorkspace.NoSystemInformation()));
        var launcher = new JobWorkspace.Launcher(file);
        JobWorkspace.UiThread.Install();
        try
        {
            var ws = DipsStart.CreateWorkspace(launcher);
            var project = Assert.IsType<Project>(ws.ActiveProject);
            AssertOpensOnItsPoleDataGrid(ws, project);

            ws.fileCommands!.SaveFileAsCommand.Execute(null);
            Assert.True(new FileInfo(file).Length > 0);
            Assert.Equal(file, project.FilePath);
            Assert.Equal(Path.GetFileNameWithoutExtension(file), project.Title);
            Assert.False(project.IsModified);

            // With a project in use, New and Open start another copy of the program.
            ws.fileCommands.NewFileCommand.Execute(null);
            ws.fileCommands.OpenFileCommand.Execute(null);
            Assert.Collection(newProcesses,
                m => Assert.Equal(string.Empty, m.FileName),
                m => Assert.Equal(file, m.FileName));
            Assert.Same(project, ws.ActiveProject);

            // An untouched workspace opens the file in place.
            WeakReferenceMessenger.Default.UnregisterAll(ws);
            var fresh = DipsStart.CreateWorkspace(launcher);
            fresh.fileCommands!.OpenFileCommand.Execute(null);
            var opened = Assert.IsType<Project>(fresh.ActiveProject);
            Assert.Equal(file, opened.FilePath);
            Assert.Equal(Path.GetFileNameWithoutExtension(file), opened.Title);
            AssertOpensOnItsPoleDataGrid(fresh, opened);
            Assert.Empty(launcher.Errors);
            WeakReferenceMessenger.Default.UnregisterAll(fresh);
        }
        finally
        {
            JobWorkspace.UiThread.End();
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
            WeakReferenceMessenger.Default.UnregisterAll(launcher);
            File.Delete(file);
        }
    }
}
