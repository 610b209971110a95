/*
 * Protobuf-contract enum: Uniform = 0, NearestNeighbor = 1.
 */
using ProtoBuf;
using Vector3 = DipsAPI.CoreTypes.Vector3;


namespace DipsAPI;

[ProtoContract]
public enum LocationGenerationModel
{
    [ProtoEnum] Uniform,
    [ProtoEnum] NearestNeighbor,
}
