/*
 * Protobuf-serialized Min and Max bounds, plus a flag that says whether to apply them.
 */
namespace DipsAPI.CoreTypes;

[ProtoBuf.ProtoContract]
public class CustomRange
{
    [ProtoBuf.ProtoMember(1)] public bool ApplyCustomRange { get; set; }
    [ProtoBuf.ProtoMember(2)] public double Min { get; set; }
    [ProtoBuf.ProtoMember(3)] public double Max { get; set; }
}
