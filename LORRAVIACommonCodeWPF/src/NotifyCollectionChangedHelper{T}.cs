using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace LORRAVIA.CommonCode_WPF
{
    /// <summary>
    /// A subscription to an observable collection's changes: handleNewItem runs for each item
    /// added and handleOldItem for each item removed (a replace gives both; a reset counts every
    /// earlier item as removed and every present one as added). Disposing it ends the
    /// subscription.
    /// </summary>
    public sealed class NotifyCollectionChangedHelper<T> : IDisposable
    {
        private readonly ObservableCollection<T> collection;
        private readonly Action<T> handleNewItem;
        private readonly Action<T> handleOldItem;
        private List<T> snapshot;

        public NotifyCollectionChangedHelper(ObservableCollection<T> collection, Action<T> handleNewItem, Action<T> handleOldItem)
        {
            this.collection = collection;
            this.handleNewItem = handleNewItem;
            this.handleOldItem = handleOldItem;
            snapshot = collection.ToList();
            collection.CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (T item in snapshot)
                    handleOldItem(item);
                foreach (T item in collection)
                    handleNewItem(item);
            }
            else if (e.Action != NotifyCollectionChangedAction.Move)
            {
                foreach (T item in e.OldItems?.Cast<T>() ?? Enumerable.Empty<T>())
                    handleOldItem(item);
                foreach (T item in e.NewItems?.Cast<T>() ?? Enumerable.Empty<T>())
                    handleNewItem(item);
            }
            snapshot = collection.ToList();
        }

        public void Dispose()
        {
            collection.CollectionChanged -= OnCollectionChanged;
        }
    }
}
