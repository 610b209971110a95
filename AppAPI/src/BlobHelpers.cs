using ProtoBuf;

namespace AppAPI
{
    /// <summary>
    /// One labelled section of a file: gives its blobs when the file is written and takes the
    /// blobs carrying its label when the file is read.
    /// </summary>
    public abstract class FileBlobHelper
    {
        public string Label { get; }
        public FileVersion Version { get; }

        protected FileBlobHelper(string label, FileVersion version, BlobHelperMap map)
        {
            Label = label;
            Version = version;
            map.Register(this);
        }

        internal abstract IEnumerable<Blob> GetBlobs();

        internal abstract void ReadBlob(byte[] data);

        protected Blob MakeBlob(byte[] data) => new Blob
        {
            header = new BlobHeader(Label, Version, data.Length),
            data = data,
        };

        protected static byte[] Serialize<TValue>(TValue value)
        {
            using var ms = new MemoryStream();
            using (ReferenceRegistry.BeginFileWrite())
                Serializer.Serialize(ms, value);
            return ms.ToArray();
        }

        protected static TValue Deserialize<TValue>(byte[] data)
        {
            using var ms = new MemoryStream(data, writable: false);
            return Serializer.Deserialize<TValue>(ms);
        }
    }

    /// <summary>
    /// The sections of one kind of file, by label, in the order they were made: the order in which
    /// they are written.
    /// </summary>
    public sealed class BlobHelperMap
    {
        private readonly List<FileBlobHelper> helpers = new();
        private readonly Dictionary<string, FileBlobHelper> helpersByLabel = new(StringComparer.Ordinal);

        internal void Register(FileBlobHelper helper)
        {
            if (helpersByLabel.ContainsKey(helper.Label))
                throw new ArgumentException($"A section labelled '{helper.Label}' is already in this file.", nameof(helper));
            helpersByLabel.Add(helper.Label, helper);
            helpers.Add(helper);
        }

        public IEnumerable<Blob> GetAllBlobs() => helpers.SelectMany(h => h.GetBlobs());

        /// <summary>
        /// Reads byteLengthOfBlob bytes from the stream and gives them to the section with that
        /// label. A label with no section is skipped and gives false.
        /// </summary>
        public bool TryReadBlob(string blobType, int byteLengthOfBlob, Stream s)
        {
            var data = new byte[byteLengthOfBlob];
            int read = 0;
            while (read < byteLengthOfBlob)
            {
                int n = s.Read(data, read, byteLengthOfBlob - read);
                if (n == 0)
                    throw new InvalidOperationException($"The file ends inside blob '{blobType}'.");
                read += n;
            }

            if (!helpersByLabel.TryGetValue(blobType, out var helper))
                return false;
            helper.ReadBlob(data);
            return true;
        }
    }

    /// <summary>
    /// A section holding one value in protobuf. A null value writes no blob, and a file without
    /// the blob reads back as null.
    /// </summary>
    public sealed class FileBlobHelperWithProtoSerialization<T> : FileBlobHelper
    {
        public T FileBlobValue { get; set; }

        public FileBlobHelperWithProtoSerialization(string label, FileVersion version, BlobHelperMap map)
            : base(label, version, map)
        {
        }

        internal override IEnumerable<Blob> GetBlobs()
        {
            if (FileBlobValue is null) yield break;
            yield return MakeBlob(Serialize(FileBlobValue));
        }

        internal override void ReadBlob(byte[] data)
        {
            FileBlobValue = Deserialize<T>(data);
        }
    }

    /// <summary>
    /// A section holding bytes as they are.
    /// </summary>
    public sealed class FileBlobHelperWithRawBytes : FileBlobHelper
    {
        public byte[]? FileBlobValue { get; set; }

        public FileBlobHelperWithRawBytes(string label, FileVersion version, BlobHelperMap map)
            : base(label, version, map)
        {
        }

        internal override IEnumerable<Blob> GetBlobs()
        {
            if (FileBlobValue is null) yield break;
            yield return MakeBlob(FileBlobValue);
        }

        internal override void ReadBlob(byte[] data)
        {
            FileBlobValue = data;
        }
    }

    /// <summary>
    /// The objects behind a list of references: one blob per reference, holding its ID and its
    /// object. The list itself (IDs only) is another section, written first; when a blob of this
    /// section is read, the reference with its ID in that list is pointed at the object read.
    /// </summary>
    public sealed class ProtoReferenceBlobHelper<T> : FileBlobHelper
    {
        private readonly Func<List<ProtoReference<T>>?> getReferences;

        public ProtoReferenceBlobHelper(string label, FileVersion version, Func<List<ProtoReference<T>>?> getReferences, BlobHelperMap map)
            : base(label, version, map)
        {
            this.getReferences = getReferences;
        }

        internal override IEnumerable<Blob> GetBlobs()
        {
            var references = getReferences();
            if (references is null) yield break;
            foreach (var reference in references)
            {
                yield return MakeBlob(Serialize(new ReferencedObject { ID = reference.ID, Value = reference.Value() }));
            }
        }

        internal override void ReadBlob(byte[] data)
        {
            var item = Deserialize<ReferencedObject>(data);
            var references = getReferences();
            if (references is null || item.ID is null) return;
            foreach (var reference in references)
            {
                if (reference.ID.Equals(item.ID))
                    reference.SetValue(item.Value);
            }
        }

        [ProtoContract]
        private sealed class ReferencedObject
        {
            [ProtoMember(1)] public ReferenceID ID { get; set; }
            [ProtoMember(2)] public T Value { get; set; }
        }
    }
}
