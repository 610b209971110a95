/*
 * A depth interval along a borehole, with its polyline section and intersection counts, from which
 * it computes observed and simulated P10 as intersections per unit depth.
 */
using DipsAPI.CoreTypes;
using ProtoBuf;

namespace DipsAPI;

[ProtoContract]
public class DFNBoreholeInterval
{
	[ProtoMember(1)]
	public double DepthStart { get; set; }

	[ProtoMember(2)]
	public double DepthEnd { get; set; }
	
	[ProtoMember(3)]
	public List<Vector3> PolylineSection { get; set; } = new List<Vector3>();

	[ProtoMember(5)]
	public int Gen_RealizationIntersectionCount { get; set; }

	[ProtoMember(6)]
	public int ExistingIntersectionCount { get; set; }

	/// <summary>
	/// For example, 6 intersections from depth 10 to 13 gives 2.0; equal depths divide by zero,
	/// giving infinity, or NaN when the count is zero.
	/// </summary>
	public double ActualP10()
	{
		return ExistingIntersectionCount / (DepthEnd - DepthStart);
	}

	public double SimulatedP10()
	{
		return Gen_RealizationIntersectionCount / (DepthEnd - DepthStart);
	}
}
