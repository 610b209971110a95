using ProtoBuf;

namespace AppAPI
{
    /// <summary>
    /// A major.minor.patch version, ordered part by part.
    /// </summary>
    [ProtoContract]
    public sealed class FileVersion : IEquatable<FileVersion>, IComparable<FileVersion>
    {
        [ProtoMember(1)] public uint major { get; set; }
        [ProtoMember(2)] public uint minor { get; set; }
        [ProtoMember(3)] public uint patch { get; set; }

        public FileVersion() { }

        public FileVersion(uint major, uint minor, uint patch)
        {
            this.major = major;
            this.minor = minor;
            this.patch = patch;
        }

        public int CompareTo(FileVersion? other)
        {
            if (other is null) return 1;
            int c = major.CompareTo(other.major);
            if (c != 0) return c;
            c = minor.CompareTo(other.minor);
            return c != 0 ? c : patch.CompareTo(other.patch);
        }

        public bool Equals(FileVersion? other) => other is not null && CompareTo(other) == 0;
        public override bool Equals(object? obj) => obj is FileVersion other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(major, minor, patch);

        public static bool operator >(FileVersion a, FileVersion b) => Compare(a, b) > 0;
        public static bool operator <(FileVersion a, FileVersion b) => Compare(a, b) < 0;
        public static bool operator >=(FileVersion a, FileVersion b) => Compare(a, b) >= 0;
        public static bool operator <=(FileVersion a, FileVersion b) => Compare(a, b) <= 0;

        private static int Compare(FileVersion? a, FileVersion? b) => a is null ? (b is null ? 0 : -1) : a.CompareTo(b);

        public override string ToString() => $"{major}.{minor}.{patch}";
    }

    /// <summary>
    /// The first record of a blobbed file: what kind of file it is and the version it was written
    /// in, and the version of the blobbed layout itself.
    /// </summary>
    [ProtoContract]
    public sealed class FileHeader
    {
        /// <summary>
        /// The version of the layout BlobbedFileWriter writes. A reader refuses a file laid out by
        /// a newer writer.
        /// </summary>
        public static readonly FileVersion CurrentContainerVersion = new FileVersion(1, 0, 0);

        [ProtoMember(1)] public string fileType { get; set; } = string.Empty;
        [ProtoMember(2)] public FileVersion fileVersion { get; set; } = new FileVersion();
        [ProtoMember(3)] public string? description { get; set; }
        [ProtoMember(4)] public FileVersion containerVersion { get; set; } = new FileVersion(1, 0, 0);

        public FileHeader() { }

        public FileHeader(string fileType, FileVersion fileVersion, string? description = null)
        {
            this.fileType = fileType;
            this.fileVersion = fileVersion;
            this.description = description;
        }
    }

    /// <summary>
    /// Precedes each blob: its label, the version of its content and its length in bytes.
    /// </summary>
    [ProtoContract]
    public sealed class BlobHeader
    {
        [ProtoMember(1)] public string blobType { get; set; } = string.Empty;
        [ProtoMember(2)] public FileVersion blobVersion { get; set; } = new FileVersion();
        [ProtoMember(3)] public int byteLengthOfBlob { get; set; }

        public BlobHeader() { }

        public BlobHeader(string blobType, FileVersion blobVersion, int byteLengthOfBlob)
        {
            this.blobType = blobType;
            this.blobVersion = blobVersion;
            this.byteLengthOfBlob = byteLengthOfBlob;
        }
    }

    /// <summary>
    /// One labelled section of a file and its bytes.
    /// </summary>
    public sealed class Blob
    {
        public BlobHeader header;
        public byte[] data;
    }

    /// <summary>
    /// Gives the blobs a file is written from.
    /// </summary>
    public interface IBlobBuilder
    {
        IEnumerable<Blob> GetAllBlobs();
    }

    /// <summary>
    /// Takes the blobs of a file as it is read. The stream holds the blob's bytes and no more.
    /// </summary>
    public interface IBlobReader
    {
        void ReadBlobData(Stream s, BlobHeader header, FileHeader fileHeader);
    }

