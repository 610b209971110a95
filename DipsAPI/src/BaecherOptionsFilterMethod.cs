/*
 * A protobuf-serialized choice between two Baecher filter methods: ExistingSets or Filter.
 */
using DipsAPI;

namespace DipsAPI;

[ProtoBuf.ProtoContract]
public enum BaecherOptionsFilterMethod
{
    [ProtoBuf.ProtoEnum] ExistingSets,
    [ProtoBuf.ProtoEnum] Filter
}
