/*
 * A protobuf-serialized orientation sample with a weight and a quantity, all held as public
 * fields.
 */
using DipsAPI.CoreTypes;

namespace DipsAPI.DipsModel;

[ProtoBuf.ProtoContract]
public class ProcessedData
{
    [ProtoBuf.ProtoMember(1)] public TrendPlunge Orientation;
    [ProtoBuf.ProtoMember(2)] public double Weight;
    [ProtoBuf.ProtoMember(3)] public double Quantity;
}
