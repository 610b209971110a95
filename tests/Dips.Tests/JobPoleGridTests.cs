using System.IO;
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsApp;
using DipsProject;
using DipsProject.ViewModels;
using Grpc.Net.Client;
using LORRAVIA.CommonCode;
using ProtoBuf.Grpc.Client;
using Xunit;
using static Dips.Tests.JobOrientationDataTests;

namespace Dips.Tests;

/// <summary>
/// The pole grid's processed data: its lengths in the units chosen, its filter kept in the
/// .dips9 file, and its text cells read by a script.
/// </summary>
[Collection("Workspace")]
public class JobPoleGridTests
{
    /// <summary>A persistence of 10 m reads 32.81 ft in Export Processed Pole Data once the units are Imperial.</summary>
    [Fact]
    public void LengthsFollowTheUnitsChosen()
    {
        string file = Path.Combine(Path.GetTempPath(), $"JobPoleGrid-{Guid.NewGuid():N}.csv");
        WithWorkspace(file, (ws, project, launcher) =>
        {
            launcher.OnShow = vm =>
            {
                var set = ((OrientationDataDialogVM)vm).SelectedDataSet!;
                var row = set.BuildNewDiscontinuotyVM();
                row.Orient1 = 30; row.Orient2 = 120; row.Persistance = 10;
                set.DiscontinutiyDatas.Add(row);
                vm.OkayAction();
            };
            ws.projectCommands!.OrientationDataCommand.Execute(null);
            Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles().Count() == 1);
            ws.unitSelectorVM.imperialUnits = true;

            launcher.OnShow = vm => vm.OkayAction();
            ws.projectCommands.ExportProcessedDataCommand.Execute(null);
            Assert.Empty(launcher.Errors);
            var lines = File.ReadAllLines(file).Select(l => l.Split(',')).ToList();
            int column = Array.FindIndex(lines[0], h => h.StartsWith("Persistence"));
            Assert.Equal(("Persistence (ft)", 32.81), (lines[0][column], Math.Round(double.Parse(lines[1][column], System.Globalization.CultureInfo.InvariantCulture), 2)));
        });
    }

    /// <summary>A filter applied to the pole grid is applied again when the saved project is opened.</summary>
    [Fact]
    public void TheGridsFilterIsKeptInTheProjectFile()
    {
        string file = Path.Combine(Path.GetTempPath(), $"JobPoleGrid-{Guid.NewGuid():N}.dips9");
        WithWorkspace(file, (ws, project, launcher) =>
        {
            var filter = ProtoReference<DataFilter>.Create(new DataFilter { Name = "Steep", FilterString = "[Dip] > 60" });
            project.dataFilterManager.DataFilters.Append(filter).Do();
            project.PoleDataGridViewActiveFilter.SetState(filter).Do();
            ws.fileCommands!.SaveFileAsCommand.Execute(null);
            Assert.Empty(launcher.Errors);
            WeakReferenceMessenger.Default.UnregisterAll(ws); // the opened project's workspace answers the requests now
            WeakReferenceMessenger.Default.UnregisterAll(launcher);

            var (fresh, opened, errors) = JobProjectFileTests.Open(file);
            Assert.Empty(errors);
            Assert.Equal("[Dip] > 60", opened.PoleDataGridProcessedDataVM.AppliedFilter?.Value().FilterString);
            WeakReferenceMessenger.Default.UnregisterAll(fresh);
        });
    }

    /// <summary>
    /// Editing the string of the grid's filter in the filter dialog tells the grid's view model,
    /// whose rows then are those the new string passes, and whose highlight rule in highlight mode
    /// is the new string; the edit of another filter leaves the grid alone. Cleared, the grid has no
    /// highlight rule and reads not filtered.
    /// </summary>
    [Fact]
    public void AnEditedFilterStringChangesTheGridsRows()
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true, Answer = true };
        // Poles (trend, plunge) of dips 70, 80 and 40.
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, (10, 20), (100, 10), (200, 50));
        try
        {
            var data = project.PoleDataGridProcessedDataVM;
            data.UseFormattingRulesInsteadOfFilter = true;
            var steep = ProtoReference<DataFilter>.Create(new DataFilter { Name = "Steep", FilterString = "[Dip] > 60" });
            project.dataFilterManager.DataFilters.Append(steep).Do();
            project.dataFilterManager.DataFilters.Append(ProtoReference<DataFilter>.Create(new DataFilter { Name = "Any", FilterString = "[Dip] > 0" })).Do();
            project.PoleDataGridViewActiveFilter.SetState(steep).Do();
            Computed(() => data.GetDataFiltered().Count == 2);
            var told = new List<string?>();
            data.PropertyChanged += (_, e) => told.Add(e.PropertyName);

            ws.projectCommands!.FilterOptionsCommand.Execute(null);
            var dialog = Assert.IsType<FilteringUCVM>(Assert.Single(launcher.Shown));
            dialog.FilterString = "[Dip] > 75";
            dialog.SelectedDataFilter = dialog.dataFilters[1];
            dialog.FilterString = "[Dip] > 5";
            dialog.OkayAction();

            Assert.Contains(nameof(ProcessedDataVM.AppliedFilterStringForGrid), told);
            Assert.Single(data.GetDataFiltered());
            Assert.Equal("[Dip] > 75", Assert.Single(data.FormattingRules).FilterString);

            // Cleared, the grid reads not filtered when it is told.
            var filteredWhenTold = new List<bool>();
            data.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(ProcessedDataVM.IsFiltered)) filteredWhenTold.Add(data.IsFiltered); };
            project.PoleDataGridViewActiveFilter.SetState(null).Do();
            Assert.Empty(data.FormattingRules);
            Assert.False(Assert.Single(filteredWhenTold));
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }

    /// <summary>A script asking for the Set column gets an empty text for a pole outside every set.</summary>
    [Fact]
    public async Task AScriptReadsTheSetColumnOfAPoleOutsideEverySet()
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true, Answer = true };
        Project? project = null;
        await JobWorkspace.Scripted(recipient, launcher, () => { var (ws, p) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, (120, 40), (300, 20)); project = p; return ws; }, async ws =>
        {
            project!.entityManager.Sets.Append(ProtoReference<SetEntityInfo>.Create(new SetEntityInfo
            {
                ID = "A",
                SetWindowEntityInfo = new SetWindowEntityInfo
                {
                    SetWindowType = eSetWindowType.Circular, StatisticsSettings = new SetStatisticsSettings(),
                    CircularSetWindow = new DipsAPI.CircularWindow { ID = "A", Center = JobSetsTests.TP(120, 40), ConeAngle = DipsAPI.CoreTypes.AngleData.FromDegrees(10) },
                },
            })).Do();
            JobWorkspace.UiThread.Wait(() => project.PoleDataGridProcessedDataVM.GetAllPoles()?.Count(p => p.Set is not null) == 1);
            ws.ScriptingStatus.RunCommand.Execute(null);
            using var channel = GrpcChannel.ForAddress($"http://127.0.0.1:{ws.ScriptingStatus.BoundPort}");
            var cells = await channel.CreateGrpcService<IProcessedDataManager>().TextRequest(new() { This = ProtoReference<ProjStub>.Create(new ProjStub()), Input1 = ColumnDataDescriptors.Set });
            Assert.Equal(["A", ""], cells);
        });
    }
}
