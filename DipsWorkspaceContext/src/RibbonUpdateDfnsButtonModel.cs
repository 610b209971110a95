/*
 * Ribbon button that is visible only while its command can execute, and that raises updates
 * whenever the command signals a change in executability.
 */
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Ribbons;
using System.Windows.Input;

namespace DipsWorkspaceContext
{
    internal sealed class RibbonUpdateDfnsButtonModel : RibbonItemModel
    {
        public override bool isCommandVisiblility()
        {
            // A missing command or relay command compares as null, not true, so the button stays
            // hidden.
            return uiCommand?.relayCommand?.CanExecute(null) == true;
        }

        public RibbonUpdateDfnsButtonModel(
            IUICommandModel uiCommandModel,
            string caption, string alternateCaption = ""
            ) : base(uiCommandModel, uiCommandModel.Icon, caption, alternateCaption)
        {
            if (uiCommandModel?.relayCommand != null)
            {
                ((ICommand)uiCommandModel.relayCommand).CanExecuteChanged += (_, _) => RaiseUpdates();
            }
        }
    }
}
