/*
 * Ribbon item that opens a list of sub-items, held in an observable Commands collection that a
 * view can watch for changes.
 */
using CommunityToolkit.Mvvm.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LORRAVIA.CommonCode.Ribbons
{
    public class RibbonDropdownItemModel : RibbonItemModel
    {
        /// <summary>
        /// Filled in constructor order; the list passed in is not kept, only its items.
        /// </summary>
        public ObservableCollection<RibbonItemModel> Commands { get; private set; } = new ObservableCollection<RibbonItemModel>();

        public RibbonDropdownItemModel(IList<RibbonItemModel> subCommands, IUICommandModel uiCommand, string caption, string alternateCaption = "") : base(uiCommand, uiCommand.Icon, caption, alternateCaption: alternateCaption)
        {
            if (subCommands != null && subCommands.Count > 0)
                foreach (RibbonItemModel item in subCommands)
                    Commands.Add(item);
        }

        /// <summary>
        /// Parameterless base, so this dropdown has no command and an empty caption.
        /// </summary>
        public RibbonDropdownItemModel(IList<RibbonItemModel> subCommands) : base()
        {
            if (subCommands != null && subCommands.Count > 0)
                foreach (RibbonItemModel item in subCommands)
                    Commands.Add(item);
        }

        public override bool isPopup
        {
            get { return true; }
        }
    }
}
