using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace LORRAVIA.CommonCode
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using CommunityToolkit.Mvvm.Messaging;

    /// <summary>
    /// Base class for dialog view models, providing common dialog property implementations
    /// </summary>
    public abstract partial class DialogViewModelBase : ObservableObject
    {
        /// <summary>
        /// Only OkayAction sets this to true; CancelAction and InvalidateDialogResult set it to
        /// false, and it starts as false.
        /// </summary>
        private bool _dialogResult;
        private const string DEFAULT_ICON = "AppIcon";
        private bool _hasViewValidationErrors;

        /// <summary>
        /// Gets the default title for the dialog.
        /// </summary>
        public abstract string DefaultTitle { get; }

        /// <summary> Gets or sets the Title bar label for the dialog
        /// </summary>
        [ObservableProperty]
        private string title = string.Empty;

        /// <summary>
        /// Gets the collection of header items for the dialog.
        /// </summary>
        public ObservableCollection<BaseHeaderItemModel> HeaderItems { get; } = new ObservableCollection<BaseHeaderItemModel>();

        /// <summary> Gets or sets the icon for the dialog</summary>
        [ObservableProperty]
        private string iconName = DEFAULT_ICON;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewModelBase"/> class.
        /// </summary>
        public DialogViewModelBase()
        {
            // The commands are built before anything else, so the HasViewValidationErrors setter
            // can always notify OkayCommand without a null check.
            OkayCommand = new RelayCommand(OkayAction, CanOkay);
            CancelCommand = new RelayCommand(CancelAction, CanCancel);
            // This calls the abstract DefaultTitle during base construction, before the derived
            // constructor runs, so overrides must return a constant and must not read instance
            // state.
            title = DefaultTitle;
            // The response comes from whatever recipient handles this request on the default
            // messenger at construction time; the retriever may be null, and it is passed on to
            // the help header item either way.
            helpPageRetriever = WeakReferenceMessenger.Default.Send<HelpPageRetrieverRequestMessage>().Response;
            InitializeHeaderItems();
        }

        /// <summary>
        /// Gets the help page retriever service used for retrieving help pages.
        /// </summary>
        protected IHelpPageRetriever? helpPageRetriever { get; }

        /// <summary>
        /// Gets the view model for the dialog (typically this instance).
        /// </summary>
        public virtual object ViewModel => this;

        /// <summary>
        /// Initializes the default header items for the dialog.
        /// </summary>
        private void InitializeHeaderItems()
        {
            // The help item is always added, so the showHelpButton getter and setter find it
            // unless a caller later removes it from HeaderItems.
            var helpItem = new HelpHeaderItemModel(helpPageRetriever);
            HeaderItems.Add(helpItem);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the help button should be visible in the header.
        /// </summary>
        public bool showHelpButton
        {
            // This returns false when no help item is present, and changing the value raises no
            // property change notification.
            get => HeaderItems?.Where(x => x is HelpHeaderItemModel).FirstOrDefault()?.IsVisible ?? false;
            set
            {
                var helpItem = HeaderItems?.Where(x => x is HelpHeaderItemModel).FirstOrDefault();
                if (helpItem != null)
                {
                    helpItem.IsVisible = value;
                }
            }
        }
        /// <summary> Event fired when the dialog is closing to allow any cleanup
        /// </summary>
        public event EventHandler? OnCleanup;

        /// <summary> Raised when the dialog is Cleaning up and the cleanup event should be raised allowing subscriber(s) to do pre-close work </summary>
        public virtual void Cleanup()
        {
            OnCleanup?.Invoke(this, EventArgs.Empty);
        }

        /// <summary> Event fired when the dialog wants to close </summary>

        public event EventHandler? Closing;

        /// <summary> Raised when the dialog is closing & the closing event should be raised </summary>
        public virtual void Close()
        {
            // Close only raises the event; the view that subscribes to Closing actually closes the
            // window and reads DialogResult.
            Closing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary> Gets a value indicating the dialog result </summary>
        public bool DialogResult { get { return _dialogResult; } }

        /// <summary> Sets DialogResult field to false; used during OK'ing check numbers validation </summary>
        public void InvalidateDialogResult() { _dialogResult = false; }

        /// <summary> Gets a command for the OK button; commands are hooked up via the CloseCommand event </summary>

        public IRelayCommand OkayCommand { get; }

        /// <summary> Gets the text for the OK button; the default is "OK" and can be overriden as can the command method </summary>

        public virtual string OkButtonText => ("OK");

        /// <summary> Gets a value indicating if the OK command can execute. Error state is handled by implementing VMs; defaults to true </summary>
        public virtual bool CanOkay() => !_hasViewValidationErrors;

        /// <summary> Action for the OK command, raises the close event. This method can be overriden and the event raised by the derived Action </summary>
        public virtual void OkayAction() => CloseWithOkay();

        private void CloseWithOkay()
        {
            // Set DialogResult to true and close
            if (!HasViewValidationErrors)
            {
                // DialogResult is set before Close, so Closing subscribers read true, while
                // OkayCommand.CanExecute already gates on the same flag.
                _dialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// OK for a dialog whose view models check what it holds: without an error it closes as
        /// OkayAction does; with one it shows the error under the dialog's title and stays open.
        /// </summary>
        protected void OkayUnless(string? error)
        {
            if (error is null)
                CloseWithOkay();
            else
                WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response?.ShowErrorMessageBox(DefaultTitle, error);
        }

        /// <summary>The messages of a validation that failed, or null when it passed.</summary>
        protected static string? ErrorsOf(FluentValidation.Results.ValidationResult result) => result.IsValid ? null : result.ToString();

        /// <summary> Gets a command for the Cancel button; commands are hooked up via the CloseCommand event </summary>
        public IRelayCommand CancelCommand { get; }

        /// <summary> Gets a value indicating if the Cancel command can execute </summary>
        public virtual bool CanCancel() { return true; }

        /// <summary> Action for the Cancel command, raises the close event. This method can be overriden and the event raised by the derived Action </summary>
        public virtual void CancelAction()
        {
            // DialogResult is set before Close, so Closing subscribers read false.
            _dialogResult = false;
            Close();
        }

        /// <summary> Gets or sets a value indicating whether the view has validation errors. Derived classes should set this in a property 
        /// setter called from the view to set a valid/invalid state and then the OKAY commands CanOkay method can use this flag to determine
        /// whether OK is enabled </summary>

        public bool HasViewValidationErrors
        {
            get { return _hasViewValidationErrors; }
            set
            {
                _hasViewValidationErrors = value;
                // Without this refresh the OK button would keep its old enabled state, because
                // CanOkay reads this flag.
                OkayCommand.NotifyCanExecuteChanged();
                OnPropertyChanged();
            }
        }
    }
}
