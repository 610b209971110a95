/*
 * Wraps one RSLog test hole as a checkable list row: IsChecked raises PropertyChanged only when
 * its value changes, and the other properties read through to the wrapped hole.
 */
using System.ComponentModel;

namespace DipsProject.ImportRSLog
{
    public class TestHoleChecklistItemVM : INotifyPropertyChanged
    {
        public readonly RSLogTestHole TestHole;
        bool _isChecked = false;

        public TestHoleChecklistItemVM(RSLogTestHole testHole,  bool isChecked)
        {
            this.TestHole = testHole;
            // Set through the property, but nothing can be subscribed yet during construction, so
            // no notification reaches anyone.
            this.IsChecked = isChecked;
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        public string Name => this.TestHole.Name;
        /// <summary>
        /// Linear holes show their own trend and plunge; other holes show null for both, because
        /// their orientation comes from a verticality log.
        /// </summary>
        public string Verticality => TestHole.IsLinear ? "Simple Plumbness" : "Verticality Log";
        public double? Trend => TestHole.IsLinear ? TestHole.Trend : null;
        public double? Plunge => TestHole.IsLinear ? TestHole.Plunge : null;
        public double? Depth => TestHole.Depth;
        public string InvestigationDate => this.TestHole.StartDate;
        public double? Longitude => this.TestHole.Longitude;
        public double? Latitude => this.TestHole.Latitude;
        public double? Elevation => this.TestHole.Elevation;
        public double? X => this.TestHole.Easting;
        public double? Y => this.TestHole.Northing;
        /// <summary>
        /// A null discontinuity list counts as zero, so such a hole alone cannot enable Finish.
        /// </summary>
        public int DiscontinuityCount => TestHole.Discontinuities?.Count ?? 0;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
