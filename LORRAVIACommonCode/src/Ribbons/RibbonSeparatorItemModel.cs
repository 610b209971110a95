/*
 * Ribbon item with no command or caption, marking a separator.
 */
namespace LORRAVIA.CommonCode.Ribbons
{
    public class RibbonSeparatorItemModel : RibbonItemModel, ISeperatorModel
    {
        public RibbonSeparatorItemModel() : base()
        {

        }
    }
}
