/*
 * Hosts the synthetic joints settings editor in a resizable dialog by wrapping a SyntheticJointsVM
 * built from the given model. The create-new-file command hands the editor's current model to the
 * caller's callback. The okay action validates that same model and closes through the base class
 * only when it passes; otherwise it shows the validation messages in an error box titled with the
 * dialog title.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels
{
    public partial class SyntheticJointsDialogVM: DialogViewModelBase, IResizableDialogViewModel
    {
        private readonly Action<SyntheticJointsSettings> createNewFile;
        public bool isResizable => true;
        public double DialogWidth => 400.0;
        public double DialogHeight => 600.0;
        /// <summary>
        /// The launcher is requested through the messenger once, when the instance is built, and
        /// the returned response is reused for every later error box.
        /// </summary>
        private readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;


        public SyntheticJointsDialogVM(SyntheticJointsSettings model, Action<SyntheticJointsSettings> createNewFile)
        {
            this.SyntheticJointsVM = new SyntheticJointsVM(model);
            this.createNewFile = createNewFile;
            showHelpButton = true;
        }
        
        public override string DefaultTitle => "Synthetic Joints";
        
        public SyntheticJointsVM SyntheticJointsVM { get; }

        [RelayCommand]
        public void CreateNewFile()
        {
            // GetModel rebuilds the settings from the grid and fields on each call, so the
            // callback receives the current edits without any validation having been run.
            createNewFile(SyntheticJointsVM.GetModel());
        }

        public override void OkayAction()
        {
            var validationResult = SyntheticJointsSettingsValidator.Instance.Validate(SyntheticJointsVM.GetModel());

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
