/*
 * A resizable dialog, suggested at 250 by 300, whose only content is the ScriptingStatusVM handed
 * in, so its view binds to that shared status object.
 */
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels
{
    public class ManageScriptingServerDialogVM : DialogViewModelBase, IResizableDialogViewModel
    {
        public bool isResizable => true;

        public double DialogWidth => 250;

        public double DialogHeight => 300;

        public ManageScriptingServerDialogVM(ScriptingStatusVM scriptingStatusVM)
        {
            ScriptingStatus = scriptingStatusVM;
        }

        public override string DefaultTitle => "Manage Scripting Server";

        public ScriptingStatusVM ScriptingStatus { get; }
    }
}
