using System;
using System.Collections.Generic;
using DipsAPI.CoreTypes;
using Vector3 = DipsAPI.CoreTypes.Vector3;

namespace DipsAPI.DipsModel;

/// <summary>
/// 3D segment–polygon intersection for export: polyline segments vs a planar shape face.
/// </summary>
public static class DFNShapePolylineIntersection
{
    public static LDViewport.Vector3 ComputeFaceNormal(IReadOnlyList<LDViewport.Vector3> points)
    {
        // With fewer than three points there is no plane, so a fixed up vector is returned.
        if (points.Count < 3)
            return LDViewport.Vector3.Up;

        var v1 = points[1] - points[0];
        var v2 = points[2] - points[0];
        // Uses only the first three points, so the shape is assumed planar and those points must
        // not be collinear. Collinear points give a zero cross product.
        return LDViewport.Vector3.Cross(v1, v2).Normalized();
    }

    /// <summary>
    /// True if any polyline segment crosses the plane of the shape face at a point inside the polygon.
    /// Zero-length segments use a point-in-polygon test on their start point.
    /// </summary>
    public static bool CheckIntersection(
        IReadOnlyList<LDViewport.Vector3> shapePoints,
        IReadOnlyList<Vector3> polyline)
    {
        // A face needs at least three points and the path at least one segment; anything less
        // returns false.
        if (shapePoints == null || shapePoints.Count < 3)
            return false;
        if (polyline == null || polyline.Count < 2)
            return false;

        var normal = ComputeFaceNormal(shapePoints);
        var q0 = shapePoints[0];
        var nx = normal.X;
        var ny = normal.Y;
        var nz = normal.Z;
        var px = q0.X;
        var py = q0.Y;
        var pz = q0.Z;

        for (var k = 0; k < polyline.Count - 1; k++)
        {
            double p1x = polyline[k].X;
            double p1y = polyline[k].Y;
            double p1z = polyline[k].Z;
            double p2x = polyline[k + 1].X;
            double p2y = polyline[k + 1].Y;
            double p2z = polyline[k + 1].Z;
            double dx = p2x - p1x;
            double dy = p2y - p1y;
            double dz = p2z - p1z;

            // A segment that is effectively a point has no direction to intersect with, so only
            // its start point is tested.
            if (Math.Sqrt(dx * dx + dy * dy + dz * dz) < 1e-12)
            {
                // Coordinates are narrowed to float, so very large coordinates lose precision.
                if (PointInPolygon3D(new LDViewport.Vector3((float)p1x, (float)p1y, (float)p1z), shapePoints, normal))
                    return true;
                continue;
            }

            // A near-zero denominator means the segment is parallel to the plane; such segments,
            // including ones lying in the plane, are skipped.
            double denom = nx * dx + ny * dy + nz * dz;
            if (Math.Abs(denom) < 1e-9)
                continue;

            // t is the segment parameter where the line meets the plane through q0. Only 0..1 lies
            // on the segment, endpoints included.
            double numer = nx * (px - p1x) + ny * (py - p1y) + nz * (pz - p1z);
            double t = numer / denom;
            if (t < 0 || t > 1)
                continue;

            double ix = p1x + t * dx;
            double iy = p1y + t * dy;
            double iz = p1z + t * dz;
            if (PointInPolygon3D(new LDViewport.Vector3((float)ix, (float)iy, (float)iz), shapePoints, normal))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Edge-orientation test: the point is inside when it lies on the inner side of every edge with respect to the face normal.
    /// </summary>
    private static bool PointInPolygon3D(
        LDViewport.Vector3 point,
        IReadOnlyList<LDViewport.Vector3> polygon,
        LDViewport.Vector3 normal)
    {
        // Works only for convex polygons with consistent winding that matches the normal's
        // orientation. Points on an edge give a cross product of 0 and count as inside.
        var n = polygon.Count;
        for (var i = 0; i < n; i++)
        {
            var a = polygon[i];
            var b = polygon[(i + 1) % n];
            var edge = b - a;
            var pa = point - a;
            var cross = LDViewport.Vector3.Cross(edge, pa);
            if (LDViewport.Vector3.Dot(cross, normal) < 0)
                return false;
        }

        return true;
    }
}
