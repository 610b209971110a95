using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsAPI.DipsModel;

/// <summary>
/// Borehole polyline with the fractures and intervals recorded along it.
/// </summary>
[ProtoBuf.ProtoContract]
public class DFNBorehole
{
    [ProtoBuf.ProtoMember(1)] public string Name { get; set; } = "";
    [ProtoBuf.ProtoMember(2)] public List<CoreTypes.Vector3> Polyline { get; set; } = new();
    [ProtoBuf.ProtoMember(3)] public List<DFNFracture> Fractures { get; set; } = new();
    [ProtoBuf.ProtoMember(4)] public List<DFNBoreholeInterval> Intervals { get; set; } = new();
    [ProtoBuf.ProtoMember(5)] public double PolylineStartDepth { get; set; }

	/// <summary>
	/// Removes duplicate fractures that sit at the same position along this borehole polyline.
	/// Two fractures are considered duplicates if their <see cref="DFNFracture.DistanceAlongPolyline"/> values are exactly equal.
	/// Preserves the original insertion order; the first fracture at each distance is kept and later duplicates are dropped.
	/// </summary>
	public void DeduplicateFracturesByDistanceAlongPolyline()
	{
		// With zero or one fracture there is nothing to remove, and a null list is left as it is.
		if (Fractures == null || Fractures.Count <= 1) return;

		// Compares exact double equality, so 1.0 and 1.0000001 are both kept.
		var seen = new HashSet<double>();
		var deduped = new List<DFNFracture>(Fractures.Count);
		foreach (var f in Fractures)
		{
			var d = f.DistanceAlongPolyline;
			if (seen.Add(d))
				deduped.Add(f);
		}

		// Refills the same list instance in place, so other holders of this list see the change.
		Fractures.Clear();
		Fractures.AddRange(deduped);
	}
	
	public static double Vec3Distance(CoreTypes.Vector3 a, CoreTypes.Vector3 b)
	{
		double dx = b.X - a.X, dy = b.Y - a.Y, dz = b.Z - a.Z;
		return Math.Sqrt(dx * dx + dy * dy + dz * dz);
	}

	/// <summary>
	/// t is not clamped. t=0.5 between (0,0,0) and (2,0,0) gives (1,0,0); t=2 extrapolates to
	/// (4,0,0).
	/// </summary>
	public static CoreTypes.Vector3 Vec3Lerp(CoreTypes.Vector3 a, CoreTypes.Vector3 b, double t)
	{
		var x = (b.X - a.X) * t + a.X;
		var y = (b.Y - a.Y) * t + a.Y;
		var z = (b.Z - a.Z) * t + a.Z;
		return new CoreTypes.Vector3(x, y, z);
	}

