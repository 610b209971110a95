/*
 * Holds three chart view models, each with its own options, for processed dip data and exposes the
 * one matching the current chart type through chartViewModel and chartOptions. Data updates from
 * the provider are coalesced and posted to a synchronization context, where the subclass's
 * RecomputeData rebuilds the series; ChangeChartData is the subclass hook for editing chart
 * settings. Image capture reads from whichever chart is current, and static and protected helpers
 * supply crosshair label patterns, a no-data footer and an optional progress dialog for large pole
 * sets. Dispose detaches from the provider's update event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsComputeFlow.Chart;
using DipsProject.ViewModels;
using DipsStereonet;
using Microsoft.Win32;
using LORRAVIA;
using LORRAVIA.Charting;
using LORRAVIA.CommonCode;
using ChartOptions = LORRAVIA.Charting.ChartOptions;
using XYChartOptions = LORRAVIA.Charting.XYChartOptions;
using DipsData.BearingData;
using DipsData.StatisticalAnalysis;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DipsProject
{
    public abstract class DipsChartViewModel : ObservableObject, ISupportsImageCapture, IOffscreenCaptureAware, IDisposable
    {
        #region Constructor
        /// <summary>
        /// Radar and Polar share the circular chart view model and its options; only XY and Simple
        /// have their own.
        /// </summary>
        public enum eChartType
        {
            XY,
            Simple,
            Radar,
            Polar
        }

        protected readonly XYChartOptionsViewModel xyChartOptionsViewModel;
        protected readonly ChartOptionsViewModel simpleChartOptionsViewModel;
        protected readonly CircularChartOptionsViewModel circularChartOptionsViewModel;

        // Minimum number of poles filtered/processed to require a progress dialog while calculating.
        protected const int MinimumPolesForProgressDialog = 10_000;

        /// <summary>
        /// All three chart view models are built up front, so switching ChartType only changes
        /// which one is exposed. The _uiContext initializer runs before this body, so it holds the
        /// context of the constructing thread. The subscription made here is removed only in
        /// Dispose.
        /// </summary>
        protected DipsChartViewModel(IProvideProcessedDipsData dataProvider, eChartType chartType = eChartType.XY)
        {
            this.dataProvider = dataProvider;
            this.chartType = chartType;
            this.xyChartOptionsViewModel = new XYChartOptionsViewModel(new XYChartOptions());
            this.xyChartViewModel = new ChartViewModel(xyChartOptionsViewModel);

            this.simpleChartOptionsViewModel = new ChartOptionsViewModel(new ChartOptions());
            this.simpleChartViewModel = new ChartViewModel(simpleChartOptionsViewModel);

            this.circularChartOptionsViewModel = new CircularChartOptionsViewModel(new CircularChartOptions());
            this.circularChartViewModel = new ChartViewModel(circularChartOptionsViewModel);

            dataProvider.ProcessedDataUpdated += OnProcessedDataUpdated;
        }

        public ChartViewModel xyChartViewModel { get; }
        public ChartViewModel simpleChartViewModel { get; }
        public ChartViewModel circularChartViewModel { get; }
        protected IProvideProcessedDipsData dataProvider { get; }
        #endregion

        #region Overrides
        public abstract void RecomputeData();
        public abstract void ChangeChartData();
        #endregion

        #region OnRecomputeData <-> RecomputeData
        /// <summary>
        /// Executes RecomputeData on the main UI thread.
        /// </summary>
        private bool _isUpdatePending = false;
        private bool _isDisposed = false;
        private readonly System.Threading.SynchronizationContext? _uiContext = System.Threading.SynchronizationContext.Current;
        /// <summary>
        /// Coalesces bursts of data updates into one RecomputeData call posted to the
        /// synchronization context captured at construction, or else the current one. If there is
        /// no context, the Post is skipped and _isUpdatePending is left false.
        /// </summary>
        private void OnProcessedDataUpdated(IProvideProcessedDipsData _)
        {
            // A previous update is still pending.
            if (_isUpdatePending || _isDisposed)
                return;
            var context = _uiContext ?? System.Threading.SynchronizationContext.Current;
            if (context == null)
                return;
            // The flag is set before posting, so further updates arriving before the callback runs
            // are dropped; the single recompute already queued covers them.
            _isUpdatePending = true;
            context.Post(_ =>
            {
                // Dispose may run between Post and the callback; this check keeps a disposed
                // instance from recomputing.
                if (_isDisposed)
                    return;
                // The flag is cleared before RecomputeData, not after, so an update raised during
                // the recompute queues another pass instead of being dropped.
                _isUpdatePending = false;
                RecomputeData();
            }, null);
        }
        #endregion

        #region ISupportsImageCapture
        public int EstimateImageCapacity()
        {
            // Fixed estimate of 2,097,152 bytes (2 MiB), regardless of chart size or type.
            return 1024 * 1024 * 2;
        }

        /// <summary>
        /// Asks the current chart for a fresh image stream through its delegate, rewinds it to the
        /// start and copies it into the target. Returns false when the target is null, no delegate
        /// is set, the delegate returns null, or the copy throws; an obtained image stream is
        /// disposed by the using block.
        /// </summary>
        public bool WriteImageToStream(Stream stream)
        {
            if (stream == null) return false;
            using (MemoryStream? imageStream = chartViewModel.ChartToImageMemoryStream?.Invoke())
            {
                if (imageStream == null) return false;
                try
                {
                    imageStream.Seek(0, SeekOrigin.Begin);
                    imageStream.CopyTo(stream);
                    return true;
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Snapshots the image delegates of all three chart view models, not only the current one,
        /// so invoking the returned action puts each back after they have been reassigned.
        /// </summary>
        public Action GetCallbackRestoreAction()
        {
            var savedXY = xyChartViewModel.ChartToImageMemoryStream;
            var savedSimple = simpleChartViewModel.ChartToImageMemoryStream;
            var savedCircular = circularChartViewModel.ChartToImageMemoryStream;
            return () =>
            {
                xyChartViewModel.ChartToImageMemoryStream = savedXY;
                simpleChartViewModel.ChartToImageMemoryStream = savedSimple;
                circularChartViewModel.ChartToImageMemoryStream = savedCircular;
            };
        }
        #endregion

        #region Chart type properties
        private eChartType chartType;

        /// <summary>
        /// chartViewModel, chartOptions and the Is flags are all computed from chartType, so the
        /// setter raises change notifications for each of them; the constructor writes the field
        /// directly and raises none.
        /// </summary>
        protected eChartType ChartType
        {
            get => chartType;
            set
            {
                chartType = value;
                OnPropertyChanged(nameof(IsXYChart));
                OnPropertyChanged(nameof(IsSimpleChart));
                OnPropertyChanged(nameof(IsRadarChart));
                OnPropertyChanged(nameof(IsPolarChart));
                OnPropertyChanged(nameof(chartViewModel));
                OnPropertyChanged(nameof(chartOptions));
            }
        }

        public bool IsXYChart => chartType == eChartType.XY;
        public bool IsSimpleChart => chartType == eChartType.Simple;
        public bool IsRadarChart => chartType == eChartType.Radar;
        public bool IsPolarChart => chartType == eChartType.Polar;
        #endregion

        #region dynamic properties
        /// <summary>
        /// Recomputed from chartType on every read; an enum value outside the four named cases
        /// throws.
        /// </summary>
        public ChartViewModel chartViewModel =>
            chartType switch
            {
                eChartType.XY => xyChartViewModel,
                eChartType.Simple => simpleChartViewModel,
                eChartType.Radar or eChartType.Polar => circularChartViewModel,
                _ => throw new NotImplementedException("Unknown chart type.")
            };

        public IChartOptions chartOptions =>
            chartType switch
            {
                eChartType.XY => xyChartOptionsViewModel,
                eChartType.Simple => simpleChartOptionsViewModel,
                eChartType.Radar or eChartType.Polar => circularChartOptionsViewModel,
                _ => throw new NotImplementedException("Unknown chart type.")
            };
        #endregion

        #region Dispose
        /// <summary>
        /// Setting _isDisposed first makes any callback already posted by OnProcessedDataUpdated
        /// return without recomputing, and unsubscribing stops new ones. The subclass override
        /// calls this after removing its own settings handler.
        /// </summary>
        public virtual void Dispose()
        {
            _isDisposed = true;
            dataProvider.ProcessedDataUpdated -= OnProcessedDataUpdated;
        }
        #endregion

        #region "Common functions"

        /// <summary>
        /// Creates a crosshair label pattern using the provided x-axis and y-axis titles.
        /// </summary>
        /// <param name="xTitle">x-axis title</param>
        /// <param name="yTitle">y-axis title</param>
        /// <returns>crosshair label pattern</returns>
        public static string GetCrosshairLabelPattern(string xTitle, string yTitle)
                            => $"{xTitle}:  {ARG_STR}\n{yTitle}:  {VAL_STR}";

        /// <summary>
        /// Same as GetCrosshairLabelPattern with the total placeholder appended: titles "Dip" and
        /// "Count" give "Dip:  {A}", a line break, then "Count:  {V} ({TV} Total)".
        /// </summary>
        public static string GetCrosshairLabelPatternWithTotalValue(string xTitle, string yTitle)
                     => $"{xTitle}:  {ARG_STR}\n{yTitle}:  {VAL_STR} ({TOTALVAL_STR} Total)";

        /// <summary>
        /// Placeholder tokens inserted into the label patterns; the patterns read these fields at
        /// call time, so a changed value affects only patterns built afterward.
        /// </summary>
        public static string ARG_STR = "{A}";
        public static string VAL_STR = "{V}";
        public static string TOTALVAL_STR = "{TV}";
        public static string SERIES_STR = "{S}";

        #endregion

        /// <summary>
        /// Treats the chart as empty when it has no series or every series has a null or empty data
        /// source; the first non-empty series ends the scan. The note is appended, not assigned, so
        /// callers reset ChartFooter beforehand or the note repeats.
        /// </summary>
        public virtual void AddFooterNoteIfNoData()
        {
            bool noData = true;
            if (chartViewModel.seriesDataSource.Count > 0)
            {
                foreach(IChartSeries ser in chartViewModel.seriesDataSource)
                {
                    if (ser.dataSource is not null && ser.dataSource.Any())
                    {
                        noData = false;
                        break;
                    }
                }
            }

            if (noData)
            {
                chartOptions.ChartFooterVisible = true;
                chartOptions.ChartFooter += "\nNo plot data";
            }
        }

        protected virtual bool ShouldShowProgressBar()
        {
            // Skip followed by Any is true only when more than 10,000 poles pass the filter,
            // without counting the whole sequence: 10,000 poles give false, 10,001 give true. A
            // null provider or pole sequence yields true.
            return dataProvider?.GetFilteredProcessedPoles()?.Skip(MinimumPolesForProgressDialog)?.Any() ?? true;
        }

        protected ILongActionHandler? GetLongActionHandler()
        {
            // The handler is requested from whatever recipient answers this message on the default
            // weak-reference messenger; the result is nullable and the caller checks it.
            return WeakReferenceMessenger.Default.Send(new LongActionHandlerRequestMessage()).Response;
        }

        /// <summary>
        /// Runs the action inline when the pole set is small or no handler is available; otherwise
        /// sets up a titled long action on the handler and runs the action through it.
        /// </summary>
        protected void RunWithMarqueeProgress(string progressTitle, Action action)
        {
            if (!ShouldShowProgressBar())
            {
                action();
                return;
            }

            var progressHandler = GetLongActionHandler();
            if (progressHandler == null)
            {
                action();
                return;
            }

            progressHandler.SetupLongAction(progressTitle, false, false, null);
            progressHandler.DoLongAction((sender, args) => action(), null);
        }
    }
}
