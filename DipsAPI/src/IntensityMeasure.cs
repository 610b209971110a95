/*
 * Protobuf-contract enum with two members: P10 = 0 and P32 = 1.
 */
using ProtoBuf;
using System.Text.Json.Serialization;
using DipsAPI.CoreTypes;
using Vector3 = DipsAPI.CoreTypes.Vector3;

namespace DipsAPI
{
    [ProtoContract] public enum IntensityMeasure { [ProtoEnum] P10, [ProtoEnum] P32 }
}
