/*
 * Runs the processed-pole CSV export once the dialog is confirmed. The constructor hands the poles
 * and column choices to an ExportProcessedPolesSettings. OkayAction then asks for a target file,
 * opens it as UTF-8 and lets the settings write the rows. Exports above the pole threshold go
 * through a long-action handler obtained over the weak-reference messenger, and the file is
 * written directly when no handler answers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DipsComputeFlow.Data;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DipsAPI;
using LORRAVIA.CommonCode;


namespace DipsProject.ViewModels
{
    public partial class ExportProcessedPolesDialogVM : DialogViewModelBase, IResizableDialogViewModel
    {
        /// <summary>
        /// File name offered first by the save dialog; it is set once from the constructor and read
        /// when the user confirms.
        /// </summary>
        [ObservableProperty] string exportPath;

        public override string DefaultTitle => "Export Processed Pole Data";

        private readonly IDialogLauncher dialogLauncher;


        /// <summary>
        /// If the number of poles is greater than this threshold we show a progress bar while exporting the column data
        /// </summary>
        private const int ProgressBarPoleCountThreshold = 100_000;


        public ExportProcessedPolesDialogVM(IEnumerable<PoleWithExtraData> polesToExport, IEnumerable<IColumnVM> AvailbleColumns,
                                            IEnumerable<IColumnVM> initialColumns, string initialPath, IDialogLauncher dialogLauncher)
        {
            this.dialogLauncher = dialogLauncher;
            exportPath = initialPath;
            ExportSettings = new(polesToExport, AvailbleColumns, initialColumns);
        }

        public ExportProcessedPolesSettings ExportSettings { get; }

        public bool isResizable => true;

        public double DialogWidth => 900;

        public double DialogHeight => 600;

        public override void OkayAction()
        {
            try
            {
                if (dialogLauncher.ShowSaveFileDialog(exportPath, "CSV files (*.csv)|*.csv", out var path))
                {
                    // Skip then Any checks for more than the threshold without counting the whole
                    // sequence: 100,000 poles gives false, 100,001 gives true.
                    if (ExportSettings.PolesToExport.Skip(ProgressBarPoleCountThreshold).Any())
                    {
                        var longAction = WeakReferenceMessenger.Default.Send<LongActionHandlerRequestMessage>().Response;
                        if (longAction is not null)
                        {

                            longAction.SetupLongAction("Exporting processed pole data...", false, false);
                            longAction.DoLongAction((sender, args) =>
                            {
                                // The file is opened, written and disposed entirely inside the
                                // long-action callback.
                                using var writer = new StreamWriter(path, false, Encoding.UTF8);
                                ExportSettings.Write(writer);
                            }, null);
                        }
                        else
                        {
                            using var writer = new StreamWriter(path, false, Encoding.UTF8);
                            ExportSettings.Write(writer);
                        }
                    }
                    else
                    {
                        using var writer = new StreamWriter(path, false, Encoding.UTF8);
                        ExportSettings.Write(writer);
                    }
                }

            }
            catch (Exception)
            {
                // Exceptions raised here by the save dialog, by opening the file or by a direct
                // write are shown as this message instead of propagating.
                dialogLauncher.ShowErrorMessageBox("Export Error", "Error exporting pole data. Ensure you have access to the file.");
            }
            // Runs after a successful export, a cancelled save dialog or a reported error alike.
            base.OkayAction();
        }
    }
}
