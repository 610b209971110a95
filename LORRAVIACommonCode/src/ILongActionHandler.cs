/*
 * Runs DoWorkEventHandler delegates as long actions: one at a time, in bulk with a matching array
 * of arguments, or modelessly with a completion callback. SetupLongAction takes a title,
 * finiteness, cancellability and an optional cancel handler; it also runs delegates on the GUI and
 * keeps alive.
 */
using System;
using System.ComponentModel;

namespace LORRAVIA.CommonCode
{
    public interface ILongActionHandler
    {
        void SetupLongAction(string action_title, bool is_finite, bool can_cancel, CancelEventHandler on_cancel = null);

        object DoLongAction(DoWorkEventHandler DoWork, object arg);

        object[] DoLongActionsBulk(DoWorkEventHandler[] DoWorks, object[] args);

        bool DoLongActionModeless(DoWorkEventHandler DoWork, object arg, EventHandler<RunWorkerCompletedEventArgs> OnComplete);

        bool ExecOnGUI(Delegate fn);

        void KeepAlive(long refresh_interval = 1000);
    }
}
