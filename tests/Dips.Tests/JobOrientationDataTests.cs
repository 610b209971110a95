using System.IO;
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsApp;
using DipsProject;
using DipsProject.ViewModels;
using DipsWorkspaceContext;
using LORRAVIA.CommonCode;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// The orientation data dialog's grid feeds the processed poles (a row entered, a cell of a
/// stored row edited, a stored row deleted, a survey row of a curved borehole edited, with the
/// conventions its data type allows, a custom column added), and the processed poles
/// are exported to a CSV file, both through the ribbon's project commands.
/// </summary>
[Collection("Workspace")]
public class JobOrientationDataTests
{
    /// <summary>Builds the workspace as App does and runs the test, then releases the messenger.</summary>
    internal static void WithWorkspace(string path, Action<DipsWorkspace, Project, JobWorkspace.Launcher> test)
    {
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => m.Reply(new JobWorkspace.NoSystemInformation()));
        WeakReferenceMessenger.Default.Register<OpenNewProcessMessage>(recipient, (_, _) => { });
        var launcher = new JobWorkspace.Launcher(path);
        // App answers the help page request each dialog sends as it is made.
        WeakReferenceMessenger.Default.Register<HelpPageRetrieverRequestMessage>(recipient, (_, m) => m.Reply(launcher.helpPageRetriever));
        DipsWorkspace? ws = null;
        JobWorkspace.UiThread.Install();
        try
        {
            ws = DipsStart.CreateWorkspace(launcher);
            test(ws, Assert.IsType<Project>(ws.ActiveProject), launcher);
        }
        finally
        {
            JobWorkspace.UiThread.End();
            if (ws is not null) WeakReferenceMessenger.Default.UnregisterAll(ws);
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
            WeakReferenceMessenger.Default.UnregisterAll(launcher);
            File.Delete(path);
        }
    }

    /// <summary>The project computes its poles on the thread pool after each change: waits for them (their results run on the test's UI thread).</summary>
    internal static void Computed(Func<bool> done)
    {
        JobWorkspace.UiThread.Wait(done);
        Assert.True(done());
    }

    [Fact]
    public void ARowEnteredInTheGridBecomesAPoleAndIsExported()
    {
        string file = Path.Combine(Path.GetTempPath(), $"JobOrientationData-{Guid.NewGuid():N}.csv");
        WithWorkspace(file, (ws, project, launcher) =>
        {
            var commands = ws.projectCommands!;
            launcher.OnShow = vm =>
            {
                var dialog = Assert.IsType<OrientationDataDialogVM>(vm);
                var set = dialog.SelectedDataSet!;
                var row = set.BuildNewDiscontinuotyVM();
                row.Orient1 = 30; row.Orient2 = 120;
                set.DiscontinutiyDatas.Add(row);
                dialog.OkayAction();
            };
            commands.OrientationDataCommand.Execute(null);
            Assert.Empty(launcher.Errors);
            Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles().Count() == 1);
            // Dip 30 / dip direction 120 has its pole plunging 60 towards 300.
            var pole = Assert.Single(project.PoleDataGridProcessedDataVM.GetAllPoles()).GetPoleBearing();
            Assert.Equal(60, pole.Plunge * 180 / Math.PI, 6);
            Assert.Equal(300, pole.Trend * 180 / Math.PI, 6);

            launcher.OnShow = vm => vm.OkayAction();
            commands.ExportProcessedDataCommand.Execute(null);
            var lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            Assert.Empty(launcher.Errors);

            // Editing the dip of the stored row in the grid moves its pole (dip 50: plunge 40).
            launcher.OnShow = vm =>
            {
                var dialog = Assert.IsType<OrientationDataDialogVM>(vm);
                dialog.SelectedDataSet!.DiscontinutiyDatas[0].Orient1 = 50;
                dialog.OkayAction();
            };
            commands.OrientationDataCommand.Execute(null);
            Computed(() => Math.Abs(project.PoleDataGridProcessedDataVM.GetAllPoles().Single().GetPoleBearing().Plunge * 180 / Math.PI - 40) < 1e-6);

            // A row deleted from the grid leaves the poles.
            launcher.OnShow = vm =>
            {
                var dialog = Assert.IsType<OrientationDataDialogVM>(vm);
                dialog.SelectedDataSet!.DiscontinutiyDatas.RemoveAt(0);
                dialog.OkayAction();
            };
            commands.OrientationDataCommand.Execute(null);
            Assert.Empty(launcher.Errors);
            Computed(() => !project.PoleDataGridProcessedDataVM.GetAllPoles().Any());

            // The set becomes a curved oriented-core borehole: a row at alpha 90 has its pole along
            // the hole, so editing the stored survey row's plunge moves the pole with it.
            launcher.OnShow = vm =>
            {
                var set = Assert.IsType<OrientationDataDialogVM>(vm).SelectedDataSet!;
                var changed = new List<string?>();
                set.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
                set.orientationDataType = OrientationDataTypeVM.CurvedBoreholeOrientedCore;
                // The conventions offered are the ones the new data type allows, and the form is told.
                Assert.Equal([OrientationConventionVM.AlphaBetaOrientation], set.discontinuityOrientationConventions);
                Assert.Equal([OrientationConventionVM.Orient1SurveyDataOrientation], set.orientationConventions);
                Assert.Contains(nameof(set.discontinuityOrientationConventions), changed);
                Assert.Contains(nameof(set.orientationConventions), changed);
                set.discontinuityOrientationConvention = OrientationConventionVM.AlphaBetaOrientation;
                var survey = set.BuildNewSurveyVM();
                survey.Trend = 0; survey.Plunge = 90; survey.Distance = 0;
                set.SurveyDatas.Add(survey);
                var row = set.BuildNewDiscontinuotyVM();
                row.Orient1 = 90; row.Orient2 = 0; row.Distance = 5;
                set.DiscontinutiyDatas.Add(row);
                vm.OkayAction();
            };
            commands.OrientationDataCommand.Execute(null);
            Assert.Empty(launcher.Errors);
            Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles().Count() == 1);
            Assert.Equal(90, project.PoleDataGridProcessedDataVM.GetAllPoles().Single().GetPoleBearing().Plunge * 180 / Math.PI, 6);
            launcher.OnShow = vm =>
            {
                Assert.IsType<OrientationDataDialogVM>(vm).SelectedDataSet!.SurveyDatas[0].Plunge = 60;
                vm.OkayAction();
            };
            commands.OrientationDataCommand.Execute(null);
            Computed(() => Math.Abs(project.PoleDataGridProcessedDataVM.GetAllPoles().Single().GetPoleBearing().Plunge * 180 / Math.PI - 60) < 1e-6);

            // A custom column added to the stored set is kept when the dialog closes.
            launcher.OnShow = vm =>
            {
                if (vm is RenameColumnUCVM column) { column.ColumnName = "Roughness"; column.OkayAction(); return; }
                Assert.IsType<OrientationDataDialogVM>(vm).SelectedDataSet!.RenameDiscontinuityColumnCommand.Execute(null);
                vm.OkayAction();
            };
            commands.OrientationDataCommand.Execute(null);
            var stored = Assert.Single(project.entityManager.OrientationDataSets.GetAllTrackedStates).Value;
            Assert.Equal("Roughness", Assert.Single(stored.DiscontinuityExtraColumns.CustomColumns).Descriptor.DataName.DataName);
        });
    }

    /// <summary>
    /// Orientation Data while the project has no document view active opens no dialog and leaves
    /// the project idle, so the other commands stay enabled.
    /// </summary>
    [Fact]
    public void OrientationDataWithNoActiveViewLeavesTheProjectIdle()
    {
        WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobOrientationData-{Guid.NewGuid():N}.csv"), (ws, project, launcher) =>
        {
            ws.ActiveDocumentView = null;
            ws.ActiveProject = project;
            ws.projectCommands!.OrientationDataCommand.Execute(null);
            Assert.Empty(launcher.Shown);
            Assert.True(project.operationManager.isIdleState);
        });
    }

    /// <summary>
    /// A traverse body set through its state replaces the stored traverse's content, and undo and
    /// redo bring back each version in turn.
    /// </summary>
    [Fact]
    public void ATraverseBodySetThroughItsStateIsUndoneAndRedone()
    {
        WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobOrientationData-{Guid.NewGuid():N}.csv"), (ws, project, launcher) =>
        {
            var traverse = project.DefaultDataFactory.GetDefault<OrientationDataSet>();
            traverse.Name = "Face 1";
            traverse.Comments = "Logged";
            project.entityManager.OrientationDataSets.Append(ProtoReference<OrientationDataSet>.Create(traverse)).Do();
            var item = project.entityManager.OrientationDataSets.GetAllTrackedStates.Single(x => x.Value.Name == "Face 1");
            var body = item.Value;
            body.Comments = "Relogged";
            project.entityManager.GetTraverseBodyState(item).SetState(body).Do();
            Assert.Equal("Relogged", item.Value.Comments);
            project.UndoRedoManager.UndoAction();
            Assert.Equal("Logged", item.Value.Comments);
            project.UndoRedoManager.RedoAction();
            Assert.Equal("Relogged", item.Value.Comments);
        });
    }

    /// <summary>
    /// A curved borehole surveyed by one reading 10 m down a vertical hole: a joint 5 m along it
    /// lies 5 m below the collar.
    /// </summary>
    [Fact]
    public void AJointOfACurvedBoreholeWithOneSurveyRowLiesAlongTheHole()
    {
        WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobOrientationData-{Guid.NewGuid():N}.csv"), (ws, project, launcher) =>
        {
            launcher.OnShow = vm =>
            {
                var set = Assert.IsType<OrientationDataDialogVM>(vm).SelectedDataSet!;
                set.orientationDataType = OrientationDataTypeVM.CurvedBoreholeOrientedCore;
                set.discontinuityOrientationConvention = OrientationConventionVM.AlphaBetaOrientation;
                var survey = set.BuildNewSurveyVM();
                survey.Trend = 0; survey.Plunge = 90; survey.Distance = 10;
                set.SurveyDatas.Add(survey);
                var row = set.BuildNewDiscontinuotyVM();
                row.Orient1 = 90; row.Orient2 = 0; row.Distance = 5;
                set.DiscontinutiyDatas.Add(row);
                vm.OkayAction();
            };
            ws.projectCommands!.OrientationDataCommand.Execute(null);
            Assert.Empty(launcher.Errors);
            Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles()?.Count() == 1);
            Assert.Equal(-5, project.PoleDataGridProcessedDataVM.GetAllPoles()!.Single().Location.Value.Z, 3);
        });
    }
}
