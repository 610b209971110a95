/*
 * Supplies the context menu item models to show for an object.
 */
using System.Collections.Generic;

namespace LORRAVIA.CommonCode
{
    public interface IContextMenuProvider
    {
        IEnumerable<ContextMenuItemModel> GetContextMenuItems();
    }
}
