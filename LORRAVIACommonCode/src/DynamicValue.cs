/*
 * Builds small reactive values: each DynamicValue exposes a current Value and a ValueChanged
 * event. The static DynamicValue class wraps sources such as INotifyPropertyChanged properties,
 * messenger messages and constants, and offers combinators (Map, Bind, MapWithSubChange, And,
 * CachedDV) that subscribe to upstream ValueChanged events in their constructors and raise their
 * own. Most derived values recompute Value from their source on every read. The messenger-backed
 * and cached values store the latest pushed value instead. DynamicValueTracker calls a handler
 * with the current value, subscribes it, and on Dispose unsubscribes it and disposes the tracked
 * value when that value is IDisposable.
 */
namespace LORRAVIA.CommonCode;

using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using CSharpFunctionalExtensions;

/// <summary>
///     A value that my chance with time. If you need to know when this value changes, use the
///     DynamicValueTracker returned by the <see cref="DynamicValue.Track{T}" /> helper extension. It will manage
///     disposing for you effectively, but if you choose to do it manually, dont forget to dispose the returned value
///     when the tracking is no longer needed otherwise you will leak memory.
///     WARNING! SOME DYNAMIC VALUE INSTANCES CHIAN THROUGH WEAK REFS, SO THE IS POSSIBLE THAT THIS VALUE WILL BE
///     COLLECTED IF NOT USED. THE NAMING INTERFACE OF THESE CHAINS SHOULD MAKE THIS CLEAR, BUT JUST BE AWARE CONSTRUCTING
///     DYNAMIC VALUES WITHOUT STORING ANY REFERENCE MAY LEAVE THEM DEAD.
/// </summary>
public interface DynamicValue<out T>
{
    public T Value { get; }

    /// <summary>
    ///     Warning: This event may not fire for every change!
    /// </summary>
    public event Action<T> ValueChanged;
}

/// <summary>
/// Implementations are nested here and handed out through the extension methods below; only
/// INotifyPropertyDynamicValue is public.
/// </summary>
public static class DynamicValue
{
    /// <summary>
    /// Value calls getter on every read rather than storing a snapshot, so it always reflects the
    /// source object at that moment.
    /// </summary>
    public class INotifyPropertyDynamicValue<T> : DynamicValue<T>
    {
        private readonly INotifyPropertyChanged source;
        private readonly string name;
        private readonly Func<T> getter;

        public INotifyPropertyDynamicValue(INotifyPropertyChanged source, string name, Func<T> getter)
        {
            this.source = source;
            this.name = name;
            this.getter = getter;
            // Nothing in this class removes this subscription, so the source keeps this adapter
            // reachable for as long as the source lives.
            source.PropertyChanged += PropertyChanged;
        }

        public T Value
        {
            get => getter();
        }

        public event Action<T> ValueChanged;


        private void PropertyChanged(object? o, PropertyChangedEventArgs e)
        {
            // Events for other property names are ignored, and a null PropertyName matches only
            // when name is null too.
            if (e.PropertyName == name) ValueChanged?.Invoke(getter());
        }
    }

    /// <summary>
    /// Value starts as originalVal and is replaced by the Value of each received K message, so
    /// until the first message it is whatever the caller passed in.
    /// </summary>
    private class ValueChangedMessageDynamicValue<T, K> : DynamicValue<T> where K : ValueChangedMessage<T>
    {
        public T Value { get; private set; }

        public event Action<T> ValueChanged;

        public ValueChangedMessageDynamicValue(IMessenger messenger, T originalVal)
        {
            Value = originalVal;
            // This object is registered as the recipient, and nothing in this class unregisters
            // it.
            messenger.Register<K>(this, handle);
        }

        private void handle(object o, K message)
        {
            Value = message.Value;
            ValueChanged?.Invoke(Value);
        }
    }

    /// <summary>
    /// The whole message object becomes the value; the class constraint matches IMessenger's
    /// requirement that message types be reference types.
    /// </summary>
    private class MessageRaisedDynamicValue<TMessage> : DynamicValue<TMessage> where TMessage : class
    {
        public TMessage Value { get; private set; }