	/// <summary>
	/// Returns the polyline section between two depths, where depths are along the borehole (same units as
	/// <see cref="PolylineStartDepth"/> plus accumulated arc length). Values are interpolated at the endpoints.
	/// Endpoints are clamped to the borehole range. If <paramref name="depthStart"/> and <paramref name="depthEnd"/>
	/// coincide after clamping, returns two copies of the same interpolated point.
	/// </summary>
	public List<CoreTypes.Vector3> GetPolylineSection(double depthStart, double depthEnd)
	{
		// Fewer than two points means there is no path, so an empty list is returned.
		if (Polyline == null || Polyline.Count < 2)
			return new List<CoreTypes.Vector3>();

		var totalLen = 0.0;
		for (var i = 0; i < Polyline.Count - 1; i++)
			totalLen += Vec3Distance(Polyline[i], Polyline[i + 1]);

		// The depths may be given in either order; the section always runs from shallower to
		// deeper.
		var d0 = Math.Min(depthStart, depthEnd);
		var d1 = Math.Max(depthStart, depthEnd);

		var rangeMin = PolylineStartDepth;
		var rangeMax = PolylineStartDepth + totalLen;
		// Clamps into [start, start+length]. For example, start 10 and length 5 turn a request of
		// 3..20 into 10..15.
		var dMin = Math.Min(Math.Max(d0, rangeMin), rangeMax);
		var dMax = Math.Min(Math.Max(d1, rangeMin), rangeMax);

		// Locate start segment and parameter.
		var acc = PolylineStartDepth;
		var iStart = 0;
		double tStart = 0;
		int i2;
		for (i2 = 0; i2 < Polyline.Count - 1; i2++)
		{
			var a = Polyline[i2];
			var b = Polyline[i2 + 1];
			var len = Vec3Distance(a, b);
			var acc2 = acc + len;
			// Zero-length segments are skipped, so t never divides by zero. The strict > puts a
			// depth exactly at a vertex on the segment that starts there.
			if (len > 1e-15 && acc2 > dMin)
			{
				iStart = i2;
				tStart = (dMin - acc) / len;
				break;
			}

			acc = acc2;
		}

		// If dMin landed at end of polyline (zero-length path at end), adjust.
		if (i2 >= Polyline.Count - 1)
		{
			iStart = Math.Max(0, Polyline.Count - 2);
			tStart = 1.0;
		}

		// Locate end segment and parameter, continuing from the start segment.
		var iEnd = Math.Max(0, Polyline.Count - 2);
		var tEnd = 1.0;
		// Continues from the start segment with acc kept, because dMax ≥ dMin.
		for (; i2 < Polyline.Count - 1; i2++)
		{
			var a = Polyline[i2];
			var b = Polyline[i2 + 1];
			var len = Vec3Distance(a, b);
			var acc2 = acc + len;
			if (len > 1e-15 && acc2 > dMax)
			{
				tEnd = (dMax - acc) / len;
				iEnd = i2;
				break;
			}

			acc = acc2;
		}

		var result = new List<CoreTypes.Vector3>();
		var pStart = Vec3Lerp(Polyline[iStart], Polyline[iStart + 1], tStart);
		result.Add(pStart);

		// The range collapsed to one point; two copies keep the result a valid two-point section.
		if (dMax <= dMin + 1e-15)
		{
			result.Add(pStart);
			return result;
		}

		// Interior vertices.
		for (var j = iStart + 1; j <= iEnd; j++)
			result.Add(Polyline[j]);

		var pEnd = Vec3Lerp(Polyline[iEnd], Polyline[iEnd + 1], tEnd);
		// Skips the end point when it coincides with the last interior vertex, so no duplicate is
		// added.
		if (Vec3Distance(result[result.Count - 1], pEnd) > 1e-9)
			result.Add(pEnd);

		return result;
	}

	/// <summary>
	/// Inclusive [<paramref name="depthStart"/>, <paramref name="depthEnd"/>]; if <paramref name="depthStart"/> &lt;
	/// <paramref name="depthEnd"/> and <paramref name="includeDepthEnd"/> is false, the upper edge (depth end) is
	/// excluded. If both are equal, depth end is always included.
	/// </summary>
	public static bool DepthIsInInterval(double d, double depthStart, double depthEnd, bool includeDepthEnd)
	{
		// The bounds may be given in either order.
		var lo = Math.Min(depthStart, depthEnd);
		var hi = Math.Max(depthStart, depthEnd);
		if (d < lo || d > hi)
			return false;
		// For band 0..10 with includeDepthEnd false, a depth of 10 is excluded but a depth of 0 is
		// counted. This lets adjacent bands share an edge without counting a fracture twice.
		if (lo < hi && d == hi && !includeDepthEnd)
			return false;
		return true;
	}

	/// <summary>
	/// Uses the same interval rules as DepthIsInInterval.
	/// </summary>
	public static int CountBetweenDepths(
		IEnumerable<double> depths, double depthStart, double depthEnd, bool includeDepthEnd)
	{
		var n = 0;
		foreach (var d in depths)
			if (DepthIsInInterval(d, depthStart, depthEnd, includeDepthEnd))
				n++;
		return n;
	}

	/// <summary>Counts fractures whose <see cref="DFNFracture.DistanceAlongPolyline"/> falls in the depth band.</summary>
	public int GetNumberOfFractures(double depthStart, double depthEnd, bool includeDepthEnd)
	{
		// A null or empty fracture list counts as zero.
		if (Fractures == null || Fractures.Count == 0)
			return 0;
		var c = 0;
		foreach (var f in Fractures)
			if (DepthIsInInterval(f.DistanceAlongPolyline, depthStart, depthEnd, includeDepthEnd))
				c++;
		return c;
	}

	/// <summary>Arc length of the polyline.</summary>
	public double TotalLength
	{
		// Recomputed on every read; the work grows with the number of points.
		get
		{
			if (Polyline == null || Polyline.Count < 2)
				return 0.0;
			double sum = 0;
			for (var i = 1; i < Polyline.Count; i++)
			{
				var ax = Polyline[i - 1];
				var bx = Polyline[i];
				var ddx = bx.X - ax.X;
				var ddy = bx.Y - ax.Y;
				var ddz = bx.Z - ax.Z;
				sum += Math.Sqrt(ddx * ddx + ddy * ddy + ddz * ddz);
			}

			return sum;
		}
	}
}
