/*
 * Ribbon item whose icon and caption both come from the supplied command model, with an empty
 * alternate caption.
 */
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Ribbons;

namespace DipsWorkspaceContext
{
    public class RibbonLoadPresetUserControlItem : RibbonItemModel
    {
        public RibbonLoadPresetUserControlItem(IUICommandModel uiCommand)
            : base(uiCommand, uiCommand.Icon, uiCommand.Caption, "")
        {
        }
    }
}
