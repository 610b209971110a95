namespace DipsAPI
{
    using System.Text.Json.Serialization;
    using ProtoBuf;
    using Vector3 = DipsAPI.CoreTypes.Vector3;
}
