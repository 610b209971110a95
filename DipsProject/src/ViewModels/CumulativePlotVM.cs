/*
 * Edits CumulativePlotSettings for the cumulative plot dialog. A working copy holds the weighted
 * flag, the bin count and the selected column. The column choices are limited to numeric columns
 * from the supplied column source. CumulativePlotDialogVM wraps the view model and checks the
 * settings against their validator when OK is pressed.
 */
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using DipsAPI;
using FluentValidation;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using DipsProject.Validators;

namespace DipsProject.ViewModels
{
    /// <summary>
    /// Cumulative Plot Dialog VM.
    /// </summary>
    public class CumulativePlotVM : ValidateableVMBase<CumulativePlotSettings>
    {
        private readonly IProvideColumnData columnData;
        public CumulativePlotVM(CumulativePlotSettings model, IProvideColumnData columnData) : base(model, CumulativePlotSettingsValidator.Instance)
        {
            this.columnData = columnData;
            // Only numeric columns are offered, and the list is built once here from the column
            // source.
            var numerics = columnData.GetColumns().Where(ColumnHelpers.IsColumnNumeric);
            Columns = new ObservableCollection<IColumnVM>(numerics);
        }
        public bool Weighted
        {
            get => editCopy.IsWeighted;
            set => SetProperty(editCopy.IsWeighted, value, editCopy, (m, v) => m.IsWeighted = v);
        }
        public IEnumerable<IColumnVM> Columns { get; }
        public IColumnVM SelectedColumn
        {
            // The settings store only a column descriptor. The column view model is looked up from
            // it through the column source on each read, and .Value requires that a column has
            // already been set.
            get => columnData.GetColumnFromDescriptor(editCopy.SelectedColumn.Value);
            set
            {
                // Stores the column's unit type descriptor and always raises the notification,
                // without the equality check that the other setters get through SetProperty.
                editCopy.SelectedColumn = value.UnitType.Descriptor;
                OnPropertyChanged();
            }
        }
        [UseModelValidationRules(nameof(DipsAPI.CumulativePlotSettings.NumBins))]
        public int NumBins
        {
            get => editCopy.NumBins;
            set => SetProperty(editCopy.NumBins, value, editCopy, (m, v) => m.NumBins = v);
        }
    }

    /// <summary>
    /// Dialog Wrapper for <see cref="CumulativePlotVM"/> 
    /// </summary>
    public class CumulativePlotDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
    {
        public readonly CumulativePlotVM CumulativePlotVM;
        public CumulativePlotDialogVM(CumulativePlotSettings model, IProvideColumnData columnData)
        {
            CumulativePlotVM = new CumulativePlotVM(model, columnData);
            showHelpButton = true;
        }
        public override string DefaultTitle => "Cumulative Plot";
        public override object ViewModel => CumulativePlotVM;

        /// <summary>OK closes only on settings that the cumulative plot's validator passes.</summary>
        public override void OkayAction() => OkayUnless(ErrorsOf(CumulativePlotVM.RunValidateModel()));
    }
}
