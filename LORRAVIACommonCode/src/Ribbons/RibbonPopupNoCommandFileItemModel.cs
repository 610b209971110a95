/*
 * Popup file item that keeps all behavior of RibbonPopupFileItemModel;
 * RibbonCreator.CreateFileMenuPopupItem builds it.
 */
using System.Collections.Generic;

namespace LORRAVIA.CommonCode.Ribbons
{
    public class RibbonPopupNoCommandFileItemModel : RibbonPopupFileItemModel
    {
        public RibbonPopupNoCommandFileItemModel(IList<RibbonItemModel> subCommands, IUICommandModel uiCommand, string caption, string alternateCaption = "") : base(subCommands, uiCommand, caption, alternateCaption)
        {

        }
    }
}
