using System;
using System.ComponentModel;
using System.Linq;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// BackgroundWorker exposed through IBackgroundWorker, adding a stored result, a completion
    /// callback and per-stage timing.
    /// </summary>
    public class LORRAVIABackgroundWorker : BackgroundWorker, IBackgroundWorker
    {
        public LORRAVIABackgroundWorker()
        {
            this.LongActionHandler = null;
            this.Result = null;
            this.event_OnComplete = null;

        }

        public void CustomRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            // Keeps the first successful result: a result already set, a cancelled run or a failed
            // run leave Result unchanged.
            if (!e.Cancelled && e.Error == null && this.Result == null && e.Result != null)
            {
                this.Result = e.Result;
            }

            // event_OnComplete is invoked only here, not by the base RunWorkerCompleted event; it
            // runs whether or not the work succeeded.
            if (this.event_OnComplete != null)
            {
                this.event_OnComplete(this, e);
            }
        }

        public ILongActionHandler? LongActionHandler { get; set; }

        public object? Result { get; set; }

        /// <summary>
        /// Reports a progress where the argument given from 0-100.
        /// </summary>
        /// <param name="percentProgress">the progress between 0-100.</param>
        public void ReportProgress(int percentProgress)
        {
            ReportProgress(percentProgress, null);
        }

        /// <summary>
        /// Reports a progress where the argument given from 0-100.
        /// </summary>
        /// <param name="percentProgress">the progress between 0-100.</param>
        /// <param name="userState">The state of the application to report, eg name of the activity.</param>
        public void ReportProgress(int percentProgress, object userState)
        {
            // Handle an invalid percentage, or unchanged one
            var percent = percentProgress < 0 || percentProgress > 100 ? -1 : percentProgress;
            // Out-of-range values, e.g. -5 or 150, resend the last percentage, so a new user state
            // can still be reported without moving the progress.
            if (percent == -1)
            {
                percent = LastProgress; // use last percentage, if no changes. to propagate new progress report
            }


            // Report the percentage, via base, if no custom user state is provided, else via custom
            if (userState == null) base.ReportProgress(percent);
            else base.ReportProgress(percent, userState);

            // Recorded after sending, so an out-of-range value on the next call repeats this one.
            LastProgress = percent;

            // If the user state is a string, using it as the tag
            // to record time taken to do this particular tasks
            if (userState is string str && !string.IsNullOrEmpty(str))
            {
                // Starting a named event also closes the one running, so each stage is timed until
                // the next named report.
                EventTimer.Start(str);
            }
        }

        /// <summary>
        /// Starts at 0, so an out-of-range first report sends 0.
        /// </summary>
        public int LastProgress { get; private set; }



        /*****************************************************
         *         LONG ACTION HANDLER
         *****************************************************/

        /// <summary>
        /// Executes the method through the LongActionHandler of the worker if there is one.
        /// Otherwise runs the method immediately on this thread.
        /// </summary>
        /// <param name="d">The method to execute</param>
        /// <param name="bw">The worker being used for long actions</param>
        /// <returns>Returns the flag returned by the command if there is one, otherwise TRUE.</returns>
        public static bool? RunOnGUIIfPossible(Delegate? d, IBackgroundWorker bw)
        {
            //default to false if callback is null
            if (d == null) 
                return false;

            //No long action handler, so we invoke it directly
            if (bw?.LongActionHandler == null)
            {
                //Call delegate without any arguments
                var result = d.Method.Invoke(d.Target, null);

                //Auto return true if result is null, or result is bool and true.
                return ( result == null || (result is bool b && b == true));
            }
            //return value of callback inside long action handler
            else
                return bw?.LongActionHandler.ExecOnGUI(d);
        }


        /*-----IBackgroundWorker Interface------*/
        bool IBackgroundWorker.IsBusy => IsBusy;
        bool IBackgroundWorker.CancellationPending => CancellationPending;
        bool IBackgroundWorker.WorkerSupportsCancellation { get => WorkerSupportsCancellation; set => WorkerSupportsCancellation = value; }
        bool IBackgroundWorker.WorkerReportsProgress {get => WorkerReportsProgress; set => WorkerReportsProgress = value; }
        public EventHandler<RunWorkerCompletedEventArgs>? event_OnComplete { get; set; }
        /// <summary>
        /// Each worker has its own Benchmark, so timings of separate workers do not mix.
        /// </summary>
        public IBenchmark EventTimer { get; set; } = new Benchmark();

        void IBackgroundWorker.CancelAsync() => CancelAsync();
        void IBackgroundWorker.RunWorkerAsync(object argument) => RunWorkerAsync(argument);
        void IBackgroundWorker.RunWorkerAsync() => RunWorkerAsync();
        /// <summary>
        /// Subscriptions made through the interface go to the base events, so handlers added either
        /// way run together.
        /// </summary>
        event RunWorkerCompletedEventHandler IBackgroundWorker.RunWorkerCompleted { add => RunWorkerCompleted += value; remove => RunWorkerCompleted -= value; }
        event DoWorkEventHandler IBackgroundWorker.DoWork { add => DoWork += value; remove => DoWork -= value; }
        event ProgressChangedEventHandler IBackgroundWorker.ProgressChanged { add => ProgressChanged += value; remove => ProgressChanged -= value; }
    }

    public static class BackgroundWorkerExtension
    {
        public static bool IsCancelled(this IBackgroundWorker bw)
        {
            // A null worker counts as not cancelled.
            return bw != null && bw.CancellationPending;
        }

        public static bool? CheckCancellationAndUpdateProgress(this IBackgroundWorker bw, int percentProgress)
        {
            // With a null worker no progress is sent and the result is null rather than false.
            bw?.ReportProgress(percentProgress);
            return bw?.IsCancelled();
        }

        public static bool? CheckCancellationAndUpdateProgress(this IBackgroundWorker bw, int percentProgress, object userState)
        {
            bw?.ReportProgress(percentProgress, userState);
            return bw?.IsCancelled();
        }
    }
}
