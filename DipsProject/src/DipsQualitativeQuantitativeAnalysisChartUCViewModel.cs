/*
 * Builds a single-series chart from one selected data column: either a total per distinct text
 * value (qualitative) or a total per numeric range (quantitative). Two shared settable states feed
 * it, the analysis settings and the chart kind. A change to either one calls RecomputeData, which
 * clears the chart, sets titles and footer, gathers values under a progress marquee and fills one
 * ChartSeries. ChangeChartData edits a deep copy of the settings in a dialog and, if the dialog is
 * accepted, sets both states in one combined action. Dispose detaches the handlers that the
 * constructor attached to both states.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using LORRAVIA.CommonCode;
using CommunityToolkit.Mvvm.Messaging;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsComputeFlow.Chart;
using DipsProject.ViewModels;
using ProtoBuf;
using LORRAVIA.Charting;
using XYSeriesOptions = LORRAVIA.Charting.XYSeriesOptions;

namespace DipsProject
{

    public class DipsQualitativeQuantitativeAnalysisChartUCViewModel : DipsChartViewModel, IAppliesWeighting
    {
        private readonly SettableState<QualitativeQuantitativeAnalysisSettings> settings;
        private readonly SettableState<eQualitativeQuantitativeChartType> chartType;

        /// <summary>
        /// Bar width given to the shared series options whenever either branch produces data.
        /// </summary>
        const double barScale = 0.8;
        /// <summary>
        /// The base chart kind is picked once here from the current chart type; a later chart type
        /// change only reaches this class through OnChartTypeChanged, which calls RecomputeData.
        /// </summary>
        public DipsQualitativeQuantitativeAnalysisChartUCViewModel(IProvideProcessedDipsData dataProvider, SettableState<QualitativeQuantitativeAnalysisSettings> settings, SettableState<eQualitativeQuantitativeChartType> chartType) : base(dataProvider, toChartType(chartType.Value))
        {
            this.settings = settings;
            this.settings.ValueChanged += OnSettingsChanged;
            this.chartType = chartType;
            this.chartType.ValueChanged += OnChartTypeChanged;
            // One options object is kept for the life of the view model and is re-added after
            // every clearSeriesOptions in RecomputeData.
            seriesOptionsVM = new BarSeriesOptionsViewModel(new XYSeriesOptions())
            {
                Color = Color.Blue,
                SeriesName = $"Series 1"
            };
        }

        void OnSettingsChanged(QualitativeQuantitativeAnalysisSettings x)
        {
            RecomputeData();
            // Sent after the recompute, carrying the new weighting flag and this view model as
            // sender.
            WeakReferenceMessenger.Default.Send(new IsWeightedChangedMessage(x.IsWeighted, this));

        }

        void OnChartTypeChanged(eQualitativeQuantitativeChartType x)
        {
            RecomputeData();
        }

        public override void Dispose()
        {
            settings.ValueChanged -= OnSettingsChanged;
            chartType.ValueChanged -= OnChartTypeChanged;
            base.Dispose();
        }

        /// <summary>
        /// Line and Bar both map to XY and Pie maps to Simple; any other value throws.
        /// </summary>
        static eChartType toChartType(eQualitativeQuantitativeChartType chartType)
        {
            switch (chartType)
            {
                case eQualitativeQuantitativeChartType.Line:
                    return eChartType.XY;
                case eQualitativeQuantitativeChartType.Bar:
                    return eChartType.XY;
                case eQualitativeQuantitativeChartType.Pie:
                    return eChartType.Simple;
                default:
                    throw new NotImplementedException("Unknown chart type.");
            }
        }

        public bool ApplyWeighting
        {
            get => settings.Value.IsWeighted;
            // Writes the flag into the current settings value and pushes it back through SetState
            // as an action named "Weighted".
            set
            {
                var settingsNew = settings.Value;
                settingsNew.IsWeighted = value;
                settings.SetState(settingsNew).Rename("Weighted").Do();
            }
        }

        public override void ChangeChartData()
        {
            var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

            // The dialog gets a protobuf deep copy, so edits made there do not touch the live
            // settings unless the dialog is accepted.
            var dialogregion = new QualitativeQuantitativeAnalysisChartDialogVM(Serializer.DeepClone(settings.Value), chartType.Value, dataProvider, dataProvider.GetAllPoles());
            dialogLauncher.ShowDialog(dialogregion, true, false);

            if (dialogregion.DialogResult)
            {
                QualitativeQuantitativeAnalysisSettings newSettings = dialogregion.QualQuantVM.GetModel();
                // Both states are set in one appended action, so the new settings and the new
                // chart type are applied together.
                settings.SetState(newSettings)
                    .Append(chartType.SetState(dialogregion.SelectedChartType.enumValue))
                    .Do();
            }
        }

        /// <summary>
        /// Unknown values fall back to SideBySideBar here, whereas toChartType throws for them.
        /// </summary>
        static SeriesType toSeriesType(eQualitativeQuantitativeChartType chartType)
        {
            if (chartType == eQualitativeQuantitativeChartType.Line)
            {
                return SeriesType.ScatterLine;
            }
            else if (chartType == eQualitativeQuantitativeChartType.Bar)
            {
                return SeriesType.SideBySideBar;
            }
            else if (chartType == eQualitativeQuantitativeChartType.Pie)
            {
                return SeriesType.Pie;
            }
            else
            {
                return SeriesType.SideBySideBar;
            }
        }

        private BarSeriesOptionsViewModel seriesOptionsVM { get; }

        public override void RecomputeData()
        {
            // Each recompute starts from an empty series list, no series options and a blank
            // footer, so nothing from the previous run remains.
            chartViewModel.seriesDataSource.Clear();
            chartOptions.clearSeriesOptions();
            chartOptions.ChartFooterVisible = true;
            chartOptions.ChartFooter = string.Empty;
            // With no column selected, only the footer note is applied and the chart stays empty.
            if (settings.Value.SelectedColumn is null)
            {
                AddFooterNoteIfNoData();
                return;
            }

            var col = dataProvider.GetColumnFromDescriptor(settings.Value.SelectedColumn.Value);
            // For example, a Quantitative analysis of a column headed "Spacing" gives
            // "Quantitative Chart of Spacing"; if the column lookup returns null, the header part
            // is blank.
            chartOptions.ChartTitle = $"{(settings.Value.AnalysisType == eAnalysisType.Qualitative ? "Qualitative" : "Quantitative")} Chart of {col?.Header}";

            var xLabel = col?.Header ?? string.Empty;
            var yLabel = "Quantity";
            if (chartOptions is XYChartOptionsViewModel options)
            {
                options.XTitle = xLabel;
                options.YTitle = yLabel;
            }

            // The footer is only set when the provider supports filters and a filter is applied;
            // otherwise it stays empty.
            if (dataProvider is IRaiseFilterChanged dataProviderFilter && dataProviderFilter.AppliedFilter != null)
            {
                chartOptions.ChartFooter = $"Current filter applied to data: {dataProviderFilter.AppliedFilter.Value().FilterString}";
            }

            var weighted = settings.Value.IsWeighted;

            var chartSeries = new ChartSeries(toSeriesType(chartType.Value), seriesOptionsVM)
            {
                CrosshairLabelPattern = GetCrosshairLabelPattern(xLabel, yLabel)
            };
            if (settings.Value.AnalysisType == eAnalysisType.Qualitative) // Qualitative
            {
                var inputList = new List<(string value, double quantity)>();

                var stringifyingColumn = new StringIfyingColumnVM(col);

                RunWithMarqueeProgress("Processing qualitative data...", () =>
                {
                    // inputList is replaced through the out parameter inside the lambda, so it is
                    // read only after RunWithMarqueeProgress returns.
                    ChartData.CreateList(weighted, dataProvider, stringifyingColumn, out inputList);
                });

                if (inputList?.Count > 0)
                {
                    // Only the values listed in AllocatedItems get their own bar.
                    var allocatedItemsSet = new HashSet<string>(settings.Value.AllocatedItems);

                    var allItems = inputList.Select(x => x.value).Distinct().ToList();
                    var computedData = ComputeQualitativeQuantitativeAnalysis
                        .ComputeQualitativeAnalysisResultsGeneric(inputList, allItems)
                        .ToList();
                    var topData = new List<(string key, double quantity)>(allocatedItemsSet.Count);
                    var otherValue = 0d;
                    // Allocated values keep their own entries and all other totals are summed into
                    // one entry. For example, totals A=5, B=3, C=2 with allocated {A} give A=5 and
                    // OTHER=5.
                    foreach (var x in computedData)
                    {
                        if (allocatedItemsSet.Contains(x.Item1))
                        {
                            topData.Add(x);
                        }
                        else
                        {
                            otherValue += x.Item2;
                        }
                    }
                    // OTHER is always appended, even when its total is zero.
                    topData.Add(("OTHER", otherValue));
                    // OrderBy is stable, so every entry keeps its order except "[No Value]", which
                    // moves after all the others, including OTHER.
                    var data = topData.OrderBy(x => x.key == "[No Value]" ? 1 : 0).Select(x => new ChartData(x.key, x.quantity)).ToList<object>();
                    chartSeries.SetData("Argument", "Value", data);

                    seriesOptionsVM.barWidth = barScale;
                    if (chartOptions is XYChartOptionsViewModel op1)
                    {
                        // The margin shrinks as the bar count grows; for example, 4 bars give 50 /
                        // 4 = 12.5.
                        op1.SideMargins = 50d / topData.Count;
                    }
                }
            }
            else // Quantitative
            {
                var inputList = new List<(Maybe<double> value, double quantity)>();
                // If the column cannot be converted to numbers, the method returns here, before
                // any series is added.
                var numericCol = NumericColumnVM.TryConvertToNumericColumnVM(col);
                if (numericCol is null)
                {
                    return;
                }

                RunWithMarqueeProgress("Processing quantitative data...", () =>
                {
                    ChartDoubleData.CreateList(weighted, dataProvider, numericCol, out inputList);
                });

                if (inputList?.Count > 0)
                {
                    var isLogarithmic = settings.Value.Logarithmic;
                    if (isLogarithmic)
                    {
                        // On a log scale, entries with no value are kept and only non-positive
                        // numbers are dropped.
                        inputList = inputList
                            .Where(x => !x.value.HasValue || (x.value.HasValue && x.value.Value > 0))
                            .ToList();
                        // Reached only when every entry was a non-positive number.
                        if (inputList.Count == 0)
                        {
                            AddFooterNoteIfNoData();
                            return;
                        }
                    }
                    // Missing values are mapped to MaxValue and MinValue here, so they never set
                    // the minimum or the maximum. If every entry is missing, min stays
                    // double.MaxValue and max stays double.MinValue.
                    var min = inputList.Min(x => x.value.HasValue ? x.value.Value : double.MaxValue);
                    var max = inputList.Max(x => x.value.HasValue ? x.value.Value : double.MinValue);

                    var minValue = 0d;
                    double maxValue;

                    // A custom range replaces the data's own min and max only when
                    // ApplyCustomRange is true; a null CustomRange counts as false.
                    if (settings.Value.CustomRange?.ApplyCustomRange ?? false)
                    {
                        if (isLogarithmic)
                        {
                            // On a log scale the custom bounds are treated as powers of ten; for
                            // example, Min = -1 and Max = 2 give a range from 0.1 to 100.
                            minValue = Math.Pow(10, settings.Value.CustomRange.Min);
                            maxValue = Math.Pow(10, settings.Value.CustomRange.Max);
                        }
                        else
                        {
                            minValue = settings.Value.CustomRange.Min;
                            maxValue = settings.Value.CustomRange.Max;
                        }
                    }
                    else
                    {
                        minValue = min;
                        maxValue = max;
                    }

                    var quantitativeAnalysisSettings = new QuantitativeAnalysisSettings(minValue, maxValue, settings.Value.NumBins,isLogarithmic);
                    // Each range is labelled with both ends rounded to two places; for example,
                    // (0.333, 1.667) becomes "0.33 to 1.67". The missing-value bucket is labelled
                    // "No Value", unlike the "[No Value]" key matched in the qualitative branch.
                    var data = ComputeQualitativeQuantitativeAnalysis.ComputeQuantitativeAnalysisResultsWithRanges(inputList, quantitativeAnalysisSettings)
                        .ToList()
                        .Select(x => x.Item1.HasValue ? new ChartData($"{Math.Round(x.Item1.Value.Item1, 2)} to {Math.Round(x.Item1.Value.Item2, 2)}", x.Item2) : new ChartData("No Value", x.Item2))
                        .ToList<object>();
                    seriesOptionsVM.barWidth = barScale;
                    if (chartOptions is XYChartOptionsViewModel op2)
                    {
                        // Unlike the qualitative branch, the margin here divides by the configured
                        // bin count, not by the number of entries returned.
                        op2.SideMargins = 50d / quantitativeAnalysisSettings.NumBins;
                    }
                    chartSeries.SetData("Argument", "Value", data);
                }
            }
            // Both branches reach this point even when their input list was empty; the series and
            // its options are added before AddFooterNoteIfNoData runs.
            chartViewModel.seriesDataSource.Add(chartSeries);
            chartOptions.addSeriesOptions(seriesOptionsVM);
            AddFooterNoteIfNoData();
        }
        /// <summary>
        /// Returns the current settings value directly, not a copy.
        /// </summary>
        public QualitativeQuantitativeAnalysisSettings Settings => settings.Value;

    }

}
