using System.Collections.Specialized;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// This <seealso cref="ReadOnlySuppressablePreviewableObservableCollection{T}"/> should be bound to 
    /// by XAML for UI elements. 
    /// It subscribes to a change event <see cref="PreviewCollectionChanged"/> from <seealso cref="SuppressablePreviewableObservableCollection{T}"/>
    /// that is raised **before** its <seealso cref="ObservableCollection{T}.CollectionChanged"/> event is raised. 
    /// The <seealso cref="PreviewCollectionChanged"/> event allows observers to take action on the
    /// modified collection even when it is currently being suppressed.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ReadOnlySuppressablePreviewableObservableCollection<T> : System.Collections.ObjectModel.ReadOnlyObservableCollection<T>
    {
        /// <summary>
        /// Nesting depth of begin/end calls. Notifications stay held back while it is above zero,
        /// so each beginSuppressedActions must be matched by exactly one endSuppressedActions.
        /// </summary>
        private uint _suppressNotificationLevel = 0;

        /// <summary>
        /// Snapshot taken when the outermost suppression begins. It is null whenever nothing is
        /// suppressed.
        /// </summary>
        private T[] _preSuppressedCollection;

        public ReadOnlySuppressablePreviewableObservableCollection(SuppressablePreviewableObservableCollection<T> collection)
            : base(collection)
        {
            // The source collection's preview events reach observers through this wrapper, which
            // raises them with itself as sender.
            collection.PreviewCollectionChanged += OnPreviewCollectionChanged;
        }

        /// <summary>
        /// Determines whether or not collection changed notifications are suppressed
        /// and kept to a minimum.
        /// </summary>
        public bool SuppressNotification
        {
            get
            {
                // True for any nesting depth of one or more, so inner begin/end pairs never
                // release notifications early.
                return 0 < _suppressNotificationLevel;
            }
        }

        /// <summary>
        /// Retrieves the underlying collection as it was just before suppression begins.
        /// </summary>
        public T[] PreSuppressedCollection
        {
            get
            {
                // Null outside suppression. Observers should read it only between the outermost
                // begin and end.
                return _preSuppressedCollection;
            }
        }


        /// <summary>
        /// Suppress future firings of <seealso cref="ObservableCollection{Arc}.CollectionChanged"/> event
        /// until <seealso cref="endSuppressedActions"/> is called. Useful when preforming 
        /// a lot of modifications at once that need to be sent in one update.
        /// </summary>
        public void beginSuppressedActions()
        {
            // Only the outermost begin takes the snapshot and raises the preview Reset. Nested
            // begins only deepen the level, so the snapshot keeps the pre-bulk contents.
            if (_suppressNotificationLevel == 0)
            {
                //Make a copy
                _preSuppressedCollection = this.ToArray();

                //Signal that we **will** modify the collection
                PreviewCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));


                //Note: We've taken a snapshot of the collection contents here, i.e. the address of the elements in the collection. But 
                // changes to the elements themselves (i.e. _EleA.dist changed from 1 to 2) will be reflected by the snapshot array if the client queries it.
                // so just be aware that the snapshot contains addressess to the actual objects in the collection, not copies of them
            }

            // The level is raised after the preview is sent. Observers of that preview therefore
            // still see SuppressNotification as false.
            ++_suppressNotificationLevel;
        }

        /// <summary>
        /// Resume raising <seealso cref="ObservableCollection{Arc}.CollectionChanged"/> event.
        /// Call a manual change notification.
        /// </summary>
        public void endSuppressedActions()
        {
            // The level is unsigned. Calling this without a matching begin wraps it to
            // uint.MaxValue, which leaves notifications suppressed from then on.
            _suppressNotificationLevel--;
            
            // Only the outermost end publishes. One Reset replaces all the individual changes made
            // during the bulk edit.
            if (_suppressNotificationLevel == 0)
            {
                //Broadcast the Reset event
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

                //Clear the snapshot
                _preSuppressedCollection = null;
            }
        }

        /// <summary>
        /// Notification for preview of addition or removal of one or more items.
        /// Up to the person listening to this event to check <seealso cref="SuppressNotification"/>.
        /// </summary>
        public event NotifyCollectionChangedEventHandler PreviewCollectionChanged;
        protected void OnPreviewCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Forward this event, only if change notifications are not suppressed.
            if (!this.SuppressNotification)
            {
                // Raised with this wrapper as sender, not the source collection.
                PreviewCollectionChanged?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Occurs when the <see cref="ObservableCollection{T}"/> has changed.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // While suppressed, every change event from the base collection is dropped. Observers
            // learn of the changes only from the single Reset sent by endSuppressedActions.
            if (!this.SuppressNotification)
            {
                base.OnCollectionChanged(e);
            }
        }
    }
}
