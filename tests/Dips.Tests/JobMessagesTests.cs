using System.IO;
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsProject;
using DipsProject.ViewModels;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// The messages the commands send and the start answers: Chart in Excel writes the chart's data
/// to a spreadsheet file (the handler then opens it with the system's program, which the test
/// leaves out).
/// </summary>
[Collection("Workspace")]
public class JobMessagesTests
{
    [Fact]
    public void ChartInExcelWritesTheChartsDataToASpreadsheetFile()
    {
        JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobMessages-{Guid.NewGuid():N}"), (ws, project, launcher) =>
        {
            // Poles plunging 40, 25, 25 and 10 degrees: planes dipping 50, 65, 65 and 80.
            var traverse = project.DefaultDataFactory.GetDefault<OrientationDataSet>();
            traverse.OrientationConvention = eOrientationConvention.TrendPlungeOrientation;
            traverse.DiscontinuityOrientationConvention = eOrientationConvention.TrendPlungeOrientation;
            traverse.DiscontinuityList = new[] { 40.0, 25, 25, 10 }.Select(p => new DiscontinuityData { Orientation1 = AngleData.FromDegrees(0), Orientation2 = AngleData.FromDegrees(p), Quantity = 1 }).ToList();
            project.entityManager.OrientationDataSets.Append(ProtoReference<OrientationDataSet>.Create(traverse)).Do();
            JobOrientationDataTests.Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles()?.Count() == 4);
            launcher.OnShow = vm =>
            {
                var histogram = Assert.IsType<HistogramPlotDialogVM>(vm).HistogramPlotVM;
                histogram.SelectedColumn = histogram.Columns.First(c => c.HeaderNoUnit == "Dip");
                histogram.NumBins = 3;
                histogram.ShowRelativeFrequency = false;
                vm.OkayAction();
            };
            ws.projectCommands!.Statistics_HistogramCommand.Execute(null);
            var chart = Assert.IsAssignableFrom<DipsChartViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            chart.RecomputeData();
            Assert.True(ws.chartCommands!.ChartInExcelCommand.CanExecute(null));
            Assert.True(WeakReferenceMessenger.Default.IsRegistered<ExportChartToExcelMessage>(launcher));

            // What the command's handler writes before it opens the file: three bins of 10 degrees.
            string file = DipsApp.ChartData.WriteCsv(chart.chartViewModel);
            try
            {
                Assert.StartsWith("Histogram Chart of Dip", Path.GetFileName(file));
                Assert.Equal(new[] { "Series 1", "55,1", "65,2", "75,1" }, File.ReadAllLines(file));
            }
            finally
            {
                File.Delete(file);
            }
        });
    }
}
