using ProtoBuf;
using ProtoBuf.Meta;

namespace AppAPI
{
    /// <summary>
    /// A service that resolves a reference's ID to the object it refers to. An API definition
    /// that lists a service interface deriving from this one is answered by the server itself.
    /// </summary>
    public interface IReferenceAccessor
    {
    }

    /// <summary>
    /// A value of any contract type as it crosses the API: the type's name and its protobuf
    /// bytes.
    /// </summary>
    [ProtoContract]
    public class AnyHelper
    {
        [ProtoMember(1)] public string TypeName { get; set; } = string.Empty;
        [ProtoMember(2)] public byte[] Data { get; set; } = Array.Empty<byte>();

        public static AnyHelper Pack(object? value)
        {
            if (value is null) return new AnyHelper();
            using var stream = new MemoryStream();
            RuntimeTypeModel.Default.Serialize(stream, value);
            return new AnyHelper { TypeName = value.GetType().AssemblyQualifiedName ?? value.GetType().FullName!, Data = stream.ToArray() };
        }

        public T Unpack<T>()
        {
            using var stream = new MemoryStream(Data);
            return Serializer.Deserialize<T>(stream);
        }
    }
}
