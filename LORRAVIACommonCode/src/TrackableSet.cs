/*
 * Extension methods that subscribe add and remove handlers to a trackable set or list and return a
 * disposable that unsubscribes them. With the default style, the add handler is first called for
 * every existing item, so the caller sees the same sequence as if it had been subscribed from the
 * start.
 */
using System;

namespace LORRAVIA.CommonCode;

public static class TrackableSet
{
    public enum eTrackStyle
    {
        AllCurrentAndNewItems,
        OnlyNewItems,
    }

    public static IDisposable TrackSet<T>(this ITrackableSet<T> set, Action<T> addHandler, Action<T> removeHandler,
        eTrackStyle style = eTrackStyle.AllCurrentAndNewItems)
    {
        if (style == eTrackStyle.AllCurrentAndNewItems)
        {
            foreach (var item in set.GetAllTrackedStates)
            {
                addHandler.Invoke(item);
            }
        }

        set.Added += addHandler;
        // The remove handler hooks the before-removal event, so it runs while the item is still in
        // the set.
        set.Removing += removeHandler;

        return new Detacher<T>(set, addHandler, removeHandler);
    }

    public static IDisposable TrackSet<T>(this ITrackableList<T> set, Action<T, int> addHandler,
        Action<T, int> removeHandler,
        eTrackStyle style = eTrackStyle.AllCurrentAndNewItems)
    {
        if (style == eTrackStyle.AllCurrentAndNewItems)
        {
            // Replayed items get their position in enumeration order, counting from 0.
            var index = 0;
            foreach (var item in set.GetAllTrackedStates)
            {
                addHandler.Invoke(item, index);
                ++index;
            }
        }

        // Uses the ordered events so the handlers receive the item's position.
        set.OrderedAdded += addHandler;
        set.OrderedRemoving += removeHandler;

        return new DetacherList<T>(set, addHandler, removeHandler);
    }

    private sealed class Detacher<T> : IDisposable
    {
        private ITrackableSet<T> toDetachFrom;
        private Action<T> addHandler;
        private Action<T> removeHandler;

        public Detacher(ITrackableSet<T> toDetachFrom, Action<T> addHandler, Action<T> removeHandler)
        {
            this.toDetachFrom = toDetachFrom;
            this.addHandler = addHandler;
            this.removeHandler = removeHandler;
        }

        /// <summary>
        /// Detaches the same delegate instances that were attached. Existing items are not passed
        /// to the remove handler.
        /// </summary>
        public void Dispose()
        {
            toDetachFrom.Added -= addHandler;
            toDetachFrom.Removing -= removeHandler;
        }
    }

    private sealed class DetacherList<T> : IDisposable
    {
        private ITrackableList<T> toDetachFrom;
        private Action<T, int> addHandler;
        private Action<T, int> removeHandler;

        public DetacherList(ITrackableList<T> toDetachFrom, Action<T, int> addHandler, Action<T, int> removeHandler)
        {
            this.toDetachFrom = toDetachFrom;
            this.addHandler = addHandler;
            this.removeHandler = removeHandler;
        }

        public void Dispose()
        {
            toDetachFrom.OrderedAdded -= addHandler;
            toDetachFrom.OrderedRemoving -= removeHandler;
        }
    }
}
