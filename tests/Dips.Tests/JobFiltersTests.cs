using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsApp;
using DipsProject;
using LORRAVIA.CommonCode;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// Data filters as the ribbon makes them: Filter Data opens the filter dialog, whose accepted
/// filters join the project; the Filter pane applies one to the active view, which then shows only
/// the poles that pass it, and Clear Filters takes it off again.
/// </summary>
[Collection("Workspace")]
public class JobFiltersTests
{
    [Fact]
    public void AFilterIsMadeAppliedAndCleared()
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true, Answer = true };
        // Poles (trend, plunge) of dips 70, 80 and 40.
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, (10, 20), (100, 10), (200, 50));
        try
        {
            ws.projectCommands!.FilterOptionsCommand.Execute(null);
            var dialog = Assert.IsType<FilteringUCVM>(Assert.Single(launcher.Shown));
            dialog.FilterName = "Steep";
            dialog.FilterString = "[Dip] > 60";
            dialog.OkayAction();
            Assert.True(dialog.DialogResult);
            var filter = Assert.Single(project.dataFilterManager.DataFilters.GetAllTrackedStates).Value;
            Assert.Equal(("Steep", "[Dip] > 60"), (filter.Name, filter.FilterString));

            // The Filter pane offers the project's filters; choosing one applies it to the view.
            var data = ((DipsDocumentViewModel)ws.ActiveDocumentView!).processedDataVM;
            JobOrientationDataTests.Computed(() => data.GetAllPoles()!.Count() == 3);
            var pane = Assert.IsType<ActiveFilterUCVM>(ws.LeftPaneItems.OfType<PaneViewModel>().First().ContentViewModel);
            pane.SelectedFilter = Assert.Single(pane.FilterItems);
            Assert.Equal("[Dip] > 60", data.AppliedFilter?.Value().FilterString);
            Assert.True(data.IsFiltered);
            // The filter passes the two steep poles and drops the other.
            Assert.Equal([70.0, 80.0], data.GetAllPoles()!.Select(p => Math.Round(90 - p.GetPoleBearing().Plunge * 180 / Math.PI)).Order());
            // The stereonet draws the poles of the filter's own compute run.
            JobOrientationDataTests.Computed(() => project.entityManager.GetPolesForFilter(data.AppliedFilter!).Count() == 2);

            // Editing the filter's string changes the poles it passes, on the stereonet too.
            ws.projectCommands.FilterOptionsCommand.Execute(null);
            dialog = Assert.IsType<FilteringUCVM>(launcher.Shown.Last());
            dialog.FilterString = "[Dip] > 75";
            dialog.OkayAction();
            Assert.Single(data.GetAllPoles()!);
            JobOrientationDataTests.Computed(() => project.entityManager.GetPolesForFilter(data.AppliedFilter!).Count() == 1);

            ws.projectCommands.ClearFiltersCommand.Execute(null);
            Assert.Null(data.AppliedFilter);
            Assert.Null(pane.SelectedFilter);
            Assert.Equal(3, data.GetAllPoles()!.Count());
            Assert.Single(project.dataFilterManager.DataFilters.GetAllTrackedStates);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }

    /// <summary>
    /// Filter Data while the project has no document view active opens no dialog and leaves the
    /// project idle, so the other commands stay enabled.
    /// </summary>
    [Fact]
    public void FilterDataWithNoActiveViewLeavesTheProjectIdle()
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true, Answer = true };
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, (10, 20));
        try
        {
            ws.ActiveDocumentView = null;
            ws.ActiveProject = project;
            ws.projectCommands!.FilterOptionsCommand.Execute(null);
            Assert.Empty(launcher.Shown);
            Assert.True(project.operationManager.isIdleState);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }

    /// <summary>
    /// A filter whose removal was undone, edited after the filter before it has gone, is shown
    /// edited in the Filter pane, in its own place.
    /// </summary>
    [Fact]
    public void AFilterBackFromAnUndoneRemovalIsEditedInThePane()
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true, Answer = true };
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, (10, 20));
        try
        {
            var filters = project.dataFilterManager.DataFilters;
            filters.Append(ProtoReference<DataFilter>.Create(new DataFilter { Name = "Steep", FilterString = "[Dip] > 60" })).Do();
            filters.Append(ProtoReference<DataFilter>.Create(new DataFilter { Name = "Flat", FilterString = "[Dip] < 30" })).Do();
            var pane = Assert.IsType<ActiveFilterUCVM>(ws.LeftPaneItems.OfType<PaneViewModel>().First().ContentViewModel);
            var flat = filters.GetAllTrackedStates.Last();
            flat.RemoveSelf().Do();
            ws.projectCommands!.UndoCommand.Execute(null);
            filters.GetAllTrackedStates.First().RemoveSelf().Do();

            flat.SetState(new DataFilter { Name = "Flat", FilterString = "[Dip] < 20" }).Do();
            Assert.Equal("[Dip] < 20", Assert.Single(pane.FilterItems).FilterString);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }

    /// <summary>A grid row (dip 70, set "2", traverse "Face 1", no persistence, a date) against the filter forms the dialogs write.</summary>
    [Theory]
    [InlineData("Dip > 60 And [Set] = '2'", true)]
    [InlineData("[Dip] >= 80 Or [Traverse] Like 'Face%' And [Set] <> '2'", false)]
    [InlineData("([Dip] < 60 Or [Set] = '2') And Not [Traverse] = 'face 1'", true)]
    [InlineData("[Set] In ('1', '3') Or [Dip] Not Between (60, 65)", true)]
    [InlineData("[Persistence] Is Null And [Persistence] <> 0 And Not [Persistence] < 5", true)]
    [InlineData("[Date] <> 0", true)]
    [InlineData("", true)]
    public void AFilterStringIsEvaluatedOnAGridRow(string filterString, bool passes)
    {
        var row = new System.Dynamic.ExpandoObject();
        var cells = (IDictionary<string, object?>)row;
        cells["Dip"] = 70.0; cells["Set"] = "2"; cells["Traverse"] = "Face 1"; cells["Persistence"] = null; cells["Date"] = new DateTime(2020, 1, 1);
        Assert.Equal(passes, DataFilterEvaluator.IsInFilter(filterString)(row));
    }

    [Fact]
    public void AFilterStringThatDoesNotParseIsRefused()
        => Assert.Throws<FormatException>(() => DataFilterEvaluator.IsInFilter("[Dip] > 60 And"));
}
