/*
 * Wraps RosetteOptionsVM in an OK/Cancel dialog that shows a help button. The dialog launcher is
 * obtained through a request message on the default weak-reference messenger. Pressing OK
 * validates the inner view model and continues through the base OK action only if the result is
 * valid. Otherwise it shows the validation messages in an error box.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DipsAPI;
using FluentValidation.Results;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels
{
	public class RosetteOptionsDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
	{
		public readonly RosetteOptionsVM RosetteOptionsVM;
		readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
		public RosetteOptionsDialogVM(RosetteSettings model)
		{
			RosetteOptionsVM = new RosetteOptionsVM(model);

			showHelpButton = true;
		}

		public override string DefaultTitle => "Rosette Options";
		public override object ViewModel => RosetteOptionsVM;

		public override void OkayAction()
		{
			ValidationResult result = RosetteOptionsVM.RunValidateModel();

			if (result.IsValid)
			{
				base.OkayAction();
			}
			else
			{
				dialogLauncher.ShowErrorMessageBox(DefaultTitle, result.ToString());
			}
		}
	}
}
