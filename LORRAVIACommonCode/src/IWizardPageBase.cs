/*
 * Describes one wizard page: its header and description text, separate flags for whether each of
 * Back, Cancel, Finish and Next is shown and enabled, and a GoToPage object.
 */
using System.ComponentModel;

namespace LORRAVIA.CommonCode {
    public interface IWizardPageBase {
        string Description { get; }
        string Header { get; }

        bool CanBack { get; }
        bool CanCancel { get; }
        bool CanFinish { get; }
        bool CanNext { get; }

        bool ShowBack { get; }
        bool ShowCancel { get; }
        bool ShowFinish { get; }
        bool ShowNext { get; }

        object GoToPage { get; }
    }
}
