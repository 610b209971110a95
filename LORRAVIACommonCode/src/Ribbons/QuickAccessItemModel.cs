/*
 * Quick access toolbar item that takes its icon from the given command, so that command must be
 * non-null.
 */
namespace LORRAVIA.CommonCode.Ribbons
{
    public class QuickAccessItemModel : RibbonItemModel
    {
        public QuickAccessItemModel() : base()
        {
        }

        public QuickAccessItemModel(IUICommandModel uiCommand, string caption, string alternateCaption = "") : base(uiCommand, uiCommand.Icon, caption, alternateCaption)
        {
        }
    }
}
