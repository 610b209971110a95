// Stands in for the collection helpers of DevExpress.Mvvm.Native (ToObservableCollection) and
// DevExpress.Xpf.CodeView (AddRange) that the project's view models call.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DevExpress.Mvvm.Native
{
    public static class EnumerableExtensions
    {
        /// <summary>A new ObservableCollection holding the items in order.</summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new ObservableCollection<T>(source);
    }
}

namespace DevExpress.Xpf.CodeView
{
    public static class CollectionExtensions
    {
        /// <summary>Adds the items one by one, in order (an observable collection raises one change for each).</summary>
        public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> items)
        {
            foreach (T item in items)
                target.Add(item);
        }
    }
}

namespace DevExpress.Xpf.CodeView.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>Adds the items one by one, in order.</summary>
        public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> items) => DevExpress.Xpf.CodeView.CollectionExtensions.AddRange(target, items);
    }
}
