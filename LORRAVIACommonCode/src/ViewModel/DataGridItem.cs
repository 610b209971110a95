using System;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace LORRAVIA.CommonCode.ViewModel
{
    /// <summary>
    /// One row of a property grid: a header and category, and a value read and written through
    /// the owner's accessors. A value that fails the check is not written and its message stays in
    /// Error; the row follows the owner's change notifications for its property.
    /// </summary>
    public class DataGridItem : ObservableObject
    {
        private readonly Action<object> setValue;
        private readonly Func<object> getValue;
        private readonly Func<object, string?>? validate;
        private string? error;

        public DataGridItem(string header, INotifyPropertyChanged source, string propertyName, string category,
            Action<object> setValue, Func<object> getValue, Func<object, string?>? validate = null)
        {
            Header = header;
            PropertyName = propertyName;
            Category = category;
            this.setValue = setValue;
            this.getValue = getValue;
            this.validate = validate;
            source.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == propertyName) OnPropertyChanged(nameof(Value));
            };
        }

        public string Header { get; }

        public string PropertyName { get; }

        public string Category { get; }

        public object Value
        {
            get => getValue();
            set
            {
                Error = validate?.Invoke(value);
                if (Error == null) setValue(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The message of the last rejected value; null when the last value was accepted.
        /// </summary>
        public string? Error
        {
            get => error;
            private set => SetProperty(ref error, value);
        }
    }
}
