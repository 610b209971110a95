using System.IO;
using AppAPI;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsProject;
using DipsProject.ViewModels;
using LORRAVIA.Charting;
using LORRAVIA.CommonCode;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// The charts, each opened through its ribbon command on a traverse with a numeric
/// (Aperture) and a text (Infill) column; the chart view has its view model compute the series
/// when it shows it, which the tests do in its place.
/// </summary>
[Collection("Workspace")]
public class JobChartsTests
{
    // Dip, dip direction, distance along the traverse (m), aperture, infill.
    private static readonly (double dip, double dipDir, double distance, double aperture, string infill)[] Rows =
    [
        (80, 0, 1, 1, "clay"), (82, 5, 2, 2, "clay"), (78, 355, 3, 2, "sand"),
        (85, 2, 5, 3, "sand"), (80, 358, 8, 3, "sand"), (81, 1, 10, 3, "none"),
    ];

    /// <summary>A horizontal traverse trending north: the planes striking east-west cross it nearly at right angles.</summary>
    private static OrientationDataSet Traverse(Project project, eOrientationDataType type)
    {
        var ds = project.DefaultDataFactory.GetDefault<OrientationDataSet>();
        ds.Name = type.ToString();
        ds.OrientationDataType = type;
        ds.OrientationConvention = eOrientationConvention.TrendPlungeOrientation;
        ds.Orient1 = AngleData.FromDegrees(0);
        ds.Orient2 = AngleData.FromDegrees(0);
        ds.DiscontinuityOrientationConvention = eOrientationConvention.DipDipDirectionOrientation;
        ds.DiscontinuityExtraColumns = new CustomColumnCollection();
        ds.DiscontinuityExtraColumns.CustomColumns.Add(new FullDataFormat { Descriptor = new(new("Aperture"), eDataType.UnitlessNumeric), Format = new DataFormatter() });
        ds.DiscontinuityExtraColumns.CustomColumns.Add(new FullDataFormat { Descriptor = new(new("Infill"), eDataType.Text), Format = new DataFormatter() });
        ds.DiscontinuityList = Rows.Select(r => new DiscontinuityData
        {
            Orientation1 = AngleData.FromDegrees(r.dip),
            Orientation2 = AngleData.FromDegrees(r.dipDir),
            Quantity = 1,
            Distance = r.distance,
            ExtraData = new CustomRowRawData { RawData = { [0] = r.aperture.ToString(System.Globalization.CultureInfo.InvariantCulture), [1] = r.infill } },
        }).ToList();
        return ds;
    }

