/*
 * Holds the legend table's rows in an observable collection, so bound views see each added or
 * removed row.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DipsProject.ViewModels.Legends
{
    public class DfnLegendTableVM : ObservableObject
    {
        public ObservableCollection<DfnLegendTableRowVM> Rows { get; } = new();
    }
}
