/*
 * Holds a list of set references for display and tracks which one is chosen, with each item shown
 * by its set's ID.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;

namespace DipsProject.ViewModels
{
    /// <summary>
    /// this viewmodel holds a list of sets, and manages which is the "selected" one
    /// </summary>
    public partial class SetListVM : ObservableObject
    {
        public SetListVM(IList<SetItemVM> setList)
        {
            // The items are copied into a new collection, so adding or removing here leaves the
            // caller's list unchanged.
            Sets = new ObservableCollection<SetItemVM>(setList);
        }

        //properties
        public ObservableCollection<SetItemVM> Sets { get; }

        /// <summary>
        /// Stays null until something assigns it.
        /// </summary>
        [ObservableProperty]
        private SetItemVM selectedSet;
    }

    public class SetItemVM
    {
        public readonly ProtoReference<SetEntityInfo> SetEntityInfo;


        public SetItemVM(ProtoReference<SetEntityInfo> item)
        {
            SetEntityInfo = item;
        }

        public override string ToString()
        {
            return SetEntityInfo.Value().ID;
        }
    }
}
