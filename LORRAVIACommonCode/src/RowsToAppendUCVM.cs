/*
 * Dialog view model that asks how many rows to append, starting at 1. It is titled "Append Rows"
 * and its help button is hidden.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LORRAVIA.CommonCode
{
    //Append row dialog
    public partial class RowsToAppendUCVM : DialogViewModelBase, IOkCancelDialogViewModel
    {
        public RowsToAppendUCVM()
        {
            showHelpButton = false;
        }

        public override string DefaultTitle => "Append Rows";

        [ObservableProperty]
        int numberOfRows = 1;
    }
}
