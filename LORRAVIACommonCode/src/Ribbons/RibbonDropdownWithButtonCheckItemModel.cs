/*
 * Dropdown item with a button, whose checked state is read from its command.
 */
using System.Collections.Generic;

namespace LORRAVIA.CommonCode.Ribbons
{
    public class RibbonDropdownWithButtonCheckItemModel : RibbonDropdownItemModel
    {
        public RibbonDropdownWithButtonCheckItemModel(IList<RibbonItemModel> subCommands, IUICommandModel uiCommand, string caption, string alternateCaption = "") : base(subCommands, uiCommand, caption, alternateCaption: alternateCaption)
        {

        }

        public bool IsChecked
        {
            get
            {
                // False unless the command is a CheckableUICommandModel instance; implementing the
                // interface alone is not enough here.
                return (this.uiCommand as CheckableUICommandModel)?.IsChecked ?? false;
            }
        }

        public override bool isPopup
        {
            get { return true; }
        }
    }
}
