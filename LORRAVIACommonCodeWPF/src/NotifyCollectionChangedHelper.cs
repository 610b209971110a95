/*
 * Extension that wraps an ObservableCollection<T> and its new-item and old-item callbacks in a
 * NotifyCollectionChangedHelper<T>, returned as an IDisposable for the caller to dispose.
 */
using LORRAVIA.CommonCode;
using System;
using System.Collections.ObjectModel;


namespace LORRAVIA.CommonCode_WPF
{
    public static class NotifyCollectionChangedHelper
    {
        public static IDisposable Subscribe<T>(this ObservableCollection<T> toSubscribeTo,  Action<T> handleNewItem, Action<T> handleOldItem)
        {
            return new NotifyCollectionChangedHelper<T>(toSubscribeTo, handleNewItem, handleOldItem);
        }
    }
}
