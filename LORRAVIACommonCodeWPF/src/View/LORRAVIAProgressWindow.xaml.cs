/*
 * Modal-style progress window that runs a background worker once it is first activated, shows its
 * reported progress, and closes itself when the work completes. The create_new factory configures
 * title, cancel button, bar style and worker before the caller shows it. On completion it can
 * instead switch to the next worker in a queue, keeping one window open across a chain of jobs. A
 * user close is always refused; when cancelling is allowed it asks whether to cancel, and the
 * window closes only after the worker finishes.
 */
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace LORRAVIA.CommonCode_WPF.View;

public partial class LORRAVIAProgressWindow : System.Windows.Window, IProgressWindow
{
    /// <summary>
    /// Dependency property so the XAML binding on ProgressMessage updates whenever a new message is
    /// set.
    /// </summary>
    public static readonly DependencyProperty ProgressMessageProperty = DependencyProperty.Register("ProgressMessage", typeof(string), typeof(LORRAVIAProgressWindow));

    public const int PROGRESS_TEXT_MAXIMUM_NUM_CHARACTERS = 80;

    /// <summary>
    /// Guards run_next_action so a worker starts once per action even though OnActivated runs on
    /// every activation.
    /// </summary>
    private bool need_to_start_action;
    /// <summary>
    /// Set only around the window's own Close call so OnClosing can tell it apart from a user
    /// close.
    /// </summary>
    private bool is_manual_close;
    private int progress_count;

    /// <summary>
    /// With the default format a value of 42 shows as "42%".
    /// </summary>
    public string displayFormatString { get; set; } = "{0:#}%";

    public LORRAVIAProgressWindow()
    {
        // Set before InitializeComponent so the XAML bindings resolve against this window's own
        // properties.
        this.DataContext = this;

        InitializeComponent();
        need_to_start_action = true;
        is_manual_close = false;
        keep_progress_window_alive = false;
        total_count = progress_count = 0;
        bw = new LORRAVIABackgroundWorker();
        this.bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
        this.bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
    }

    /// <summary>
    /// When the owner is another progress window, the new one is placed directly beneath it, e.g.
    /// owner Top 100 and Height 150 give Top 250, and the main window becomes the owner.
    /// Indeterminate work gets a marquee bar and "Please Wait..."; finite work starts the bar at 1.
    /// The worker is not started here but on first activation.
    /// </summary>
    public static IProgressWindow create_new(object ownerwnd, ILongActionHandler longActionHandler, string action_title, bool is_finite, bool can_cancel, bool keep_progress_window_alive = false)
    {
        LORRAVIAProgressWindow newWnd = new LORRAVIAProgressWindow();

        if (ownerwnd is LORRAVIAProgressWindow ownerprogresswnd)
        {
            newWnd.Left = ownerprogresswnd.Left;
            newWnd.Top = ownerprogresswnd.Top + ownerprogresswnd.Height;
            ownerwnd = Application.Current.MainWindow;
            newWnd.WindowStartupLocation = WindowStartupLocation.Manual;
        }

        newWnd.Owner = ownerwnd as Window;
        newWnd.Title = action_title;
        newWnd.ProgressMessage = is_finite ? action_title : "Please Wait...";
        newWnd.bCancel.IsEnabled = can_cancel;
        if (can_cancel == false)
        {
            newWnd.bCancel.Visibility = Visibility.Collapsed;
        }
        newWnd.pbar.StyleSettings = !is_finite ? new DevExpress.Xpf.Editors.ProgressBarMarqueeStyleSettings() : new DevExpress.Xpf.Editors.ProgressBarStyleSettings();
        if (is_finite == true)
        {
            newWnd.pbar.Value = 1;
        }

        newWnd.bw.LongActionHandler = longActionHandler;
        newWnd.bw.WorkerReportsProgress = true;
        newWnd.bw.WorkerSupportsCancellation = can_cancel;
        newWnd.keep_progress_window_alive = keep_progress_window_alive;

        return newWnd;
    }

    public IBackgroundWorker bw { get; set; }
    public object action_args { get; set; }

    public string ProgressMessage
    {
        get { return (string)GetValue(ProgressMessageProperty); }
        set { SetValue(ProgressMessageProperty, value); }
    }

    public void run_next_action()
    {
        if (need_to_start_action == true)
        {
            need_to_start_action = false;
            // Null args use the parameterless overload instead of passing null through.
            if (action_args != null)
            {
                bw.RunWorkerAsync(action_args);
            }
            else
            {
                bw.RunWorkerAsync();
            }
        }
    }

