/*
 * An immutable protobuf-serialized length, paired with the DataFormatter kept as its unit.
 */
namespace DipsAPI.CoreTypes;

[ProtoBuf.ProtoContract]
public readonly struct LengthData
{
    [ProtoBuf.ProtoMember(1)] public readonly double Length;
    [ProtoBuf.ProtoMember(2)] public readonly DataFormatter LengthUnit;

    public LengthData(double length, DataFormatter dataFormatter)
    {
        Length = length;
        LengthUnit = dataFormatter;
    }
}
