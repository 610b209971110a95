/*
 * Dropdown item type that adds no behavior to RibbonDropdownItemModel; RibbonCreator sets the ones
 * it creates to Large.
 */
using System.Collections.Generic;

namespace LORRAVIA.CommonCode.Ribbons
{
    public class RibbonDropdownWithButtonItemModel : RibbonDropdownItemModel
    {
        public RibbonDropdownWithButtonItemModel(IList<RibbonItemModel> subCommands, IUICommandModel uiCommand, string caption, string alternateCaption = "") : 
            base(subCommands, uiCommand, caption, alternateCaption:alternateCaption)
        { }
    }
}
