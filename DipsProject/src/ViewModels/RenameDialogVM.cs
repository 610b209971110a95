/*
 * Holds two dialog view models. RenameColumnUCVM edits a column name beside a unit definition and
 * combines them into a new full data format. RenameDialogVM edits a plain name and lets OK through
 * only when NameError returns no message.
 */
using LORRAVIA.CommonCode;
using System;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;

namespace DipsProject.ViewModels
{
    public partial class RenameColumnUCVM : DialogViewModelBase, IOkCancelDialogViewModel
    {
        public RenameColumnUCVM(string name, DataFormatEditVM unitDefinition)
        {
            ColumnName = name;
            UnitDefinition = unitDefinition;
        }

        public string ColumnName { get; set; }

        public override string DefaultTitle => "Rename Column";

        public DataFormatEditVM UnitDefinition { get; }

        public FullDataFormat BuildFullDataFormat()
        {
            // Reads the name, data type and selected formatter at call time, so it reflects
            // whatever the dialog holds when called.
            return new FullDataFormat { Descriptor = new DataDescriptor(new(ColumnName), UnitDefinition.DataType.DataType), Format = UnitDefinition.SelectedDataFormat.Formatter };
        }
    }

    public partial class RenameDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
    {
        public override string DefaultTitle => "Rename";

        public RenameDialogVM(string name, Func<string, bool>? isNameUniqueFunc = null)
        {
            Name = name;
            IsNameUniqueFunc = isNameUniqueFunc;
            // This dialog shows no help button.
            showHelpButton = false;
        }

        /// <summary>
        /// The toolkit generates a notifying Name property from this field; the constructor assigns
        /// through it.
        /// </summary>
        [ObservableProperty]
        private string name;

        public Func<string, bool>? IsNameUniqueFunc { get; }

        /// <summary>
        /// Hands OkayUnless the message from NameError, which is null when the name passes.
        /// </summary>
        public override void OkayAction() => OkayUnless(NameError(Name, IsNameUniqueFunc));

        /// <summary>
        /// Why a name that a dialog holds is refused, or null when it is taken: the set, plane and
        /// fold dialogs check their names as this dialog does.
        /// </summary>
        public static string? NameError(string? name, Func<string, bool>? isNameUniqueFunc)
        {
            // The blank check runs first, so the uniqueness callback never sees an empty or
            // whitespace-only name such as "  ". A null callback skips the uniqueness check
            // entirely.
            if (string.IsNullOrWhiteSpace(name))
                return "Name cannot be blank.";
            if (isNameUniqueFunc is not null && !isNameUniqueFunc(name))
                return "Name must be unique.";
            return null;
        }
    }
}
