using System.ComponentModel;
using System.Windows;
using LORRAVIA.CommonCode;

namespace LORRAVIA.CommonCode_WPF
{
    /// <summary>
    /// A window that runs a long action on its background worker and shows the worker's progress;
    /// the worker starts when the window is first activated and the window closes when the work
    /// ends.
    /// </summary>
    public interface IProgressWindow
    {
        IBackgroundWorker bw { get; set; }

        /// <summary>The argument handed to the worker's DoWork; null starts the worker without one.</summary>
        object action_args { get; set; }

        string ProgressMessage { get; set; }

        /// <summary>The DoWork handler added to the worker, taken off it again when the work ends.</summary>
        DoWorkEventHandler CurrentDoWorkHandler { get; set; }

        Window PreviousActiveWindow { get; set; }

        /// <summary>Raised when the user confirms cancelling the work.</summary>
        event CancelEventHandler Cancelling;

        /// <summary>A worker run after the current one, in the same window, when the window is kept alive.</summary>
        void AddToWorkerQueue(LORRAVIABackgroundWorker worker);

        void run_next_action();

        void Show();

        bool? ShowDialog();
    }
}
