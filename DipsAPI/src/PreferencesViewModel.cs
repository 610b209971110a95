/*
 * Protobuf contracts that each wrap a single enum value: a unit system or an orientation
 * convention.
 */
namespace DipsAPI;

[ProtoBuf.ProtoContract]
public class UnitSystemResult
{
    [ProtoBuf.ProtoMember(1)] public eUnitSystem Value;
}

[ProtoBuf.ProtoContract]
public class ReportingConventionResult
{
    [ProtoBuf.ProtoMember(1)] public eOrientationConvention Value;
}