    /// <summary>A workspace whose project holds the traverse, its poles computed.</summary>
    private static void WithTraverse(eOrientationDataType type, Action<DipsWorkspaceContext.DipsWorkspace, Project, JobWorkspace.Launcher> test) =>
        JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobCharts-{Guid.NewGuid():N}"), (ws, project, launcher) =>
        {
            project.entityManager.OrientationDataSets.Append(ProtoReference<OrientationDataSet>.Create(Traverse(project, type))).Do();
            JobOrientationDataTests.Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles()?.Count() == Rows.Length);
            test(ws, project, launcher);
        });

    /// <summary>Runs the ribbon command and computes the chart view model it opened.</summary>
    private static DipsChartViewModel Open(DipsWorkspaceContext.DipsWorkspace ws, JobWorkspace.Launcher launcher, System.Windows.Input.ICommand command)
    {
        Assert.True(command.CanExecute(null));
        command.Execute(null);
        Assert.Empty(launcher.Errors);
        var chart = Assert.IsAssignableFrom<DipsChartViewModel>(ws.ActiveDocumentView!.ContentViewModel);
        chart.RecomputeData();
        return chart;
    }

    private static IColumnVM Column(IEnumerable<IColumnVM> columns, string header) => columns.First(c => c.HeaderNoUnit == header);

    private static List<(object X, double Y)> Points(DipsChartViewModel chart) =>
        Assert.Single(chart.chartViewModel.seriesDataSource).dataSource!.Cast<IHaveArgumentValue>().Select(p => (p.GetArgument(), Convert.ToDouble(p.GetValue()))).ToList();

    [Theory]
    [InlineData("Histogram", "1.3333333333333333=1", "2=2", "2.6666666666666665=3")]
    [InlineData("Cumulative")]
    [InlineData("Scatter")]
    [InlineData("Qualitative", "clay=2", "sand=3", "none=1", "OTHER=0")]
    [InlineData("Quantitative", "1 to 1.67=1", "1.67 to 2.33=2", "2.33 to 3=3")]
    public void AChartOfAColumnHoldsItsValues(string kind, params string[] expected)
    {
        WithTraverse(eOrientationDataType.LinearBoreholeTeleviewer, (ws, project, launcher) =>
        {
            launcher.OnShow = vm =>
            {
                switch (vm)
                {
                    case HistogramPlotDialogVM h:
                        h.HistogramPlotVM.SelectedColumn = Column(h.HistogramPlotVM.Columns, "Aperture");
                        h.HistogramPlotVM.NumBins = 3;
                        h.HistogramPlotVM.ShowRelativeFrequency = false;
                        break;
                    case CumulativePlotDialogVM c:
                        c.CumulativePlotVM.SelectedColumn = Column(c.CumulativePlotVM.Columns, "Aperture");
                        break;
                    case ScatterPlotDialogVM s:
                        s.SelectedColumnX = Column(s.Columns, "Distance");
                        s.SelectedColumnY = Column(s.Columns, "Aperture");
                        break;
                    case QualitativeQuantitativeAnalysisChartDialogVM q:
                        q.QualQuantVM.SelectedColumn = Column(q.QualQuantVM.Columns, kind == "Qualitative" ? "Infill" : "Aperture");
                        q.QualQuantVM.IsQuantitativeSelected = kind == "Quantitative";
                        q.QualQuantVM.NumBins = 3;
                        break;
                }
                vm.OkayAction();
            };
            var commands = ws.projectCommands!;
            var points = Points(Open(ws, launcher, kind switch
            {
                "Histogram" => commands.Statistics_HistogramCommand,
                "Cumulative" => commands.Statistics_CumulativeCommand,
                "Scatter" => commands.Statistics_ScatterCommand,
                _ => commands.ChartQualitativeQuantitativeCommand,
            }));
            if (kind == "Scatter")
                Assert.Equal(Rows.Select(r => ((object)r.distance, r.aperture)), points);
            else if (kind == "Cumulative") // 30 bins from 1 to 3, each point at its bin's upper end
                Assert.Equal(new[] { 1 / 6.0, 1 / 6.0, 0.5, 1 }, new[] { points[0].Y, points[14].Y, points[15].Y, points[^1].Y });
            else
                Assert.Equal(expected, points.Take(expected.Length).Select(p => $"{p.X}={p.Y}"));
        });
    }

    /// <summary>A logarithmic quantitative chart of a column with no positive value (every joint of the horizontal traverse lies at elevation 0) shows no plot data.</summary>
    [Fact]
    public void ALogarithmicChartOfAColumnWithNoPositiveValueHasNoPlotData()
    {
        WithTraverse(eOrientationDataType.LinearBoreholeTeleviewer, (ws, project, launcher) =>
        {
            launcher.OnShow = vm =>
            {
                var q = Assert.IsType<QualitativeQuantitativeAnalysisChartDialogVM>(vm);
                q.QualQuantVM.SelectedColumn = Column(q.QualQuantVM.Columns, "Z (Elev.)");
                q.QualQuantVM.IsQuantitativeSelected = true;
                q.QualQuantVM.IsLogarithmicSelected = true;
                vm.OkayAction();
            };
            var chart = Open(ws, launcher, ws.projectCommands!.ChartQualitativeQuantitativeCommand);
            Assert.Empty(chart.chartViewModel.seriesDataSource);
            Assert.EndsWith("No plot data", chart.chartOptions.ChartFooter);
        });
    }

    /// <summary>
    /// A histogram's distribution filter, once applied, is still applied after its Filter
    /// Distributions dialog is opened again and closed with OK.
    /// </summary>
    [Fact]
    public void FilterDistributionsKeepsTheFilterApplied()
    {
        WithTraverse(eOrientationDataType.LinearBoreholeTeleviewer, (ws, project, launcher) =>
        {
            bool apply = false;
            launcher.OnShow = vm =>
            {
                if (vm is HistogramPlotDialogVM h)
                    h.HistogramPlotVM.SelectedColumn = Column(h.HistogramPlotVM.Columns, "Aperture");
                if (vm is FilterDistributionsDialogVM f && apply)
                    f.ApplyFilter = true;
                vm.OkayAction();
            };
            var histogram = Assert.IsType<DipsHistogramChartUCViewModel>(Open(ws, launcher, ws.projectCommands!.Statistics_HistogramCommand));
            apply = true;
            histogram.ShowFilterDistributionsDialog();
            Assert.True(histogram.Settings.CustomOptions.ApplyDistributionFilter);
            apply = false;
            histogram.ShowFilterDistributionsDialog();
            Assert.True(histogram.Settings.CustomOptions.ApplyDistributionFilter);
        });
    }

    /// <summary>
    /// Frequency and RQD in 5 m intervals from the first joint (1 m), RQD with a 1.5 m cutoff; the
    /// spacing of a set holding every joint: true spacing along the borehole (the apparent spacing
    /// times the cosine of the angle between the hole and the mean pole, which plunges about 9°
    /// towards 180), apparent spacing along the scanline.
    /// </summary>
    [Theory]
    [InlineData(eOrientationDataType.LinearBoreholeTeleviewer, eSpacingOption.TrueSpacing)]
    [InlineData(eOrientationDataType.LinearScanline, eSpacingOption.ApparentSpacing)]
    public void FrequencyRqdAndSpacingAlongATraverse(eOrientationDataType type, eSpacingOption spacing)
    {
        WithTraverse(type, (ws, project, launcher) =>
        {
            project.entityManager.Sets.Append(ProtoReference<SetEntityInfo>.Create(new SetEntityInfo
            {
                ID = "All",
                SetWindowEntityInfo = new SetWindowEntityInfo
                {
                    SetWindowType = eSetWindowType.Circular,
                    CircularSetWindow = new DipsAPI.CircularWindow { ID = "All", Center = JobSetsTests.TP(180, 10), ConeAngle = AngleData.FromDegrees(20) },
                    StatisticsSettings = new SetStatisticsSettings(),
                },
            })).Do();
            JobOrientationDataTests.Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles()?.Count(p => p.Set is not null) == Rows.Length);
            launcher.OnShow = vm =>
            {
                var (traverses, interval) = vm switch
                {
                    JointFrequencyAnalysisDialogVM f => (f.JointFrequencyAnalysisVM.TraverseChecklistVM, f.JointFrequencyAnalysisVM.IntervalVM),
                    RQDAnalysisDialogVM r => (r.RQDAnalysisVM.TraverseChecklistVM, r.RQDAnalysisVM.IntervalVM),
                    JointSpacingAnalysisDialogVM j => (j.JointSpacingAnalysisVM.TraverseChecklistVM, null),
                    _ => throw new InvalidOperationException(vm.GetType().Name),
                };
                foreach (var t in traverses.TraverseChecklist) t.IsChecked = true;
                if (interval is not null) interval.Value = 5;
                if (vm is RQDAnalysisDialogVM rqd) rqd.RQDAnalysisVM.CutoffLengthVM.Value = 1.5;
                if (vm is JointSpacingAnalysisDialogVM js) js.JointSpacingAnalysisVM.SelectedSpacingOption = JointSpacingAnalysisVM.SpacingOptionsVM.FromEnumValue(spacing);
                vm.OkayAction();
            };
            var commands = ws.projectCommands!;
            Assert.Equal(new[] { ((object)6.0, 0.8), (11.0, 0.4) }, Points(Open(ws, launcher, commands.Jointing_FrequencyCommand)));
            Assert.Equal(new[] { ((object)6.0, 40.0) }, Points(Open(ws, launcher, commands.Jointing_RQDCommand)));

            var spacings = Assert.IsType<DipsJointSpacingChartUCViewModel>(Open(ws, launcher, commands.Jointing_SpacingCommand));
            double scale = spacing == eSpacingOption.TrueSpacing ? Math.Cos(9 * Math.PI / 180) : 1;
            JobOrientationDataTests.Computed(() => spacings.CachedStatisticsResults.Any()); // the set's mean plane comes back from the background compute
            var stats = Assert.Single(spacings.CachedStatisticsResults);
            Assert.Equal(new[] { 1 * scale, 1.8 * scale, 3 * scale }.Select(v => Math.Round(v, 2)), new[] { stats.min, stats.average, stats.max }.Select(v => Math.Round(v, 2)));
            Assert.Equal(5, stats.number);
            Assert.Equal(5, Points(spacings).Sum(p => p.Y));
        });
    }

    /// <summary>
    /// The best-fit curve over a frequency histogram covers the area of its bars, each value
    /// counted by its quantity: three values of quantity 2 give bars of 2 and 4.
    /// </summary>
    [Fact]
    public void TheFittedCurveOfAFrequencyHistogramCoversItsBars()
    {
        (double, double)[] values = [(1, 2), (2, 2), (3, 2)];
        var histogram = new DipsData.StatisticalAnalysis.HistogramPlot(values, 2);
        var curve = histogram.GetProbabilityDensityFunctionYFromX(DipsData.StatisticalAnalysis.UniformDistribution.Fit(values)!, false);
        Assert.Equal(histogram.GetHistogramArea(histogram.GetHistogramXYData(false)), curve(2) * 2, 9);
    }
}
