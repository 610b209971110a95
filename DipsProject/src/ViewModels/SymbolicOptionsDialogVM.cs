/*
 * Shows a QualitativeQuantitativeAnalysisVM as its content and keeps a list of legend symbols.
 * Edit Symbols validates the settings and builds the row names: ticked values in qualitative mode,
 * or bin labels in quantitative mode. Each name is paired with the legend slot it uses, a symbol
 * editor opens, and on OK the edited symbols are copied back into those slots. OK on this dialog
 * closes it only when validation passes.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsProject.Helpers;
using DipsProject.Validators;
using FluentValidation;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DipsProject.ViewModels
{
    public class SymbolicOptionsDialogVM : DialogViewModelBase, IResizableDialogViewModel, IOkCancelDialogViewModel
    {
        public bool isResizable => true;
        public double DialogWidth => 400;
        public double DialogHeight => 700;

        public const string NoValue = "[No value]";

        /// <summary>
        /// Set when the object is built, by sending a request through the default messenger and
        /// taking its response.
        /// </summary>
        private readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

        public readonly QualitativeQuantitativeAnalysisVM QualQuantVM;

        /// <summary>
        /// The list passed in by the caller. The editor write-back changes it in place, and
        /// GetLegendSymbols returns this same instance.
        /// </summary>
        private List<SymbolDisplaySetting> legendSymbols;
        private readonly Func<SymbolicSettings> getDefaultSymbolSettings;
        private readonly IStreamDefaultsProvider<SymbolicSettings> symbolicDefaultsProvider;
        private readonly IProvideColumnData columnData;
        private readonly IEnumerable<PoleWithExtraData> pweds;

        public bool ShowEditSymbolsButton => true;

        public SymbolicOptionsDialogVM(QualitativeQuantitativeAnalysisSettings model, List<SymbolDisplaySetting> legendSymbols, IProvideColumnData columnData, IEnumerable<PoleWithExtraData> pweds, Func<SymbolicSettings> getDefaultSymbolSettings, IStreamDefaultsProvider<SymbolicSettings> symbolicDefaultsProvider)
        {
            this.QualQuantVM = new QualitativeQuantitativeAnalysisVM(model, columnData, pweds, SymbolicQualitativeQuantitativeAnalysisSettingsValidator.Instance);
            this.getDefaultSymbolSettings = getDefaultSymbolSettings;
            this.symbolicDefaultsProvider = symbolicDefaultsProvider;
            this.columnData = columnData;
            this.pweds = pweds;
            this.legendSymbols = legendSymbols;

            this.showHelpButton = true;

            EditSymbolsCommand = new RelayCommand(ShowSymbolEditor);
        }

        public override string DefaultTitle => "Symbolic Options";

        public override object ViewModel => QualQuantVM;

        public ICommand EditSymbolsCommand { get; }
        private void ShowSymbolEditor()
        {
            var validationResult = QualQuantVM.RunValidateModel();
            if (!validationResult.IsValid)
            {
                dialogLauncher.ShowErrorMessageBox("Symbol Editor", validationResult.ToString());
                return;
            }

            List<string> names;
            List<SymbolDisplaySetting> updateableSymbols;
            List<int> positions;
            // Qualitative mode uses one row per ticked value, taking the first legend symbols in
            // order. Three ticked values use slots 0, 1 and 2. With fewer symbols than names, Take
            // yields fewer, so positions follows the symbol count.
            if (QualQuantVM.IsQualitativeSelected)
            {
                names = QualQuantVM.ChecklistItems.Where(x => x.IsChecked).Select(x => x.Name).ToList();

                updateableSymbols = legendSymbols.Take(names.Count).ToList();
                positions = Enumerable.Range(0, updateableSymbols.Count).ToList();
            }
            else
            {
                int c = QualQuantVM.NumBins;
                var cr = QualQuantVM.CustomRangeVM;
                bool isLog = QualQuantVM.IsLogarithmicSelected;
                var col = QualQuantVM.SelectedColumn;

                var (min, max) = QuantitativeBinLabelHelper.GetDataRange(QualQuantVM.Model, pweds, col);
                var binner = new QuantitativeBinningHelper(min, max, c, isLog);

                names = [];
                updateableSymbols = [];
                positions = [];
                // arrayPos walks the legend slots in a fixed order: below-min, then bins, then
                // above-max, then Other. With a custom range, 3 bins and log mode, six rows use
                // slots 0 to 5. The indexer throws when legendSymbols is shorter than that.
                int arrayPos = 0;

                if (cr.ApplyCustomRange)
                {
                    names.Add(QuantitativeBinLabelHelper.GenerateBelowMinLabel(min, isLog));
                    updateableSymbols.Add(legendSymbols[arrayPos]);
                    positions.Add(arrayPos);
                    arrayPos++;
                }
                
                foreach (var bl in QuantitativeBinLabelHelper.GenerateBinLabels(binner, isLog))
                {
                    names.Add(bl);
                    updateableSymbols.Add(legendSymbols[arrayPos]);
                    positions.Add(arrayPos);
                    arrayPos++;
                }

                if (cr.ApplyCustomRange)
                {
                    names.Add(QuantitativeBinLabelHelper.GenerateAboveMaxLabel(max, isLog));
                    updateableSymbols.Add(legendSymbols[arrayPos]);
                    positions.Add(arrayPos);
                    arrayPos++;
                }

                // The extra "Other" row is added only in log mode.
                if (isLog)
                {
                    names.Add("Other");
                    updateableSymbols.Add(legendSymbols[arrayPos]);
                    positions.Add(arrayPos);
                    arrayPos++;
                }
            }

            // The editor gets the chosen subset together with the full list and the slot
            // positions.
            var symbolEditorVM = new SymbolEditorDialogVM(names, updateableSymbols, getDefaultSymbolSettings, symbolicDefaultsProvider, legendSymbols, positions);
            dialogLauncher.ShowDialog(symbolEditorVM, true);
            if (symbolEditorVM.DialogResult)
            {
                // grab updated legendSymbols and update appropriate positions
                List<SymbolDisplaySetting> symbs = symbolEditorVM.GetUpdatedLegendSymbols();
                // The i-th symbol returned goes back into slot positions[i], so the returned list
                // needs at least positions.Count items.
                for(int i = 0; i < positions.Count; i++)
                {
                    legendSymbols[positions[i]] = symbs[i];
                }
            }
        }

        public List<SymbolDisplaySetting> GetLegendSymbols()
        {
            return legendSymbols;
        }

        /// <summary>
        /// On failure the errors are shown under the dialog title, and the base OK is skipped,
        /// which keeps the dialog open.
        /// </summary>
        public override void OkayAction()
        {
            var validationResult = QualQuantVM.RunValidateModel();
            if (validationResult.IsValid)
            {
                base.OkayAction();
            }
            else
            {
                dialogLauncher.ShowErrorMessageBox(DefaultTitle, validationResult.ToString());
            }
        }
    }
}
