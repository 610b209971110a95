/*
 * Hosts the joint spacing settings editor in a resizable 400 by 600 OK/Cancel dialog with a help
 * button. The constructor builds JointSpacingAnalysisVM from the settings and the set and traverse
 * lists. ViewModel exposes that editor as the dialog content, and OkayAction checks it before the
 * base OK handling runs.
 */
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;
using System.Collections.Generic;

namespace DipsProject.ViewModels
{
    public class JointSpacingAnalysisDialogVM : DialogViewModelBase, IResizableDialogViewModel, IOkCancelDialogViewModel
    {
        public readonly JointSpacingAnalysisVM JointSpacingAnalysisVM;

        public bool isResizable => true;

        public double DialogWidth => 400;
        public double DialogHeight => 600;

        private readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;

        public JointSpacingAnalysisDialogVM(JointSpacingAnalysisSettings model, IList<ProtoReference<SetEntityInfo>> setList, IList<ProtoReference<OrientationDataSet>> traverseList)
        {
            this.JointSpacingAnalysisVM = new JointSpacingAnalysisVM(model, setList, traverseList);
            showHelpButton = true;
        }

        public override string DefaultTitle => "Joint Spacing";

        public override object ViewModel => this.JointSpacingAnalysisVM;
        /// <summary>
        /// RunValidateModel decides the outcome. An invalid result shows its text in an error box
        /// titled "Joint Spacing" and skips base.OkayAction.
        /// </summary>
        public override void OkayAction()
        {
            var result = JointSpacingAnalysisVM.RunValidateModel();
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
