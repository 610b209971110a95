/*
 * Mirrors the BackgroundWorker surface: the DoWork, ProgressChanged and RunWorkerCompleted events,
 * RunWorkerAsync with or without an argument, CancelAsync, progress reporting, and busy and
 * cancellation flags. It adds a settable Result, the last reported progress, an IBenchmark timer
 * and a settable ILongActionHandler. Completion can also be observed through the settable
 * event_OnComplete delegate property, alongside the RunWorkerCompleted event.
 */
using System;
using System.ComponentModel;

namespace LORRAVIA.CommonCode
{
    public interface IBackgroundWorker
    {
        bool CancellationPending { get; }

        ILongActionHandler LongActionHandler { get; set; }

        /// <summary>
        /// return value for BackgroundWorker
        /// </summary>
        object Result { get; set; }
        #region Wrapper interface for BackgroundWorker

        /// <summary>
        /// Pseudo-inherit event_OnComplete, because pure virtual events are forbidden in C#
        /// </summary>
        EventHandler<RunWorkerCompletedEventArgs> event_OnComplete { get; set; }


        #region Methods

        void ReportProgress(Int32 percentProgress);
        void ReportProgress(Int32 percentProgress, Object userState);

        #endregion

        IBenchmark EventTimer { get; }
        Int32 LastProgress { get; }

        Boolean IsBusy { get; }
        Boolean WorkerReportsProgress { get; set; }
        Boolean WorkerSupportsCancellation { get; set; }

        void CancelAsync();
        void RunWorkerAsync(object argument);
        void RunWorkerAsync();

        #region Events

        event RunWorkerCompletedEventHandler RunWorkerCompleted;
        event DoWorkEventHandler DoWork;
        event ProgressChangedEventHandler ProgressChanged;
        #endregion

        #endregion
    }
}
