/*
 * File menu item; the command constructor takes the icon from the command, so that command must be
 * non-null.
 */
namespace LORRAVIA.CommonCode.Ribbons
{
    public class RibbonFileItemModel : RibbonItemModel
    {
        public RibbonFileItemModel() : base()
        {

        }

        public RibbonFileItemModel(IUICommandModel uiCommand, string caption, string alternateCaption = "") : base(uiCommand, uiCommand.Icon, caption, alternateCaption)
        {

        }
    }
}
