using System.Collections.Generic;
using LORRAVIA.Charting;
using Xunit;

namespace Dips.Tests;

public class ChartingTests
{
    // The chart properties pane edits a chart's options through IChartOptions and the chart view
    // binds to the same view model: an edit must land in the stored options and be announced.
    [Fact]
    public void Options_edits_reach_the_axes_and_are_announced()
    {
        var model = new XYChartOptions();
        var options = new XYChartOptionsViewModel(model);
        var changed = new List<string?>();
        options.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        IChartOptions pane = options;
        pane.ChartTitle = "Histogram";
        options.XTitle = "Spacing (m)";
        options.MinX = 0;
        options.MaxY = 100;
        options.MaxY = 100;

        Assert.Equal("Histogram", model.ChartTitle);
        Assert.Equal("Spacing (m)", options.XAxisVM.axisOptions.Title);
        Assert.Equal(0, model.XAxis.Min);
        Assert.Null(model.XAxis.Max);
        Assert.Equal(100, model.YAxis.Max);
        // Setting an unchanged value announces nothing.
        Assert.Equal(new[] { "ChartTitle", "XTitle", "MinX", "MaxY" }, changed);
    }
}
