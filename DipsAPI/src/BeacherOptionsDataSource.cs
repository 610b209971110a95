/*
 * Protobuf-net record of a filter method, set and filter names, two intersection totals and a list
 * of boreholes.
 */
using DipsAPI.DipsModel;
using ProtoBuf;

namespace DipsAPI;

[ProtoContract]
public class BeacherOptionsDataSource
{
	[ProtoMember(1)]
	public BaecherOptionsFilterMethod Method;

	[ProtoMember(2)]
	public string SetName = string.Empty;

	[ProtoMember(3)]
	public string FilterName = string.Empty;
	
	/// <summary>
	/// Protobuf tag numbers must stay as they are for stored data to read back.
	/// </summary>
	[ProtoMember(5)]
	public int Gen_TotalRealizationIntersectionCount { get; set; }

	[ProtoMember(6)]
	public int TotalExistingIntersectionCount { get; set; }

	[ProtoMember(7)]
	public List<DFNBorehole> Boreholes { get; set; } = new List<DFNBorehole>();
}
