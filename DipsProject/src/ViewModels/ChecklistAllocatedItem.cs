/*
 * Holds one checklist row: a text value, whether it is ticked, and how many poles share that
 * value. Only the tick raises a change notice; the name and count are set once at construction.
 */
using System.ComponentModel;


namespace DipsProject.ViewModels
{
    public class ChecklistAllocatedItem : INotifyPropertyChanged
    {
        public ChecklistAllocatedItem(string name, bool isChecked, int count)
        {
            Name = name;
            IsChecked = isChecked;
            Count = count;
        }

        public string Name { get; set; }

        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // The notice fires only on a real change, so setting the same value again stays
                // silent.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        public int Count { get; }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
