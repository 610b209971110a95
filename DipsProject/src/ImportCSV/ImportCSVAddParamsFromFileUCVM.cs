/*
 * Holds the start row and unit-extraction choices for a dialog that adds parameters from a file.
 * The constructor seeds both values, and the toolkit generates bindable StartRow and ExtractUnits
 * properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using LORRAVIA.CommonCode;
using System.Runtime.Loader;

namespace DipsProject.ImportCSV
{
    public partial class ImportCSVAddParamsFromFileUCVM : DialogViewModelBase, IOkCancelDialogViewModel
    {
        public override string DefaultTitle => "Add parameters from file";
        [ObservableProperty]
        private int startRow;

        [ObservableProperty]
        private bool extractUnits;


        public ImportCSVAddParamsFromFileUCVM(int defaultStartRow, bool defaultExtractUnits) { 
            // Setting the backing fields directly gives the initial values without raising change
            // notifications.
            this.startRow = defaultStartRow;
            this.extractUnits = defaultExtractUnits;
        }
    }
}
