/*
 * Hosts RQDAnalysisVM in a resizable 400 by 600 OK/Cancel dialog that shows a help button.
 * Pressing OK runs the inner view model's validation and continues through the base OK action only
 * when the result is valid. Otherwise it shows the validation messages in an error box titled with
 * DefaultTitle.
 */
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using FluentValidation.Results;
using LORRAVIA.CommonCode;
using System.Collections.Generic;

namespace DipsProject.ViewModels
{
	public class RQDAnalysisDialogVM : DialogViewModelBase, IResizableDialogViewModel, IOkCancelDialogViewModel
	{

		public readonly RQDAnalysisVM RQDAnalysisVM;
		public bool isResizable { get => true; }
		public double DialogWidth { get => 400; }
		public double DialogHeight { get => 600; }

		/// <summary>
		/// This field initializer runs before the constructor body. It sends a request message on
		/// the default weak-reference messenger and keeps the launcher that comes back in the
		/// response.
		/// </summary>
		readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
		public RQDAnalysisDialogVM(RQDAnalysisSettings model, IList<ProtoReference<OrientationDataSet>> traverseList, IProvideDipsUnits dipsUnits)
		{
			RQDAnalysisVM = new RQDAnalysisVM(model, traverseList, dipsUnits);
			showHelpButton = true;
		}

		public override string DefaultTitle => "RQD Analysis";

		public override object ViewModel => RQDAnalysisVM;

		public override void OkayAction()
		{
			ValidationResult result = RQDAnalysisVM.RunValidateModel();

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
