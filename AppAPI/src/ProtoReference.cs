using System.Collections.Concurrent;
using ProtoBuf;

namespace AppAPI
{
    /// <summary>
    /// The identity of one object of the model: a GUID string, compared by value.
    /// </summary>
    [ProtoContract]
    public sealed class ReferenceID : IEquatable<ReferenceID>
    {
        [ProtoMember(1)] public string ID { get; set; } = string.Empty;

        public ReferenceID() { }

        public ReferenceID(string id)
        {
            ID = id;
        }

        public static ReferenceID NewID() => new ReferenceID(Guid.NewGuid().ToString());

        public bool Equals(ReferenceID? other) => other is not null && string.Equals(ID, other.ID, StringComparison.Ordinal);

        public override bool Equals(object? obj) => obj is ReferenceID other && Equals(other);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(ID ?? string.Empty);

        public override string ToString() => ID;
    }

    /// <summary>
    /// Holds the object a reference points at. Every reference to the same object shares one cell,
    /// so a value set through one of them is seen through all.
    /// </summary>
    internal sealed class ReferenceCell
    {
        public object? Value;
        public bool HasValue;
        /// <summary>
        /// Names this cell within this process, once a reference to it has been serialized.
        /// </summary>
        public long Handle;
    }

    /// <summary>
    /// The cells of this process, by the ID of their object and by handle. Cells are held weakly:
    /// an object that no reference holds any more drops out.
    /// </summary>
    internal static class ReferenceRegistry
    {
        /// <summary>
        /// Marks the handles of this process, so a handle written by another process is never
        /// taken for one of ours.
        /// </summary>
        public static readonly string ProcessToken = Guid.NewGuid().ToString("N");

        private static readonly ConcurrentDictionary<string, WeakReference<ReferenceCell>> cellsByID = new(StringComparer.Ordinal);
        private static readonly ConcurrentDictionary<long, WeakReference<ReferenceCell>> cellsByHandle = new();
        private static long lastHandle;
        private static int registrationsSinceSweep;

        [ThreadStatic] private static int fileWriteDepth;
        [ThreadStatic] private static List<IUnboundReference>? readScope;

        public static void Register(ReferenceID id, ReferenceCell cell)
        {
            cellsByID[id.ID] = new WeakReference<ReferenceCell>(cell);
            SweepNowAndThen();
        }

        private static void SweepNowAndThen()
        {
            if (Interlocked.Increment(ref registrationsSinceSweep) >= 1024)
            {
                registrationsSinceSweep = 0;
                Sweep(cellsByID);
                Sweep(cellsByHandle);
            }
        }

        private static void Sweep<TKey>(ConcurrentDictionary<TKey, WeakReference<ReferenceCell>> cells) where TKey : notnull
        {
            foreach (var pair in cells)
            {
                if (!pair.Value.TryGetTarget(out _))
                    cells.TryRemove(pair);
            }
        }

        /// <summary>
        /// The cell last given an object under this ID.
        /// </summary>
        public static ReferenceCell? Find(ReferenceID? id)
        {
            if (id?.ID is null) return null;
            if (cellsByID.TryGetValue(id.ID, out var weak) && weak.TryGetTarget(out var cell) && cell.HasValue)
                return cell;
            return null;
        }

        public static long HandleOf(ReferenceCell cell)
        {
            if (cell.Handle == 0)
            {
                lock (cell)
                {
                    if (cell.Handle == 0)
                    {
                        long handle = Interlocked.Increment(ref lastHandle);
                        cellsByHandle[handle] = new WeakReference<ReferenceCell>(cell);
                        cell.Handle = handle;
                        SweepNowAndThen();
                    }
                }
            }
            return cell.Handle;
        }

        public static ReferenceCell? FindByHandle(string? token, long handle)
        {
            if (handle == 0 || token != ProcessToken) return null;
            return cellsByHandle.TryGetValue(handle, out var weak) && weak.TryGetTarget(out var cell) ? cell : null;
        }

        /// <summary>
        /// While a file is written, references carry their ID alone: a handle means nothing to
        /// the process that reads the file.
        /// </summary>
        public static bool WritingFile => fileWriteDepth > 0;

        public static IDisposable BeginFileWrite()
        {
            fileWriteDepth++;
            return new Scope(() => fileWriteDepth--);
        }