        public event Action<TMessage> ValueChanged;

        public MessageRaisedDynamicValue(IMessenger messenger, TMessage originalVal)
        {
            Value = originalVal;
            messenger.Register<TMessage>(this, handle);
        }

        private void handle(object o, TMessage message)
        {
            Value = message;
            ValueChanged?.Invoke(Value);
        }
    }

    /// <summary>
    /// ValueChanged exists only to satisfy the interface and is never raised, so a tracker receives
    /// just its initial call.
    /// </summary>
    private class ConstDynamicValue<T>(T originalVal) : DynamicValue<T>
    {
        public T Value { get; private set; } = originalVal;
        public event Action<T> ValueChanged;
    }

    private class MappedDynamicValue<T, K> : DynamicValue<K>, IDisposable
    {
        public K Value { get => mapFunc(source.Value); }

        public event Action<K> ValueChanged;

        private readonly DynamicValue<T> source;
        private readonly Func<T, K> mapFunc;

        public MappedDynamicValue(DynamicValue<T> source, Func<T, K> mapFunc)
        {
            this.source = source;
            this.mapFunc = mapFunc;
            source.ValueChanged += Changed;
        }

        /// <summary>
        /// The pushed val is ignored, and Value re-reads and re-maps the source: if the source
        /// changes to 3 and mapFunc is x =&gt; x * 2, listeners get 6.
        /// </summary>
        private void Changed(T val)
        {
            ValueChanged?.Invoke(Value);
        }

        public void Dispose()
        {
            source.ValueChanged -= Changed;
        }
    }

    /// <summary>
    /// Flattens a mapping that yields another DynamicValue: it forwards changes of the current
    /// inner value dest, and swaps dest for a fresh inner value whenever the source changes.
    /// </summary>
    private class BoundDynamicValue<T, K> : DynamicValue<K>, IDisposable
    {
        /// <summary>
        ///     NOT A WEAK REFERENCE: We tie our existence to destination.
        /// </summary>
        public K Value => dest.Value;


        public event Action<K> ValueChanged;

        private readonly DynamicValue<T> source;
        private readonly Func<T, DynamicValue<K>> mapFunc;
        private DynamicValue<K> dest;

        public BoundDynamicValue(DynamicValue<T> source, Func<T, DynamicValue<K>> mapFunc)
        {
            this.source = source;
            this.mapFunc = mapFunc;
            // mapFunc runs once here, eagerly, so an inner value exists before any change arrives.
            dest = mapFunc(source.Value);
            dest.ValueChanged += Changed;
            source.ValueChanged += Changed;
        }

        private void Changed(K val)
        {
            ValueChanged?.Invoke(val);
        }

        private void Changed(T val)
        {
            // The old inner value is detached before it is replaced; otherwise its later changes
            // would still be forwarded. The new inner value comes from source.Value, not from the
            // pushed val.
            dest.ValueChanged -= Changed;
            dest = mapFunc(source.Value);
            dest.ValueChanged += Changed;

            // Raised only after rewiring, so listeners read the new inner value.
            ValueChanged?.Invoke(Value);
        }

        /// <summary>
        /// Unhooks from the source and the current inner value; DynamicValueTracker calls this when it is disposed.
        /// </summary>
        public void Dispose()
        {
            source.ValueChanged -= Changed;
            dest.ValueChanged -= Changed;
        }
    }

    /// <summary>
    /// Beyond replacement of the source object, it also reacts to changes inside that object
    /// through the caller's subscribe and unSubscribe callbacks, which receive the object and the
    /// handler to attach or detach.
    /// </summary>
    private class MappedDynamicValueWithSubChange<T, K> : DynamicValue<K>, IDisposable
    {
        public K Value => mapFunc(source.Value);

        public event Action<K> ValueChanged;

        private readonly DynamicValue<T> source;
        private readonly Func<T, K> mapFunc;
        private readonly Action<T, Action> subscribe;
        private readonly Action<T, Action> unSubscribe;
        private T currentT;

