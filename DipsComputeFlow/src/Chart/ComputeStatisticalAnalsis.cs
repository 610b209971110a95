
/*
 * Turns input tuples into plot objects: histogram data goes to HistogramPlot with bin settings,
 * and scatter data goes straight to ScatterPlot.
 */
using DipsData.StatisticalAnalysis;

namespace DipsComputeFlow.Chart;

public static class ComputeStatisticalAnalysis
{
    #region compute
    public static HistogramPlot ComputeHistogramResults(
        IEnumerable<(double strike, double dip)> inputList,
        HistogramPlotSettings settings
        )
    {
        // Min and Max are passed only when CustomRange is set; otherwise only NumBins reaches the
        // HistogramPlot constructor.
        if (!settings.CustomRange)
        {
            return new HistogramPlot(inputList, settings.NumBins);
        }
        else
        {
            return new HistogramPlot(inputList, settings.NumBins, settings.Min, settings.Max);
        }
    }

    public static ScatterPlot ComputeScatterResults(
        IEnumerable<(double biasAngle, double x, double y)> inputList)
    {
        return new(inputList);
    }
    #endregion
}

public readonly struct HistogramPlotSettings
    {
        public readonly bool CustomRange;
        public readonly double Min;
        public readonly double Max;
        public readonly int NumBins;

        /// <summary>
        /// customRange defaults to false, so callers must pass true for Min and Max to take effect.
        /// </summary>
        public HistogramPlotSettings(double min, double max, int numBins, bool customRange = false)
        {
            CustomRange = customRange;
            Min = min;
            Max = max;
            NumBins = numBins;
        }
    }
