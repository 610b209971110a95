/*
 * File menu item that opens a popup of sub-items and exposes them to search as its children.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.CommonCode.Ribbons
{
    public class RibbonPopupFileItemModel : RibbonFileItemModel
    {
        /// <summary>
        /// A plain List, so adding items later raises no collection change notices.
        /// </summary>
        public List<RibbonItemModel> Commands { get; private set; } = new List<RibbonItemModel>();

        public RibbonPopupFileItemModel(IList<RibbonItemModel> subCommands, IUICommandModel uiCommand, string caption, string alternateCaption = "") : base(uiCommand, caption, alternateCaption)
        {
            if (subCommands != null && subCommands.Count > 0)
                Commands.AddRange(subCommands);
        }

        public override bool isPopup
        {
            get { return true; }
        }

        public override IList<ISearchableUICommand> searchableChildren
        {
            get
            {
                // A new list is built on each read; each item casts because RibbonItemModel
                // implements ISearchableUICommand, so hasChildren becomes true once there is one
                // item.
                return ((IList<RibbonItemModel>)Commands).Cast<ISearchableUICommand>().ToList();
            }
        }

    }
}
