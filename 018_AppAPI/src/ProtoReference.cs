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
    }

    /// <summary>
    /// The objects of this process by their ID. Cells are held weakly: an object that no reference
    /// holds any more drops out.
    /// </summary>
    internal static class ReferenceRegistry
    {
        private static readonly ConcurrentDictionary<string, WeakReference<ReferenceCell>> cells = new(StringComparer.Ordinal);
        private static int registrationsSinceSweep;

        public static void Register(ReferenceID id, ReferenceCell cell)
        {
            cells[id.ID] = new WeakReference<ReferenceCell>(cell);
            if (Interlocked.Increment(ref registrationsSinceSweep) >= 1024)
            {
                registrationsSinceSweep = 0;
                foreach (var pair in cells)
                {
                    if (!pair.Value.TryGetTarget(out _))
                        cells.TryRemove(pair);
                }
            }
        }

        public static ReferenceCell? Find(ReferenceID? id)
        {
            if (id?.ID is null) return null;
            if (cells.TryGetValue(id.ID, out var weak) && weak.TryGetTarget(out var cell) && cell.HasValue)
                return cell;
            return null;
        }
    }

    /// <summary>
    /// A reference to one object of the model. Only its ID crosses the API or goes into a file;
    /// equality and hashing follow the ID, so a reference read back or received from a script
    /// equals the one the project holds. A reference that arrives without its object (read from a
    /// message) finds it by ID among the objects of this process the first time Value is asked.
    /// </summary>
    [ProtoContract]
    public sealed class ProtoReference<T> : IEquatable<ProtoReference<T>>
    {
        [ProtoMember(1)] public ReferenceID ID { get; private set; }

        private ReferenceCell cell = new ReferenceCell();

        private ProtoReference()
        {
            ID = new ReferenceID();
        }

        private ProtoReference(ReferenceID id)
        {
            ID = id;
        }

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