        /// <summary>
        /// While a file is read, the references read inside its objects are gathered; when the
        /// file is done, each is bound to the object of the same ID read with that file.
        /// </summary>
        public static IDisposable BeginFileRead()
        {
            var outer = readScope;
            var scope = readScope = new List<IUnboundReference>();
            return new Scope(() =>
            {
                readScope = outer;
                var bound = new Dictionary<ReferenceID, ReferenceCell>();
                foreach (var reference in scope)
                {
                    if (reference.Cell.HasValue)
                        bound[reference.ReferenceID] = reference.Cell;
                }
                foreach (var reference in scope)
                {
                    if (!reference.Cell.HasValue && bound.TryGetValue(reference.ReferenceID, out var cell))
                        reference.Cell = cell;
                }
            });
        }

        public static void ReadInScope(IUnboundReference reference) => readScope?.Add(reference);

        private sealed class Scope(Action end) : IDisposable
        {
            private Action? end = end;

            public void Dispose()
            {
                end?.Invoke();
                end = null;
            }
        }
    }

    internal interface IUnboundReference
    {
        ReferenceID ReferenceID { get; }
        ReferenceCell Cell { get; set; }
    }

    /// <summary>
    /// A reference to one object of the model. Its ID crosses the API and goes into the files;
    /// equality and hashing follow the ID, so a reference read back or received from a script
    /// equals the one the project holds. A copy made by serializing within this process (a deep
    /// clone, or a reference sent to a script and back) points at the very same object; a
    /// reference read from a file points at the object read with it; any other finds the object
    /// of its ID among those of this process the first time Value is asked.
    /// </summary>
    [ProtoContract]
    public sealed class ProtoReference<T> : IEquatable<ProtoReference<T>>, IUnboundReference
    {
        [ProtoMember(1)] public ReferenceID ID { get; private set; }

        private ReferenceCell cell = new ReferenceCell();
        private string? receivedToken;
        private long receivedHandle;

        private ProtoReference()
        {
            ID = new ReferenceID();
        }

        private ProtoReference(ReferenceID id)
        {
            ID = id;
        }

        [ProtoMember(2)]
        private string? HandleToken
        {
            get => ReferenceRegistry.WritingFile ? null : HasOwnCell ? ReferenceRegistry.ProcessToken : receivedToken;
            set => receivedToken = value;
        }

        [ProtoMember(3)]
        private long HandleNumber
        {
            get => ReferenceRegistry.WritingFile ? 0 : HasOwnCell ? ReferenceRegistry.HandleOf(cell) : receivedHandle;
            set => receivedHandle = value;
        }

        /// <summary>
        /// True once this reference knows its object's cell here (not only a handle it was sent).
        /// </summary>
        private bool HasOwnCell => cell.HasValue || receivedHandle == 0;

        [ProtoAfterDeserialization]
        private void AfterDeserialization()
        {
            var found = ReferenceRegistry.FindByHandle(receivedToken, receivedHandle);
            if (found is not null)
            {
                cell = found;
                receivedToken = null;
                receivedHandle = 0;
            }
            else
            {
                ReferenceRegistry.ReadInScope(this);
            }
        }

        ReferenceID IUnboundReference.ReferenceID => ID;
        ReferenceCell IUnboundReference.Cell { get => cell; set => cell = value; }

        /// <summary>
        /// A new reference, with a new ID, to the given object.
        /// </summary>
        public static ProtoReference<T> Create(T value)
        {
            var reference = new ProtoReference<T>(ReferenceID.NewID());
            reference.SetValue(value);
            return reference;
        }

        /// <summary>
        /// The object referred to; default when the reference is bound to nothing of type T.
        /// </summary>
        public T Value()
        {
            if (!cell.HasValue)
            {
                var found = ReferenceRegistry.Find(ID);
                if (found is not null) cell = found;
            }
            return cell.Value is T value ? value : default!;
        }

        /// <summary>
        /// Points this reference, and every reference sharing its object, at a new object.
        /// </summary>
        public void SetValue(T value)
        {
            cell.Value = value;
            cell.HasValue = true;
            ReferenceRegistry.Register(ID, cell);
        }

        public bool Equals(ProtoReference<T>? other) => other is not null && ID.Equals(other.ID);

        public override bool Equals(object? obj) => obj is ProtoReference<T> other && Equals(other);

        public override int GetHashCode() => ID.GetHashCode();

        public static bool operator ==(ProtoReference<T>? a, ProtoReference<T>? b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ProtoReference<T>? a, ProtoReference<T>? b) => !(a == b);

        public override string ToString() => ID.ID;
    }
}
