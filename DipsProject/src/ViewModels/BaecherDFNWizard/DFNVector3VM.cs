/*
 * A plain observable vector of three doubles. Each setter goes through SetProperty, so
 * PropertyChanged with the name X, Y or Z is raised only when the new value differs from the old.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DipsProject.ViewModels.BaecherDFNWizard
{
    public class DFNVector3VM : ObservableObject
    {
        private double _x;
        private double _y;
        private double _z;

        public DFNVector3VM(double x = 0, double y = 0, double z = 0)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public double X
        {
            get { return _x; }
            set { SetProperty(ref _x, value); }
        }

        public double Y
        {
            get { return _y; }
            set { SetProperty(ref _y, value); }
        }

        public double Z
        {
            get { return _z; }
            set { SetProperty(ref _z, value); }
        }
    }
}
