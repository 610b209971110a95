using System;
using System.Collections;
using System.Collections.Generic;

namespace LORRAVIA.CommonCode
{
    using CommunityToolkit.Mvvm.Input;

    /// <summary>
    /// ViewModel for the SimpleCoordinatesDlg dialog - a resizable dialog for editing table-based coordinate data.
    /// </summary>
    public partial class EditCoordinatesDialogVM : DialogViewModelBase, IResizableDialogViewModel, IOkCancelDialogViewModel
    {
        /// <summary>
        /// When this is null every OK goes through; when it is set, a false result keeps the dialog
        /// open.
        /// </summary>
        private readonly Func<CoordinateDataGridVM, bool>? validateOnOK;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditCoordinatesDialogVM"/> class.
        /// </summary>
        public EditCoordinatesDialogVM(IList<ColumnHeader> columns, IList<IList> rows, Func<CoordinateDataGridVM, bool>? validateOnOK = null)
        {            
            // The grid is created once and exposed get-only, so CSV import and export and
            // validation all act on the same instance.
            GridVM = new CoordinateDataGridVM(columns, rows);
            this.validateOnOK = validateOnOK;
            // The base constructor has already added the help item by this point, so this
            // assignment takes effect.
            showHelpButton = true;
        }

        /// <summary>
        /// IResizableDialogViewModel implementation - whether the dialog is resizable.
        /// </summary>
        public bool isResizable => true;

        /// <summary>
        /// IResizableDialogViewModel implementation - default width for when not resizable.
        /// </summary>
        public double DialogWidth => 400;

        /// <summary>
        /// IResizableDialogViewModel implementation - default height for when not resizable.
        /// </summary>
        public double DialogHeight => 500;

        /// <summary>
        /// Gets the default title for the dialog.
        /// </summary>
        public override string DefaultTitle => "Edit Coordinates";

        /// <summary>
        /// Gets the data grid view model for coordinate editing.
        /// </summary>
        public CoordinateDataGridVM GridVM { get; }

        /// <summary>
        /// Command to import CSV data into the coordinate grid.
        /// </summary>
        [RelayCommand]
        public void ImportCSV()
        {
            GridVM.ImportCSV();
        }

        /// <summary>
        /// Command to export the coordinate grid data as CSV.
        /// </summary>
        [RelayCommand]
        public void ExportCSV()
        {
            GridVM.ExportCSV();
        }

        /// <summary>
        /// Override OKCommand to validate coordinates before closing.
        /// </summary>
        public override void OkayAction()
        {
            // A null validator gives null, which is not false, so OK continues to the base check
            // for view validation errors.
            if (validateOnOK?.Invoke(GridVM) != false)
            {                
                base.OkayAction();
            }
        }
    }
}