        public MappedDynamicValueWithSubChange(DynamicValue<T> source, Action<T, Action> subscribe,
            Action<T, Action> unSubscribe,
            Func<T, K> mapFunc)
        {
            this.source = source;
            this.mapFunc = mapFunc;
            this.subscribe = subscribe;
            this.unSubscribe = unSubscribe;

            // currentT is set to the same object that RegisterSubEvent then receives, so the first
            // unSubscribe call is made on an object whose handler was never added; unSubscribe
            // must tolerate that.
            currentT = source.Value;
            RegisterSubEvent(source.Value);
            source.ValueChanged += Changed;
        }

        private void Changed(T val)
        {
            // Must run before currentT is updated, because RegisterSubEvent detaches from the old
            // currentT and attaches to val.
            RegisterSubEvent(val);
            currentT = val;
            ValueChanged?.Invoke(Value);
        }

        /// <summary>
        /// The same method group is handed to subscribe and unSubscribe; delegates built from the
        /// same method and target compare equal, so ordinary event removal finds the handler.
        /// </summary>
        private void Changed()
        {
            ValueChanged?.Invoke(Value);
        }

        private void RegisterSubEvent(T val)
        {
            // A null currentT skips unsubscribing, but val is passed to subscribe unchecked, so
            // subscribe can receive null.
            if (currentT != null) unSubscribe(currentT, Changed);

            subscribe(val, Changed);
        }

        public void Dispose()
        {
            source.ValueChanged -= Changed;
            if (currentT != null) unSubscribe(currentT, Changed);
        }
    }

    /// <summary>
    /// Like INotifyPropertyDynamicValue, but the watched object comes from another DynamicValue,
    /// and its PropertyChanged subscription moves to each new object the source produces.
    /// </summary>
    private class DynamicINotifyPropertyDynamicValue<T, K> : DynamicValue<K>
        where T : INotifyPropertyChanged
    {
        public K Value => getter(source.Value);

        public event Action<K> ValueChanged;

        private readonly DynamicValue<T> source;
        private readonly string name;
        private readonly Func<T, K> getter;
        private T currentT;

        public DynamicINotifyPropertyDynamicValue(DynamicValue<T> source, string name,
            Func<T, K> getter)
        {
            this.source = source;
            this.name = name;
            this.getter = getter;
            currentT = source.Value;
            hookupNewT(source.Value);
            source.ValueChanged += SourceChanged;
        }

        private void SourceChanged(T newValue)
        {
            hookupNewT(newValue);
            ValueChanged?.Invoke(Value);
        }

        private void hookupNewT(T newValue)
        {
            // On the constructor's call currentT already equals newValue, so this removal of a
            // not-yet-added handler does nothing before the handler is added.
            currentT.PropertyChanged -= PropertyChanged;
            currentT = newValue;
            currentT.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object? o, PropertyChangedEventArgs e)
        {
            // getter is applied to source.Value, not to the sender o.
            if (e.PropertyName == name) ValueChanged?.Invoke(getter(source.Value));
        }
    }

