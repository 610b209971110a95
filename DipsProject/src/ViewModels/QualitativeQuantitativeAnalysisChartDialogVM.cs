/*
 * Backs a resizable dialog for choosing a bar, line or pie chart of a qualitative/quantitative
 * analysis. The analysis settings are wrapped in a QualitativeQuantitativeAnalysisVM that checks
 * them with the chart settings validator. The selected chart type starts from the enum passed in
 * and is exposed with change notification for binding. OK calls base.OkayAction only when
 * validation passes; otherwise the validation result text is shown in an error box.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DipsComputeFlow.Data;
using DipsProject.Validators;
using LORRAVIA.CommonCode;
using DipsAPI;

namespace DipsProject.ViewModels
{
    public partial class QualitativeQuantitativeAnalysisChartDialogVM : DialogViewModelBase, IResizableDialogViewModel, IOkCancelDialogViewModel
    {
        public bool isResizable => true;
        public double DialogWidth => 400;
        public double DialogHeight => 700;
        public bool ShowEditSymbolsButton => false;
        /// <summary>
        /// Obtained from the messenger by the field initializer, which runs at construction before
        /// the constructor body.
        /// </summary>
        readonly IDialogLauncher? dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

        public override string DefaultTitle => "Qualitative/Quantitative Analysis";
        public QualitativeQuantitativeAnalysisVM QualQuantVM { get; }

        /// <summary>
        /// The toolkit's source generator turns this field into a SelectedChartType property that
        /// raises change notification; the constructor sets that generated property.
        /// </summary>
        [ObservableProperty]
        private QualitativeQuantitativeChartTypeVM selectedChartType;

        public QualitativeQuantitativeAnalysisChartDialogVM(QualitativeQuantitativeAnalysisSettings qualitativeQuantitativeAnalysisSettings,
            eQualitativeQuantitativeChartType chartType, IProvideColumnData columnData,IEnumerable<PoleWithExtraData> pweds)
        {
            // Settings, column data and poles all go to the analysis view model, together with the
            // chart-specific validator singleton that RunValidateModel uses.
            QualQuantVM = new QualitativeQuantitativeAnalysisVM(qualitativeQuantitativeAnalysisSettings,
                columnData, pweds, ChartQualitativeQuantitativeAnalysisSettingsValidator.Instance);
            SelectedChartType = EnumViewModel<eQualitativeQuantitativeChartType, 
                QualitativeQuantitativeChartTypeVM>.FromEnumValue(chartType);
        }

        /// <summary>
        /// Pairs each chart type enum value with its display name; Bar, Line and Pie are the
        /// instances defined here.
        /// </summary>
        public class QualitativeQuantitativeChartTypeVM : EnumViewModel<eQualitativeQuantitativeChartType, QualitativeQuantitativeChartTypeVM>
        {
            public static QualitativeQuantitativeChartTypeVM Bar { get; } = new(eQualitativeQuantitativeChartType.Bar, "Bar");
            public static QualitativeQuantitativeChartTypeVM Line { get; } = new(eQualitativeQuantitativeChartType.Line, "Line");
            public static QualitativeQuantitativeChartTypeVM Pie { get; } = new(eQualitativeQuantitativeChartType.Pie, "Pie");
            public QualitativeQuantitativeChartTypeVM(eQualitativeQuantitativeChartType enumValue, string displayName) : base(enumValue, displayName)
            {
            }

            protected override QualitativeQuantitativeChartTypeVM convertToSelf()
            {
                return this;
            }

            
        }
        public IEnumerable<QualitativeQuantitativeChartTypeVM> ChartTypes => EnumViewModel<eQualitativeQuantitativeChartType, 
                QualitativeQuantitativeChartTypeVM>.AllOptions;

        public override void OkayAction()
        {
            var validateResult = QualQuantVM.RunValidateModel();

            if (validateResult.IsValid)
                base.OkayAction();
            else
            {
                // Uses the dialog title as the caption and the validation result's text as the
                // message.
                dialogLauncher.ShowErrorMessageBox(DefaultTitle, validateResult.ToString());
            }
        }
    }
}
