/*
 * Page header toolbar item whose icon comes from the given command, so that command must be
 * non-null.
 */
namespace LORRAVIA.CommonCode.Ribbons
{
    public class PageHeaderItemModel : RibbonItemModel
    {
        public PageHeaderItemModel() : base()
        {

        }

        public PageHeaderItemModel(IUICommandModel uiCommand, string caption, string alternateCaption = "") : base(uiCommand, uiCommand.Icon, caption, alternateCaption)
        {

        }
    }
}
