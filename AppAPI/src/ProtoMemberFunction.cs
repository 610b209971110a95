using ProtoBuf;

namespace AppAPI
{
    /// <summary>
    /// The message of a service call made on one object: the object (usually a reference) the
    /// call is made on.
    /// </summary>
    [ProtoContract]
    public class ProtoMemberFunction<T>
    {
        [ProtoMember(1)] public T This { get; set; }
    }

    /// <summary>
    /// The message of a service call made on one object with one argument.
    /// </summary>
    [ProtoContract]
    public class ProtoMemberFunction<T, U>
    {
        [ProtoMember(1)] public T This { get; set; }
        [ProtoMember(2)] public U Input1 { get; set; }
    }
}