    /// <summary>
    /// Writes a blobbed file: the length (Int32, little-endian) and protobuf bytes of the file
    /// header, then for each blob the length and bytes of its header followed by its data.
    /// </summary>
    public sealed class BlobbedFileWriter
    {
        private readonly FileHeader header;
        private readonly IBlobBuilder builder;

        public BlobbedFileWriter(FileHeader header, IBlobBuilder builder)
        {
            this.header = header;
            this.builder = builder;
        }

        public void Write(Stream stream)
        {
            // Every blob is built before the first byte goes out, so a blob that fails to
            // serialize leaves the stream untouched.
            var blobs = builder.GetAllBlobs().ToList();
            var writer = new BinaryWriter(stream);
            WriteRecord(writer, header);
            foreach (var blob in blobs)
            {
                var data = blob.data ?? Array.Empty<byte>();
                var blobHeader = new BlobHeader(blob.header.blobType, blob.header.blobVersion, data.Length);
                WriteRecord(writer, blobHeader);
                writer.Write(data);
            }
            writer.Flush();
        }

        private static void WriteRecord<T>(BinaryWriter writer, T record)
        {
            using var ms = new MemoryStream();
            Serializer.Serialize(ms, record);
            writer.Write((int)ms.Length);
            writer.Write(ms.GetBuffer(), 0, (int)ms.Length);
        }
    }

    /// <summary>
    /// Reads a blobbed file and hands each blob to the reader, bounded to the blob's own bytes;
    /// the references read inside the file's objects are then bound to the objects read with it.
    /// A file laid out by a newer writer, or cut short, is refused with an
    /// InvalidOperationException before any blob reaches the reader.
    /// </summary>
    public sealed class BlobbedFileReader
    {
        private readonly IBlobReader reader;

        public BlobbedFileReader(IBlobReader reader)
        {
            this.reader = reader;
        }

        public void Read(Stream stream)
        {
            var binaryReader = new BinaryReader(stream);
            var fileHeader = ReadRecord<FileHeader>(binaryReader, "file header")
                ?? throw new InvalidOperationException("The file is empty.");
            if (fileHeader.containerVersion > FileHeader.CurrentContainerVersion)
            {
                throw new InvalidOperationException(
                    $"File layout version {fileHeader.containerVersion} is newer than supported version {FileHeader.CurrentContainerVersion}");
            }

            var blobs = new List<(BlobHeader, byte[])>();
            while (ReadRecord<BlobHeader>(binaryReader, "blob header") is { } blobHeader)
            {
                if (blobHeader.byteLengthOfBlob < 0)
                    throw new InvalidOperationException($"Invalid length {blobHeader.byteLengthOfBlob} of blob '{blobHeader.blobType}'.");
                var data = ReadExactly(binaryReader, blobHeader.byteLengthOfBlob, $"blob '{blobHeader.blobType}'");
                blobs.Add((blobHeader, data));
            }

            using (ReferenceRegistry.BeginFileRead())
            {
                foreach (var (blobHeader, data) in blobs)
                {
                    using var blobStream = new MemoryStream(data, writable: false);
                    reader.ReadBlobData(blobStream, blobHeader, fileHeader);
                }
            }
        }

        /// <summary>
        /// Null at the clean end of the stream; throws when the stream ends inside a record.
        /// </summary>
        private static T? ReadRecord<T>(BinaryReader reader, string what) where T : class
        {
            var lengthBytes = reader.ReadBytes(sizeof(int));
            if (lengthBytes.Length == 0) return null;
            if (lengthBytes.Length < sizeof(int))
                throw new InvalidOperationException($"The file ends inside a {what}.");
            int length = System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(lengthBytes);
            if (length < 0)
                throw new InvalidOperationException($"Invalid {what} length {length}.");
            var bytes = ReadExactly(reader, length, what);
            using var ms = new MemoryStream(bytes);
            return Serializer.Deserialize<T>(ms);
        }

        private static byte[] ReadExactly(BinaryReader reader, int length, string what)
        {
            var bytes = reader.ReadBytes(length);
            if (bytes.Length != length)
                throw new InvalidOperationException($"The file ends inside a {what}.");
            return bytes;
        }
    }
}
