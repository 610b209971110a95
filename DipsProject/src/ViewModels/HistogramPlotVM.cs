/*
 * Edits a working copy of histogram plot settings. Each property writes straight into that copy
 * and raises change notice only on real changes. The column list holds only numeric columns from
 * the processed data. The chosen column is stored as a descriptor and resolved back through the
 * same data source on each read. Filtering distributions measures the chosen column's range over
 * unfiltered poles and passes it to a filter dialog, whose result replaces the custom options only
 * on OK.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using DipsAPI;

using DipsComputeFlow.Data;

using DipsProject.Validators;
using DipsProject.ViewModels.EntityViewModels;

using FluentValidation;

using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;

namespace DipsProject.ViewModels;

public partial class HistogramPlotVM : ValidateableVMBase<HistogramPlotSettings> {

    private readonly IProvideProcessedDipsData processedData;

    public HistogramPlotVM(HistogramPlotSettings model, IProvideProcessedDipsData processedData) : base(model, HistogramPlotSettingsValidator.Instance) {
        this.processedData = processedData;
        var columns = processedData.GetColumns().Where(ColumnHelpers.IsColumnNumeric);
        Columns = new(columns);
        dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;
    }

    public bool Weighted {
        get => editCopy.IsWeighted;
        set => SetProperty(editCopy.IsWeighted, value, editCopy, (m, v) => m.IsWeighted = v);
    }

    public bool ShowBestFitDistribution {
        get => editCopy.ShowBestFitDistribution;
        set => SetProperty(editCopy.ShowBestFitDistribution, value, editCopy, (m, v) => m.ShowBestFitDistribution = v);
    }

    public bool ShowRelativeFrequency {
        get => editCopy.ShowRelativeFrequency;
        set => SetProperty(editCopy.ShowRelativeFrequency, value, editCopy, (m, v) => m.ShowRelativeFrequency = v);
    }

    /// <summary>
    /// The attribute ties this property to the settings validator's rules for NumBins.
    /// </summary>
    [UseModelValidationRules(nameof(HistogramPlotSettings.NumBins))]
    public int NumBins {
        get => editCopy.NumBins;
        set => SetProperty(editCopy.NumBins, value, editCopy, (m, v) => m.NumBins = v);
    }

    public ObservableCollection<IColumnVM> Columns { get; }

    public IColumnVM SelectedColumn {
        get {
            return processedData.GetColumnFromDescriptor(editCopy.SelectedColumn!.Value);
        }
        set {
            // Notice is raised even when the same column is chosen again.
            editCopy.SelectedColumn = value.UnitType.Descriptor;
            OnPropertyChanged(nameof(SelectedColumn));
        }
    }

    private IDialogLauncher dialogLauncher { get; }

    [RelayCommand]
    public void FilterDistributions() {
        // Does nothing when the custom options hold no distribution filter.
        if (editCopy.CustomOptions.DistributionFilter is not null) {
            double minVal = 0.0;
            double maxVal = 0.0;
            if (editCopy.SelectedColumn is not null) {
                var poles = processedData.GetUnfilteredProcessedPoles().Select(x => x.PlanarInfo);
                // Starts as a single zero, so a column that is neither double nor nullable double
                // yields a range of 0 to 0.
                IList<double> tempData = [0];
                if (SelectedColumn is IColumnVM<double> dCol) {
                    tempData = poles.Select(x => dCol.GetDataFromPole(x)).ToList();
                } else if (SelectedColumn is IColumnVM<double?> dNCol) {
                    // Missing values count as zero, so values 2.5, null and 7 give a range of 0 to
                    // 7.
                    tempData = poles.Select(x => dNCol.GetDataFromPole(x) ?? 0.0).ToList();
                }

                minVal = tempData.Any() ? tempData.Min(x => x) : 0.0;
                maxVal = tempData.Any() ? tempData.Max(x => x) : 0.0;
            }
            var evm = new FilterDistributionsDialogVM(editCopy.CustomOptions, minVal, maxVal);
            dialogLauncher?.ShowDialog(evm, true, false);
            if (evm.DialogResult) {
                editCopy.CustomOptions = evm.GetModel();
            }
        }
    }
}
