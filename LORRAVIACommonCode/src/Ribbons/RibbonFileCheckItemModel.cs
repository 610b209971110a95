/*
 * File menu check item that passes command and captions straight to RibbonCheckItemModel.
 */
namespace LORRAVIA.CommonCode.Ribbons
{
    public class RibbonFileCheckItemModel : RibbonCheckItemModel
    {
        public RibbonFileCheckItemModel(IUICommandModel uiCommand, string caption, string alternateCaption = "") : base(uiCommand, caption, alternateCaption)
        {

        }
    }
}
