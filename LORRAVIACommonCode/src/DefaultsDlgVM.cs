namespace LORRAVIA.CommonCode
{
    using CommunityToolkit.Mvvm.ComponentModel;

    /// <summary>
    /// A basic Defaults dialog view model for common use cases.
    /// <para>
    /// Use as is or inherit and modify.
    /// </para>
    /// </summary>
    public partial class DefaultsDlgVM : DialogViewModelBase, IOkCancelDialogViewModel
    {
        /// <summary>
        /// Gets an optional note to be displayed on the dialog.
        /// </summary>
        public string Note { get; set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultsDlgVM"/> class.
        /// </summary>
        /// <param name="note">An optional note to be displayed on the dialog.</param>
        public DefaultsDlgVM(string? note = null)
        {
            // A null note leaves Note as the empty string, so IsNoteVisible stays false and the
            // view never has to handle null.
            if(note != null)
            {
                // Note has a public setter but raises no change notification, so a later
                // assignment will not refresh IsNoteVisible in the view.
                Note = note;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the note should be visible (non-empty note).
        /// </summary>
        public bool IsNoteVisible => !string.IsNullOrEmpty(Note);

        /// <summary>
        /// Gets the default title of the dialog ("Defaults").
        /// </summary>
        public override string DefaultTitle => "Defaults";

        /// <summary> Gets or sets a flag to indicate on close if the program defaults should be restored </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(SetProgramDefaults))]
        private bool restoreOriginal;

        /// <summary> Gets or sets a flag to indicate on close if the program defaults should be set </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(RestoreOriginal))]
        private bool setProgramDefaults = true;
    }
}
