/*
 * A protobuf-serialized enum whose only member is Centers.
 */
namespace DipsAPI;

[ProtoBuf.ProtoContract]
public enum GeneratedLocationsRepresent
{
    [ProtoBuf.ProtoEnum] Centers
}
