using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;

namespace LORRAVIA.CommonCode.Ribbons
{
    /// <summary>
    /// A RibbonTabModel contains three things that are visualized by the IRibbonVisualizer. 
    /// The Name is the name of the Ribbon tab, such as File, Describe, Investigate, Analyze, etc
    /// The Groups is a list of Ribbon tab groups.  In the visualization they are horizontally stacked.
    ///  The RibbonTabGroupsModel has an Icon and a caption, as well as a list of RibbonItemModels
    ///  The last object is a boolean, indicating if the Tab is selected.   This is normally false
    ///  If you click on a ribbon tab with this as false, the ribbon unhides itself and during the occur  and soon after, this becomes true
    ///  If you click on a ribbon tab with ths as true, the ribbon will become invisible.
    /// 
    /// </summary>
    public partial class RibbonTabModel : ObservableObject
    {
        /// <summary>
        /// Note that by doing this at the beginning, we have a fixed number of ribbon tabs
        /// that never change.   There might be some desire to change that at some point
        ///   
        /// </summary>
        public RibbonTabModel()
        {
            Groups = new List<RibbonTabGroupModel>();
        }

        public delegate void tabSetSelected(string viewModelName);
        public string Name { get; set; }
        /// <summary>
        /// This delegate is stored here but never called from this class.
        /// </summary>
        public tabSetSelected tabSelectedAction;
        
        [ObservableProperty]
        private bool isTabSelected;

        public virtual List<RibbonTabGroupModel> Groups { get; private set; }

        /// <summary>
        /// Empties each group before dropping the list, so anything still holding a group sees it
        /// empty too.
        /// </summary>
        public void Clear()
        {
            foreach(RibbonTabGroupModel group in Groups)
            {
                group.Clear();
            }
            Groups.Clear();
        }
    }

    public partial class RibbonContextualTabModel : RibbonTabModel, IContextuallyVisible
    {
        public RibbonContextualTabModel() : base()
        {
        }

        /// <summary>
        /// Starts as false, so a contextual tab stays hidden until its updater sets it.
        /// </summary>
        [ObservableProperty]
        private bool isVisible;

        public virtual  void UpdateVisibility(object obj)
        {
            visibilityUpdater?.Invoke(obj);
        }

        public Action<object> visibilityUpdater { get; set; }

        /// <summary>
        /// This function is called when the IsVisible property changes to the indicated value.
        /// In the case where the tab becomes invisible, the isTabSelected value must get set to false,
        /// or else the Ribbon does not behave correctly.
        /// 
        /// This is the best place to make sure that there is not a "state" in the ribbon visualizer that
        /// gets locked in and cannot be toggled.
        /// </summary>
        /// <param name="value"></param>
        partial void OnIsVisibleChanged(bool value)
        {
            // Deselects a tab as it hides so it cannot stay selected while out of view.
            if (!value)
                if (this.IsTabSelected)
                    this.IsTabSelected = false;
        }
    }
}
