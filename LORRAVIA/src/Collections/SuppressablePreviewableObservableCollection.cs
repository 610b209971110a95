using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LORRAVIA
{
    /// <summary>
    /// An ObservableCollection that raises PreviewCollectionChanged for each change before its
    /// CollectionChanged, so a ReadOnlySuppressablePreviewableObservableCollection over it can
    /// pass changes on while it holds back (suppresses) its own notifications.
    /// </summary>
    public class SuppressablePreviewableObservableCollection<T> : ObservableCollection<T>
    {
        public event NotifyCollectionChangedEventHandler PreviewCollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            PreviewCollectionChanged?.Invoke(this, e);
            base.OnCollectionChanged(e);
        }
    }
}