    /// <summary>
    /// map receives the whole Maybe, so it decides the output when no item is present;
    /// PropertyChanged is only hooked while an item is present.
    /// </summary>
    private class DynamicMaybeINotifyPropertyDynamic<T, K> : DynamicValue<K>
        where T : INotifyPropertyChanged
    {
        private readonly DynamicValue<Maybe<T>> source;
        private readonly Func<Maybe<T>, K> map;
        private readonly string propName;
        private Maybe<T> oldITP;

        public DynamicMaybeINotifyPropertyDynamic(
            DynamicValue<Maybe<T>> source,
            string propName,
            Func<Maybe<T>, K> map)
        {
            this.map = map;
            this.propName = propName;

            this.source = source;
            // The current item is watched from the start, so its property changes are reported
            // before the source first changes.
            oldITP = source.Value;
            if (oldITP.HasValue) oldITP.Value.PropertyChanged += PropertyChanged;
            source.ValueChanged += SourceChanged;
        }

        public K Value => map(source.Value);

        public event Action<K> ValueChanged;

        private void SourceChanged(Maybe<T> newVal)
        {
            // The previous item is detached before the new one is stored, so only the current item
            // can push property changes.
            if (oldITP.HasValue) oldITP.Value.PropertyChanged -= PropertyChanged;

            oldITP = newVal;
            if (oldITP.HasValue) oldITP.Value.PropertyChanged += PropertyChanged;

            ValueChanged?.Invoke(Value);
        }

        private void PropertyChanged(object? o, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == propName) ValueChanged?.Invoke(Value);
        }
    }

    public static DynamicValue<T> DynamicValueFromINotifyProperty<T>(this INotifyPropertyChanged source, string name,
        Func<T> getter)
    {
        return new INotifyPropertyDynamicValue<T>(source, name, getter);
    }

    public static DynamicValue<T> DynamicValueFromValueChangedMessage<T, K>(this IMessenger messenger, T originalVal)
        where K : ValueChangedMessage<T>
    {
        return new ValueChangedMessageDynamicValue<T, K>(messenger, originalVal);
    }

    public static DynamicValue<TMessage> DynamicValueFromMessage<TMessage>(this IMessenger messenger, TMessage originalVal) where TMessage : class
    {
        return new MessageRaisedDynamicValue<TMessage>(messenger, originalVal);
    }

    public static DynamicValue<T> DynamicValueFromConstant<T>(T originalVal)
    {
        return new ConstDynamicValue<T>(originalVal);
    }

    public static DynamicValue<K> Map<T, K>(this DynamicValue<T> toTrack, Func<T, K> mapFunc)
    {
        return new MappedDynamicValue<T, K>(toTrack, mapFunc);
    }

    public static DynamicValue<K> Bind<T, K>(this DynamicValue<T> toTrack, Func<T, DynamicValue<K>> mapFunc)
    {
        return new BoundDynamicValue<T, K>(toTrack, mapFunc);
    }

    public static DynamicValue<K> MapWithSubChange<T, K>(this DynamicValue<T> toTrack, Action<T, Action> subscribe,
        Action<T, Action> unSubscribe, Func<T, K> mapFunc)
    {
        return new MappedDynamicValueWithSubChange<T, K>(toTrack, subscribe, unSubscribe, mapFunc);
    }

    public static DynamicValue<K> DynamicValueFromDynamicINotifyProperty<T, K>(this DynamicValue<T> source,
        string name, Func<T, K> getter) where T : INotifyPropertyChanged
    {
        return new DynamicINotifyPropertyDynamicValue<T, K>(source, name, getter);
    }

    public static DynamicValue<K> DynamicValueFromDynamicMaybeINotify<T, K>(
        this DynamicValue<Maybe<T>> source, string propName, Func<Maybe<T>, K> map)
        where T : INotifyPropertyChanged
    {
        return new DynamicMaybeINotifyPropertyDynamic<T, K>(source, propName, map);
    }

    /// <summary>
    /// Value returns the stored copy without reading the source, so it only moves when the source
    /// raises ValueChanged; it is seeded once from source.Value at construction.
    /// </summary>
    private class CachedDynamicValue<T> : DynamicValue<T>
    {
        private DynamicValue<T> source;
        private T cachedVal;

        public CachedDynamicValue(DynamicValue<T> source)
        {
            this.source = source;
            source.ValueChanged += CacheValue;
            cachedVal = source.Value;
        }

        public T Value => cachedVal;

        private void CacheValue(T newValue)
        {
            cachedVal = newValue;
            ValueChanged?.Invoke(cachedVal);
        }

        public event Action<T> ValueChanged;
    }

    public static DynamicValue<T> CachedDV<T>(this DynamicValue<T> toCache)
    {
        return new CachedDynamicValue<T>(toCache);
    }

    /// <summary>
    /// A change in either operand raises the combination of both operands' current values, so each
    /// operand change produces one event.
    /// </summary>
    private class AndDynamicValue<T1, T2, O1> : DynamicValue<O1>
    {
        public O1 Value => outputMapper(op1.Value, op2.Value);

        public event Action<O1> ValueChanged;

        private readonly Func<T1, T2, O1> outputMapper;
        private readonly DynamicValue<T1> op1;
        private readonly DynamicValue<T2> op2;

        public AndDynamicValue(DynamicValue<T1> op1, DynamicValue<T2> op2, Func<T1, T2, O1> outputMapper)
        {
            this.op1 = op1;
            this.op2 = op2;
            this.outputMapper = outputMapper;
            op1.ValueChanged += x => ValueChanged?.Invoke(Value);
            op2.ValueChanged += x => ValueChanged?.Invoke(Value);
        }
    }

    public static DynamicValue<(T1, T2)> And<T1, T2>(this DynamicValue<T1> op1,
        DynamicValue<T2> op2)
    {
        return new AndDynamicValue<T1, T2, (T1, T2)>(op1, op2, (x, y) => (x, y));
    }

    private class AndDynamicValue<T1, T2, T3, O1> : DynamicValue<O1>
    {
        public O1 Value => outputMapper(op1.Value, op2.Value, op3.Value);

        public event Action<O1> ValueChanged;

        private readonly Func<T1, T2, T3, O1> outputMapper;
        private readonly DynamicValue<T1> op1;
        private readonly DynamicValue<T2> op2;
        private readonly DynamicValue<T3> op3;

        public AndDynamicValue(
            DynamicValue<T1> op1,
            DynamicValue<T2> op2,
            DynamicValue<T3> op3,
            Func<T1, T2, T3, O1> outputMapper)
        {
            this.op1 = op1;
            this.op2 = op2;
            this.op3 = op3;
            this.outputMapper = outputMapper;
            op1.ValueChanged += x => ValueChanged?.Invoke(Value);
            op2.ValueChanged += x => ValueChanged?.Invoke(Value);
            op3.ValueChanged += x => ValueChanged?.Invoke(Value);
        }
    }

    public static DynamicValue<(T1, T2, T3)> And<T1, T2, T3>(this DynamicValue<T1> op1,
        DynamicValue<T2> op2,
        DynamicValue<T3> op3)
    {
        return new AndDynamicValue<T1, T2, T3, (T1, T2, T3)>(op1, op2, op3, (x, y, z) => (x, y, z));
    }

    public static DynamicValueTracker<T> Track<T>(this DynamicValue<T> toTrack, Action<T> newValueHandler,
        bool delayFirstCall = false)
    {
        return new DynamicValueTracker<T>(toTrack, newValueHandler, delayFirstCall);
    }
}


