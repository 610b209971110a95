/*
 * Wraps a histogram settings editor in an OK/Cancel dialog. The inner view model is handed to the
 * view, and OK closes only when that editor's validation reports no errors.
 */
using DipsAPI;

using DipsProject.ViewModels.EntityViewModels;

using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

public class HistogramPlotDialogVM : DialogViewModelBase, IOkCancelDialogViewModel {

    public readonly HistogramPlotVM HistogramPlotVM;

    public HistogramPlotDialogVM(HistogramPlotSettings model, IProvideProcessedDipsData processedData) {
        HistogramPlotVM = new HistogramPlotVM(model, processedData);
        showHelpButton = true;
    }

    public override string DefaultTitle => "Histogram Plot";

    public override object ViewModel => HistogramPlotVM;

    /// <summary>OK closes only on settings that the histogram's validator passes (1 to 500 bins).</summary>
    public override void OkayAction() => OkayUnless(ErrorsOf(HistogramPlotVM.RunValidateModel()));
}
