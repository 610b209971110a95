using CommunityToolkit.Mvvm.Messaging;
using DipsApp;
using DipsProject;
using LORRAVIA.CommonCode;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// Data filters as the ribbon makes them: Filter Data opens the filter dialog, whose accepted
/// filters join the project; the Filter pane applies one to the active view and Clear Filters
/// takes it off again.
/// </summary>
[Collection("Workspace")]
public class JobFiltersTests
{
    [Fact]
    public void AFilterIsMadeAppliedAndCleared()
    {
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => m.Reply(new JobWorkspace.NoSystemInformation()));
        // App answers the dialogs' help page request with its dialog service's retriever.
        WeakReferenceMessenger.Default.Register<HelpPageRetrieverRequestMessage>(recipient, (_, m) => m.Reply(null!));
        var launcher = new JobWorkspace.Launcher();
        var ws = DipsStart.CreateWorkspace(launcher);
        try
        {
            var project = Assert.IsType<Project>(ws.ActiveProject);
            ws.projectCommands!.FilterOptionsCommand.Execute(null);
            var dialog = Assert.IsType<FilteringUCVM>(Assert.Single(launcher.Shown));
            dialog.FilterName = "Steep";
            dialog.FilterString = "[Orientation2] > 60";
            dialog.OkayAction();
            Assert.True(dialog.DialogResult);
            var filter = Assert.Single(project.dataFilterManager.DataFilters.GetAllTrackedStates).Value;
            Assert.Equal(("Steep", "[Orientation2] > 60"), (filter.Name, filter.FilterString));

            // The Filter pane offers the project's filters; choosing one applies it to the view.
            var pane = Assert.IsType<ActiveFilterUCVM>(ws.LeftPaneItems.OfType<PaneViewModel>().First().ContentViewModel);
            pane.SelectedFilter = Assert.Single(pane.FilterItems);
            var data = ((DipsDocumentViewModel)ws.ActiveDocumentView!).processedDataVM;
            Assert.Equal("[Orientation2] > 60", data.AppliedFilter?.Value().FilterString);
            Assert.True(data.IsFiltered);

            ws.projectCommands.ClearFiltersCommand.Execute(null);
            Assert.Null(data.AppliedFilter);
            Assert.Null(pane.SelectedFilter);
            Assert.Single(project.dataFilterManager.DataFilters.GetAllTrackedStates);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }
}
