using CommunityToolkit.Mvvm.ComponentModel;
using System.Linq;
using DipsAPI;
using System.Collections.Generic;
using LORRAVIA.CommonCode;
using DipsProject.ViewModels;
using DipsData;

namespace DipsProject.ViewModels
{
    public partial class ScatterPlotDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
    {
        //Default title
        public override string DefaultTitle => "Scatter Plot";

        //Constructors
        /// <summary>
        /// Creates this. The column data and the settings provide the necessary starting points for this viewmodel
        /// </summary>
        /// <param name="scatterPlotSettings"></param>
        /// <param name="columnData"></param>
        public ScatterPlotDialogVM(ScatterPlotSettings scatterPlotSettings, IProvideColumnData columnData)
        {
            Weighted = scatterPlotSettings.IsWeighted;
            // Only numeric columns are offered, so both axis pickers choose from the same filtered
            // list.
            Columns = columnData.GetColumns().Where(ColumnHelpers.IsColumnNumeric).ToList();
            if (scatterPlotSettings.SelectedColumnX is not null)
            {
                // A saved column that no longer matches any numeric column's descriptor leaves the
                // X axis null rather than falling back.
                SelectedColumnX = Columns.FirstOrDefault(x => Equals(x.UnitType.Descriptor, scatterPlotSettings.SelectedColumnX));
            }
            else
            {
                // First throws if no numeric columns exist, so the dialog needs at least one
                // numeric column when nothing was saved.
                SelectedColumnX = Columns.First();
            }
            if (scatterPlotSettings.SelectedColumnY is not null)
            {
                // Same matching as the X axis; an unmatched saved descriptor leaves Y null.
                SelectedColumnY = Columns.FirstOrDefault(x => Equals(x.UnitType.Descriptor, scatterPlotSettings.SelectedColumnY));
            }
            else
            {
                SelectedColumnY = Columns.First();
            }
            ShowRegressionLine = scatterPlotSettings.ShowRegressionLine;

            // Sets the base class field directly, so no property change is raised during
            // construction.
            showHelpButton = true;
        }

        //Properties
        public IEnumerable<IColumnVM> Columns { get; }

        [ObservableProperty]
        bool weighted;

        [ObservableProperty]
        bool showRegressionLine;

        [ObservableProperty]
        private IColumnVM? selectedColumnX = null;

        [ObservableProperty]
        private IColumnVM? selectedColumnY = null;

        /// <summary>The settings chosen: the two columns' descriptors (none for a column not chosen), the line and the weighting.</summary>
        public ScatterPlotSettings GetModel() => new()
        {
            SelectedColumnX = SelectedColumnX?.UnitType.Descriptor,
            SelectedColumnY = SelectedColumnY?.UnitType.Descriptor,
            ShowRegressionLine = ShowRegressionLine,
            IsWeighted = Weighted
        };

        /// <summary>OK closes only on settings that the scatter plot's validator passes (both columns chosen).</summary>
        public override void OkayAction() => OkayUnless(ErrorsOf(Validators.ScatterPlotSettingsValidator.Instance.Validate(GetModel())));
    }
}
