/*
 * Holds one named kinematic analysis result: a critical count, a total count and a percent
 * critical value, each observable and settable after construction, while the name stays fixed.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DipsProject.ViewModels.Legends
{
    public partial class KinematicAnalysisItemVM : ObservableObject
    {
        public string Name { get; }
        [ObservableProperty] private int critical;
        [ObservableProperty] private int total;
        [ObservableProperty] private double percentCritical;

        /// <summary>
        /// The percentage is stored as given rather than derived from critical and total.
        /// </summary>
        public KinematicAnalysisItemVM(string name, int critical, int total, double percentCritical)
        {
            Name = name;
            Critical = critical;
            Total = total;
            PercentCritical = percentCritical;
        }
    }
}
