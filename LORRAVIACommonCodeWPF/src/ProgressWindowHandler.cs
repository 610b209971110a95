using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode_WPF.View;

namespace LORRAVIA.CommonCode_WPF
{
    /// <summary>
    /// Runs long actions on a background worker behind a progress window made by the given
    /// factory (such as LORRAVIAProgressWindow.create_new). SetupLongAction gives the title and
    /// options of the actions that follow.
    /// </summary>
    public class ProgressWindowHandler : ILongActionHandler
    {
        private readonly Func<object, ILongActionHandler, string, bool, bool, bool, IProgressWindow> createWindow;
        private readonly Stopwatch keepAliveWatch = Stopwatch.StartNew();
        private string actionTitle = string.Empty;
        private bool isFinite = true;
        private bool canCancel;
        private CancelEventHandler? onCancel;

        public ProgressWindowHandler(Func<object, ILongActionHandler, string, bool, bool, bool, IProgressWindow> createWindow)
        {
            this.createWindow = createWindow;
        }

        /// <summary>
        /// By default the progress is finite (a bar from 0 to 100) and the action cannot be
        /// cancelled.
        /// </summary>
        public void SetupLongAction(string action_title, bool is_finite = true, bool can_cancel = false, CancelEventHandler on_cancel = null)
        {
            actionTitle = action_title;
            isFinite = is_finite;
            canCancel = can_cancel;
            onCancel = on_cancel;
        }

        /// <summary>
        /// Runs the work behind a modal progress window and returns the worker's result once it
        /// has finished (null when it failed or was cancelled).
        /// </summary>
        public object DoLongAction(DoWorkEventHandler DoWork, object arg)
        {
            IProgressWindow window = CreateWindow(DoWork, arg, false);
            IBackgroundWorker worker = window.bw;
            window.ShowDialog();
            return worker.Result;
        }

        /// <summary>
        /// Runs the works one after another behind one modal progress window, each with its
        /// argument, and returns their results in order.
        /// </summary>
        public object[] DoLongActionsBulk(DoWorkEventHandler[] DoWorks, object[] args)
        {
            if (DoWorks.Length == 0)
                return Array.Empty<object>();

            object Arg(int i) => args != null && i < args.Length ? args[i] : null;

            IProgressWindow window = CreateWindow(DoWorks[0], Arg(0), DoWorks.Length > 1);
            var workers = new IBackgroundWorker[DoWorks.Length];
            workers[0] = window.bw;
            for (int i = 1; i < DoWorks.Length; i++)
            {
                var worker = new LORRAVIABackgroundWorker
                {
                    LongActionHandler = this,
                    WorkerReportsProgress = true,
                    WorkerSupportsCancellation = canCancel
                };
                int index = i;
                // A queued worker is started with the window's argument, so each work is handed
                // its own argument here and its result passed back.
                worker.DoWork += (s, e) =>
                {
                    var own = new DoWorkEventArgs(Arg(index));
                    DoWorks[index](s, own);
                    e.Result = own.Result;
                    e.Cancel = own.Cancel;
                };
                window.AddToWorkerQueue(worker);
                workers[i] = worker;
            }
            if (window is LORRAVIAProgressWindow progressWindow)
                progressWindow.total_count = DoWorks.Length - 1;

            window.ShowDialog();
            return workers.Select(w => w.Result).ToArray();
        }

        /// <summary>
        /// Shows the progress window without waiting; OnComplete is called when the work has
        /// ended, however it ended.
        /// </summary>
        public bool DoLongActionModeless(DoWorkEventHandler DoWork, object arg, EventHandler<RunWorkerCompletedEventArgs> OnComplete)
        {
            IProgressWindow window = CreateWindow(DoWork, arg, false);
            window.bw.event_OnComplete = OnComplete;
            window.Show();
            return true;
        }

        /// <summary>
        /// Runs the delegate on the GUI thread and waits for it; false when there is no
        /// application to run it on.
        /// </summary>
        public bool ExecOnGUI(Delegate fn)
        {
            Dispatcher? dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
                return false;
            if (dispatcher.CheckAccess())
                fn.DynamicInvoke();
            else
                dispatcher.Invoke(fn);
            return true;
        }

        /// <summary>
        /// Called from work running on the GUI thread: at most once every refresh_interval
        /// milliseconds it lets the windows handle their pending input and drawing.
        /// </summary>
        public void KeepAlive(long refresh_interval = 1000)
        {
            Dispatcher? dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || !dispatcher.CheckAccess() || keepAliveWatch.ElapsedMilliseconds < refresh_interval)
                return;
            keepAliveWatch.Restart();
            dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        private IProgressWindow CreateWindow(DoWorkEventHandler doWork, object arg, bool keepAlive)
        {
            Window? owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            IProgressWindow window = createWindow(owner, this, actionTitle, isFinite, canCancel, keepAlive);
            window.PreviousActiveWindow = owner;
            window.action_args = arg;
            window.bw.DoWork += doWork;
            window.CurrentDoWorkHandler = doWork;
            if (onCancel != null)
                window.Cancelling += onCancel;
            return window;
        }
    }
}
