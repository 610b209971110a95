using System.Collections.Generic;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// Mechanism for popping up various dialogs in the program.
    /// Since this is an interface, we can provide different launchers for normal
    /// programs (such as MPlus) and for unit testing.
    /// </summary>
    public interface IDialogLauncher
    {
        IHelpPageRetriever helpPageRetriever { get; }

        /// <summary>
        /// waitForClose lets a caller show the dialog modelessly; CheckForUpdates passes true and
        /// reads UpdateResult afterwards.
        /// </summary>
        void ShowDialog(DialogViewModelBase vm, bool waitForClose = true, bool performValidation = false);
        void ShowGroupedProperties(IEnumerable<DialogViewModelBase> viewModels, GroupedPropertyWindowVM vm, bool waitForClose = true, bool performValidation = false);

        void ShowErrorMessageBox(string title, string message);
        /// <summary>
        /// The bool results of these methods report the user's choice; wasCanceled tells Cancel
        /// apart from No.
        /// </summary>
        bool ShowOkCancelErrorMessageBox(string title, string message);
        bool ShowAffirmativeCancelMessageBox(string title, string message, string affirmativeButtonText, string cancelButtonText, double minDialogWidth = 360, double maxDialogWidth = 560);
        bool ShowYesNoMessageBox(string title, string message, out bool wasCanceled, bool includeCancel = false);

        /// <summary>
        /// Each file dialog returns false when nothing was chosen; the out value then should not be
        /// used.
        /// </summary>
        bool ShowOpenFileDialog(out IList<string> filenames, string filterString, bool multiSelect = false, string initialDir = "");
        bool ShowSaveFileDialog(string defaultFilename, string filterString, out string fileName, string initialDir = "");
        bool ShowPickFolderDialog(out string folderPath, string initialDir = "");
    }
}
