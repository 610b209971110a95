/*
 * Ribbon item whose checked state is read from its command each time IsChecked is asked for.
 */
using CommunityToolkit.Mvvm.Input;

namespace LORRAVIA.CommonCode.Ribbons
{
    public class RibbonCheckItemModel : RibbonItemModel
    {
        public RibbonCheckItemModel(IUICommandModel uiCommand, string caption, string alternateCaption = "") : base(uiCommand, uiCommand.Icon, caption, alternateCaption)
        {
        }

        public bool IsChecked { 
            get
            { 
                // False when there is no command, or when the command does not implement
                // ICheckableUICommandModel.
                return checkableUICommand?.IsChecked ?? false;
            } 
        }

        public ICheckableUICommandModel checkableUICommand
        {
            get
            {
                return this.uiCommand as ICheckableUICommandModel;
            }
        }


    }
}
