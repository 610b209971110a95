/*
 * A protobuf-serialized weighting option plus a minimum bias angle held as radians in AngleData.
 */
namespace DipsAPI;

[ProtoBuf.ProtoContract]
public class WeightingSettings
{
    [ProtoBuf.ProtoMember(1)] public eWeightingOption WeightingOption { get; set; }
    [ProtoBuf.ProtoMember(2)] public CoreTypes.AngleData MinimumBiasAngle { get; set; }
}
