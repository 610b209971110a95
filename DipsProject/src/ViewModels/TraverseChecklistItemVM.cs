/*
 * One row of a traverse checklist: a reference to an orientation data set together with an
 * observable checked flag.
 */
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;

namespace DipsProject.ViewModels
{
    public partial class TraverseChecklistItemVM : ObservableObject
    {
        public readonly ProtoReference<OrientationDataSet> Traverse;

        [ObservableProperty] private bool isChecked;

        public TraverseChecklistItemVM(ProtoReference<OrientationDataSet> traverse, bool isChecked)
        {
            Traverse = traverse;
            IsChecked = isChecked;
        }

        /// <summary>
        /// The reference is resolved each time Name is read, so the row shows the data set's
        /// current name.
        /// </summary>
        public string Name => Traverse.Value().Name; 
    }
}