    protected override void OnActivated(EventArgs e)
    {
        base.OnActivated(e);
        run_next_action();
    }

    void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        // Progress with a non-string UserState is ignored entirely, including its percentage; a
        // null state updates only the bar.
        if (e.UserState == null || e.UserState is string)
        {
            if (e.UserState != null)
            {
                ProgressMessage = (e.UserState as string);
            }
            pbar.Value = e.ProgressPercentage;
        }
    }

    public Window PreviousActiveWindow { get; set; }

    public DoWorkEventHandler CurrentDoWorkHandler { get; set; }

    void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        LORRAVIABackgroundWorker? w = sender as LORRAVIABackgroundWorker;

        if (w != null)
        {
            // If the sender is not a LORRAVIABackgroundWorker this step and the chaining are
            // skipped and the window closes.
            w.CustomRunWorkerCompleted(e);
            // Chaining happens only when keep-alive is on and a queued worker remains; otherwise
            // the window closes.
            if (keep_progress_window_alive == true && this.next_worker != null && this.next_worker.Count > 0)
            {
                if (CurrentDoWorkHandler != null)
                {
                    // The current DoWork handler is detached before switching, so it is not left
                    // on the finished worker.
                    bw.DoWork -= CurrentDoWorkHandler;
                    CurrentDoWorkHandler = null;
                }

                // switch to another backgroundworker instead of closing the window
                bw = this.next_worker.Dequeue();

                bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

                progress_count++;
                // Example: total_count 4 and the first switch make progress_count 1, giving
                // 1/4*100 = 25% and "Validating entity 1".
                bw.ReportProgress((int)(((progress_count / (double)this.total_count) * 100)), string.Format("Validating entity {0}", progress_count));

                // Reset the start flag so run_next_action will start the newly dequeued worker
                // immediately.
                need_to_start_action = true;
                run_next_action();
                return;
            }
        }

        if (CurrentDoWorkHandler != null)
        {
            bw.DoWork -= CurrentDoWorkHandler;
            CurrentDoWorkHandler = null;
        }

        // The flag is raised only for this Close so OnClosing lets it through, then lowered again.
        is_manual_close = true;
        this.Close();
        is_manual_close = false;
    }

    /// <summary>
    /// Filled by AddToWorkerQueue; total_count is the denominator for the chained percentage and
    /// must be set by the caller.
    /// </summary>
    public Queue<LORRAVIABackgroundWorker> next_worker;
    public int total_count;
    public bool keep_progress_window_alive;

    public void AddToWorkerQueue(LORRAVIABackgroundWorker worker)
    {
        // The queue is created lazily on the first enqueue.
        if (next_worker == null)
        {
            next_worker = new Queue<LORRAVIABackgroundWorker>();
        }
        next_worker.Enqueue(worker);
    }

    private void bCancel_Click(object sender, RoutedEventArgs e)
    {
        AskAndCancelProgress();
    }

    /// <summary>
    /// Closing by the user is always cancelled; when cancelling is enabled the user is asked
    /// instead, and the window closes only from bw_RunWorkerCompleted.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        if (is_manual_close)
        {
            base.OnClosing(e);
            return;
        }

        if (bCancel.IsEnabled == true)
        {
            AskAndCancelProgress();
        }

        e.Cancel = true;
    }

    void AskAndCancelProgress()
    {
        if (MessageBoxResult.Yes == (MessageBox.Show("Cancel current operation?", AppDomain.CurrentDomain.FriendlyName, MessageBoxButton.YesNo, MessageBoxImage.Question)))
        {
            // Cancellation is requested only if the worker is still running when the user says
            // Yes.
            if (this.bw.IsBusy)
            {
                request_cancel(this);
            }
        }
    }

    public event CancelEventHandler Cancelling;

    static void request_cancel(LORRAVIAProgressWindow wnd)
    {
        if (wnd == null)
            return;

        wnd.Title += " - Cancelling...";
        // Disabling the button prevents a second request while the first is pending.
        wnd.bCancel.IsEnabled = false;

        // If the process is running
        wnd.bw.CancelAsync();

        // Listeners receive a fresh CancelEventArgs after CancelAsync has been requested.
        wnd.Cancelling?.Invoke(wnd, new System.ComponentModel.CancelEventArgs());
    }
}