/// <summary>
///     A DynamicValue tracker.
///     Upon construction will call the given call back with the current value unless delayed, and then will call it for
///     every dirty event on the given value.
///     Yes, you wanna use this.
/// </summary>
/// <typeparam name="T"></typeparam>
public readonly struct DynamicValueTracker<T> : IDisposable
{
    private readonly Action<T> newValueHandler;
    private readonly DynamicValue<T> toTrack;

    public DynamicValueTracker(DynamicValue<T> toTrack, Action<T> newValueHandler, bool delayFirstCall = false)
    {
        this.toTrack = toTrack;
        this.newValueHandler = newValueHandler;
        // A null handler skips the initial call, and adding null to the event has no effect. With
        // delayFirstCall set, the caller gets the first value only through FinalizeInitialization.
        if (!delayFirstCall && newValueHandler != null) newValueHandler(toTrack.Value);
        toTrack.ValueChanged += newValueHandler;
    }

    public void FinalizeInitialization()
    {
        // Invokes unconditionally, so calling it after a non-delayed construction delivers the
        // current value a second time.
        newValueHandler?.Invoke(toTrack.Value);
    }

    public void Dispose()
    {
        // toTrack is null for a default instance of this struct, in which case Dispose does
        // nothing.
        if (toTrack != null)
        {
            toTrack.ValueChanged -= newValueHandler;
            // Disposing the tracked value tears down the upstream subscriptions of a Map, Bind or
            // MapWithSubChange result.
            if (toTrack is IDisposable disp) disp.Dispose();
        }
    }

    public T ValueToTrack => toTrack.Value;
}
