/*
 * Builds fracture polygons as lists of 3D vertices. A regular polygon of area π is laid out in the
 * local XY plane, stretched along an elongation axis, scaled, spun about its pole, tilted and
 * turned to a dip and dip direction, then moved to its location. Each helper returns a new list,
 * and GenerateShape fixes the order of these transforms. Other helpers give a polygon's area and a
 * face normal from its first three vertices.
 */
using DipsData;
using DipsAPI.DipsModel;
using LDViewport;

namespace DipsProject;

public partial class DfnRealizationBuildingHandle
{
    public static class ShapeGenerator
    {
        /// <summary>
        /// Places vertices counterclockwise on a circle in the XY plane at Z = 0, starting on +X.
        /// The radius is chosen so the area is π for any side count; e.g. 4 sides give radius
        /// √(π/2) ≈ 1.2533, a square of side ≈ 1.7725 and area ≈ 3.1416.
        /// </summary>
        internal static List<Vector3> GenerateShapePoints(int sides)
        {
            var points = new List<Vector3>(sides);

            var angleStep = Constants.TWO_PI / sides;
            // SCALING: For a regular n-gon in a plane, area = n/2 * sin(2π/n) * s²,
            // so to match target area A we need s = sqrt(A / (n/2 * sin(2π/n))); here A = π.
            var scale = (float)Math.Sqrt(Constants.TWO_PI / (sides * Math.Sin(angleStep)));

            for (int i = 0; i < sides; i++)
            {
                var angle = i * angleStep;
                var point = new Vector3(scale * (float)Math.Cos(angle), scale * (float)Math.Sin(angle), 0);
                points.Add(point);
            }

            return points;
        }

        /// <summary>
        /// Turns the points counterclockwise about the local Z axis by angleDeg and leaves Z as it
        /// is.
        /// </summary>
        internal static List<Vector3> RotateAroundPole(List<Vector3> points, double angleDeg)
        {
            var angleRad = angleDeg * Math.PI / 180;
            var cos = (float)Math.Cos(angleRad);
            var sin = (float)Math.Sin(angleRad);

            return points.Select(p =>
                new Vector3(p.X * cos - p.Y * sin, p.X * sin + p.Y * cos, p.Z)).ToList();
        }

        /// <summary>
        /// Stretches only the local Y coordinate, so the area grows by the elongation factor; a
        /// factor of 1 leaves the shape unchanged.
        /// </summary>
        internal static List<Vector3> ElongatePoints(List<Vector3> points, double elongation)
        {
            return points.Select(p =>
                new Vector3(p.X, (float)(p.Y * elongation), p.Z)).ToList();
        }

        internal static List<Vector3> ScalePoints(List<Vector3> points, double scale)
        {
            return points.Select(p => p * (float)scale).ToList();
        }

        /// <summary>
        /// Tilts the plane about X by the dip, then turns it about Z by -(dipDirection + 180°), so
        /// the upward normal leans toward the dip direction. E.g. dip 30 and direction 90 carry the
        /// normal (0,0,1) to (0.5, 0, 0.866), which leans east.
        /// </summary>
        internal static List<Vector3> RotatePoints(List<Vector3> points, double dipDeg, double dipDirectionDeg)
        {
            var dipRad = dipDeg * Math.PI / 180;
            // Dip direction is measured in degrees clockwise from north (+Y), with X east, Y north and Z up.
            var dirRad = -(dipDirectionDeg + 180) * Math.PI / 180;

            var cosDip = (float)Math.Cos(dipRad);
            var sinDip = (float)Math.Sin(dipRad);
            var cosDir = (float)Math.Cos(dirRad);
            var sinDir = (float)Math.Sin(dirRad);

            return points.Select(p =>
            {
                var y1 = p.Y * cosDip - p.Z * sinDip;
                var z1 = p.Y * sinDip + p.Z * cosDip;

                var x1 = p.X * cosDir - y1 * sinDir;
                var y2 = p.X * sinDir + y1 * cosDir;

                return new Vector3(x1, y2, z1);
            }).ToList();
        }

        /// <summary>
        /// The sign of the result follows the vertex winding. Polygons from GenerateShapePoints
        /// wind counterclockwise, which gives +Z before orientation. Fewer than three points return
        /// Up.
        /// </summary>
        internal static LDViewport.Vector3 ComputeFaceNormal(List<LDViewport.Vector3> points)
        {
            if (points.Count < 3)
                return LDViewport.Vector3.Up;

            var e1 = points[1] - points[0];
            var e2 = points[2] - points[0];
            return LDViewport.Vector3.Cross(e1, e2).Normalized();
        }

        public static List<Vector3> GenerateShape(DipsAPI.DipsModel.DfnFractureParams shapeParams) =>
            GenerateShape(
                shapeParams.Sides,
                new Vector3((float)shapeParams.Location.X, (float)shapeParams.Location.Y, (float)shapeParams.Location.Z),
                shapeParams.DipDeg,
                shapeParams.DirectionDeg,
                shapeParams.PoleRotation,
                shapeParams.Scale,
                shapeParams.Elongation,
                shapeParams.ElongationAngle);

        /// <summary>
        /// The stretch sits between a rotation by -elongationAngle and its inverse, so it acts
        /// along the local axis at elongationAngle + 90° from +X. Scaling multiplies the area by
        /// scale², and the pole rotation turns the already elongated shape. Orientation comes last,
        /// just before translation, because every earlier step assumes the polygon lies in the XY
        /// plane around the origin.
        /// </summary>
        internal static List<Vector3> GenerateShape(int sides, Vector3 location, double dipDeg, double dirDeg,
            double poleRotDeg, double scale, double elongation, double elongationAngleDeg)
        {
            var p = GenerateShapePoints(sides);
            p = RotateAroundPole(p, -elongationAngleDeg);
            p = ElongatePoints(p, elongation);
            p = RotateAroundPole(p, elongationAngleDeg);
            p = ScalePoints(p, scale);
            p = RotateAroundPole(p, poleRotDeg);
            p = RotatePoints(p, dipDeg, dirDeg);

            return p.Select(point => point + location).ToList();
        }

        /// <summary>
        /// Half the length of the summed cross products of consecutive vertices is the area of a
        /// planar polygon wherever it sits, because the sum does not change under translation. E.g.
        /// the square (0,0,0), (1,0,0), (1,1,0), (0,1,0) sums to (0,0,2), giving area 1.
        /// </summary>
        public static double GetPolygonArea(List<Vector3> points)
        {
            if (points == null || points.Count < 3) return 0.0;
            
            Vector3 totalAreaVector = Vector3.Zero;
            for (int i = 0; i < points.Count; i++)
            {
                totalAreaVector += Vector3.Cross(points[i], points[(i + 1) % points.Count]);
            }
            
            return 0.5 * totalAreaVector.Length();
        }
    }
}
