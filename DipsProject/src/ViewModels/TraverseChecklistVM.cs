/*
 * Builds a checklist over a list of traverse references. It has commands that check or uncheck
 * every row, and a query that returns the references of the checked rows.
 */
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace DipsProject.ViewModels
{
    public class TraverseChecklistVM : ObservableObject
    {
        public TraverseChecklistVM(IList<ProtoReference<OrientationDataSet>> traverseList)
        {
            // Every row starts unchecked, in the order of traverseList. The elements are copied
            // into a new collection, so later changes to traverseList aren't seen here.
            TraverseChecklist = new ObservableCollection<TraverseChecklistItemVM>(traverseList.Select(x => new TraverseChecklistItemVM(x, false)));
            SelectAllCommand = new RelayCommand(SelectAll);
            UnselectAllCommand = new RelayCommand(UnselectAll);
        }
        public ObservableCollection<TraverseChecklistItemVM> TraverseChecklist { get; }

        /// <summary>
        /// This is deferred LINQ: the filter runs when the result is enumerated, so it reflects the
        /// check states at that moment, not at the time of the call.
        /// </summary>
        public IEnumerable<ProtoReference<OrientationDataSet>> GetSelectedTraverses() =>
            TraverseChecklist.Where(i => i.IsChecked).Select(i => i.Traverse);

        public ICommand SelectAllCommand { get; }
        public ICommand UnselectAllCommand { get; }

        private void SelectAll()
        {
            foreach(var flowElement in TraverseChecklist)
            {
                flowElement.IsChecked = true;
            }
            // Each row raises its own IsChecked change. This extra notification is for bindings on
            // the collection property itself.
            OnPropertyChanged(nameof(TraverseChecklist));
        }
        private void UnselectAll()
        {
            foreach (var flowElement in TraverseChecklist)
            {
                flowElement.IsChecked = false;
            }
            OnPropertyChanged(nameof(TraverseChecklist));
        }
    }
}
