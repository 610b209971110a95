using System;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Ray/triangle, ray/segment and point/plane tests. The epsilons are absolute, so results
    /// depend on coordinate scale.
    /// </summary>
    public class LORRAVIAIntersection
    {
        public enum RayTriangleIntersectionType
        {
            None = 0,
            RayOriginOnTriangle = 1,
            RayOnTrianglePlaneAndCollinear = 2,
            NonCollinear = 3
        };

        /**
         * Finds intersection of ray with a triangle. A point is returned even if it is on triangle edge or coincides with the triangles vertex.
         * Additionally, this function also determines whether the origin is inside or outside of the plane in which the triangle lies.
         * Note that the ray is assumed to be an infinite line (eg: only for calculating collinearity.)
         */
        public static RayTriangleIntersectionType ray_triangle_and_collinear_intersection_type(
                                                  Vector3 origin, Vector3 direction_normalized,
                                                  Vector3 v0, Vector3 v1, Vector3 v2,
                                                  out Vector3 point_of_intersection,
                                                  double epsilon = 1e-9)
        {
            // The ordinary transversal hit is tried first; the coplanar cases below run only when
            // the ray is parallel to or misses the triangle.
            if (ray_triangle(origin, direction_normalized, v0, v1, v2, out point_of_intersection, epsilon))
            {
                return RayTriangleIntersectionType.NonCollinear;
            }
            Vector3 e1 = v1 - v0;
            Vector3 e2 = v2 - v0;
            // The plane test checks only the origin; the direction is not checked against the
            // plane normal. A degenerate triangle gives a zero normal, which passes.
            if (point_plane(origin, e1.cross(e2), v0))
            {//plane contains the ray
                // When the origin is already inside, it is the hit, and the edges are not
                // searched.
                if (point_triangle_assume_coplanar(origin, v0, v1, v2))
                {
                    point_of_intersection = origin;
                    return RayTriangleIntersectionType.RayOriginOnTriangle;
                }
                else if (ray_triangle_assume_collinear(origin, direction_normalized, v0, v1, v2, out point_of_intersection))
                {
                    return RayTriangleIntersectionType.RayOnTrianglePlaneAndCollinear;
                }
            }
            return RayTriangleIntersectionType.None;
        }

        /*
         * Finds intersection of ray with a triangle.
         */
        public static bool ray_triangle_and_collinear(
                                                    Vector3 origin, Vector3 direction_normalized,
                                                    Vector3 v0, Vector3 v1, Vector3 v2,
                                                    out Vector3 point_of_intersection,
                                                    double epsilon = 1e-9)
        {
            return ray_triangle_and_collinear_intersection_type(origin, direction_normalized, v0, v1, v2, out point_of_intersection, epsilon) != RayTriangleIntersectionType.None;
        }

        /*
         * Source: https://en.wikipedia.org/wiki/M%C3%B6ller%E2%80%93Trumbore_intersection_algorithm
         * Finds intersection of ray with a triangle. A point is returned even if it is on triangle edge or coincides with the triangles vertex.
         * Note that the ray is assumed to be an infinite line (eg: only for calculating collinearity.)
         */
        public static bool ray_triangle(
                                        Vector3 origin, Vector3 direction_normalized,
                                        Vector3 v0, Vector3 v1, Vector3 v2,
                                        out Vector3 point_of_intersection,
                                        double epsilon = 1e-9)
        {
            // Invalid is kept on every miss; only a forward hit overwrites it.
            point_of_intersection = Vector3.Invalid;
            Vector3 e1 = v1 - v0;
            Vector3 e2 = v2 - v0;
            Vector3 pvec = direction_normalized.cross(e2);
            double det = e1.dot(pvec);

            // det near 0 means the direction is parallel to the triangle plane.
            if (NumericExtensions.IsEqualTo(det, 0, epsilon))
            {
                return false;
            }
            double inv_det = 1.0 / det;
            Vector3 tvec = origin - v0;
            double u = inv_det * tvec.dot(pvec);
            // u and v are barycentric coordinates widened by epsilon, so edge and vertex hits
            // count.
            if (u < 0 - epsilon || u > 1 + epsilon)
            {
                return false;
            }
            Vector3 qvec = tvec.cross(e1);
            double v = inv_det * (direction_normalized.dot(qvec));
            if (v < 0 - epsilon || u + v > 1 + epsilon)
            {
                return false;
            }
            double t = inv_det * (e2.dot(qvec));
            // Requires t > epsilon, so hits at or behind the origin are rejected. This check makes
            // it a ray rather than a line.
            if (t > epsilon)
            {
                point_of_intersection = origin + (direction_normalized * t);
                return true;
            }
            return false;
        }

        /*
         * A point is returned even if it is on triangle edge or coincides with the triangles vertex.
         */
        public static bool point_plane(Vector3 point, Vector3 plane_normal, Vector3 plane_origin, double hit_eps = 1e-6)
        {
            // The normal need not be unit length, so hit_eps scales with its magnitude.
            var d = plane_normal.dot(plane_origin);
            var delta = plane_normal.dot(point) - d;
            return NumericExtensions.IsEqualTo(delta, 0, hit_eps);
        }

        /**
         * Check whether a point is inside the triangle
         */
        public static bool point_triangle_assume_coplanar(Vector3 point, Vector3 v0, Vector3 v1, Vector3 v2, double hit_eps = 1e-6)
        {
            Vector3 edge1 = v1 - v0;
            Vector3 edge2 = v2 - v0;
            var n = edge1.cross(edge2);
            Vector3 vp0 = point - v0;
            // The barycentric coordinate is signed by the cross product against n; dividing by n·n
            // normalises it. A degenerate triangle divides by zero, giving NaN, and both range
            // tests fail.
            double coord_that_corresponds_to_v1 = edge1.cross(vp0).dot(n) / n.dot(n);
            if (coord_that_corresponds_to_v1 < 0 - hit_eps || coord_that_corresponds_to_v1 > 1 + hit_eps)
            {
                return false;
            }
            double coord_that_corresponds_to_v2 = vp0.cross(edge2).dot(n) / n.dot(n);
            if (coord_that_corresponds_to_v2 < 0 - hit_eps || coord_that_corresponds_to_v2 + coord_that_corresponds_to_v1 > 1 + hit_eps)
            {
                return false;
            }
            return true;
        }

        //assumes ray and triangle are in same plane already
        public static bool ray_triangle_assume_collinear(
                                                    Vector3 ray_origin, Vector3 ray_direction_normalized,
                                                    Vector3 v0, Vector3 v1, Vector3 v2,
                                                    out Vector3 point_of_intersection,
                                                    double hit_eps = 1e-6)
        {
            point_of_intersection = Vector3.Invalid;
            // At most one hit per edge, so 3 slots are enough.
            Vector3[] intersections = new Vector3[3];
            int intersections_index = 0;
            var hitA = ray_segment(ray_origin, ray_direction_normalized, v0, v1, out var pointA, hit_eps);
            if (hitA)
            {
                intersections[intersections_index++] = pointA;
            }
            var hitB = ray_segment(ray_origin, ray_direction_normalized, v1, v2, out var pointB, hit_eps);
            if (hitB)
            {
                intersections[intersections_index++] = pointB;
            }
            var hitC = ray_segment(ray_origin, ray_direction_normalized, v0, v2, out var pointC, hit_eps);
            if (hitC)
            {
                intersections[intersections_index++] = pointC;
            }
            if (!(hitA || hitB || hitC))
            {
                return false;
            }
            // First() reads slot 0, which is filled by whichever edge hit first. The loop then
            // keeps the hit nearest the origin.
            point_of_intersection = intersections.First();
            for (int i = 1; i < intersections_index; ++i)
            {
                var intersection = intersections[i];
                if (intersection.distance(ray_origin) < point_of_intersection.distance(ray_origin))
                {
                    point_of_intersection = intersection;
                }
            }
            return true;
        }

        static double _point_line_distance(Vector3 point, Vector3 a, Vector3 b)
        {
            Vector3 AB = b - a;
            Vector3 AP = point - a;
            // Divides by zero when a equals b.
            return AB.cross(AP).length() / AB.length();
        }

        public static bool ray_segment(
                                        Vector3 ray_origin, Vector3 ray_direction_normalized,
                                        Vector3 b1, Vector3 b2,
                                        out Vector3 point_of_intersection,
                                        double hit_eps = 1e-6)
        {
            point_of_intersection = Vector3.Invalid;
            // The closest-point results are used only in the non-parallel branch.
            var anyHit = _ray_segment_closest_points2(ray_origin, ray_direction_normalized,
                                                      b1, b2, out var rayClosest, out var segClosest, out bool isParallel);

            if (isParallel)
            {// lines are parallel, this algorithm for finding hit (if any) is less prone to precision error that the one above (which is otherwise preferable)
                anyHit = _ray_segment_assume_parallel(ray_origin, ray_direction_normalized, b1, b2, out point_of_intersection, hit_eps);
            }
            else
            {
                if (!anyHit)
                {
                    return false;
                }
                // The closest points on the line and the segment must coincide within hit_eps to
                // count as a hit.
                if (!(segClosest.distance(rayClosest) < hit_eps))
                {
                    return false;
                }
                point_of_intersection = rayClosest;
            }

            return anyHit;
        }

        static Vector3 _point_segment_closest_point(Vector3 point, Vector3 a, Vector3 b)
        {
            Vector3 AP = point - a;
            Vector3 AB = b - a;
            double ab2 = AB.length_squared();
            // A degenerate segment collapses to its start point.
            if (ab2 < 1e-20)
            {
                return a;
            }
            double t = AB.dot(AP);
            double t012 = t / ab2;
            if (t012 <= 0.0)
            {
                return a;
            }
            else if (t012 >= 1.0)
            {
                return b;
            }
            return a + (AB * t012);
        }

        //Method Implementation
        //INPUTS:  L1.P0, L1.P1, L2.P0, L2.P1
        //OUTPUTS: *cp1 = Closest Point on Line 1 to Line 2
        //         *cp2 = Closest Point on Line 2 to Line 1
        static bool _ray_segment_closest_points(Vector3 ray_origin, Vector3 ray_direction, Vector3 b1, Vector3 b2,
                                                out Vector3 point_on_ray, out Vector3 point_on_b, out bool is_parallel)
        {
            //FROM: http://softsurfer.com/Archive/algorithm_0106/algorithm_0106.htm#dist_Point_to_Segment()
            //We have 2 lines, defined by the following equations:
            //   L1: P = P1 + s (P2 - P1)
            //   L2: P = P3 + t (P4 - P3)
            //Where:
            //   P1, P2 are 3D points which make up L1
            //   P3, P4 are 3D points which make up L2
            //   s and t are scalar parameters
            //The vector equations are:
            //   L1: P = P1 + s u1
            //   L2: P = P3 + t u2
            //Where:
            //    u1 = (P2 - P1), a vector in the direction of L1
            //    u2 = (P4 - P3), a vector in the direction of L2

            /**
             * Internal method implementation, which behaves slightly differently from above.
             * It will always calculate the closest points, but also return a bool which indicates whether the lines are parallel.
             * You should NOT ignore the bool result -- it is not an error indicator, but rather a return code which indicates that what appears to be
             * a normal result / closest point is actually NOT since the return value is undefined. Sorry for the lack of error handling / exceptions.
             */
            Func<Vector3, Vector3, Vector3, Vector3, double> dot = (m, n, o, p) => ((m.x - n.x) * (o.x - p.x) + (m.y - n.y) * (o.y - p.y) + (m.z - n.z) * (o.z - p.z));
            //Setup some temporary variables to reduce some math
            Vector3 P1 = ray_origin;
            // The ray is treated as a segment of length 100·|direction|, and s is clamped only at
            // 0.
            Vector3 P2 = ray_origin + (100 * ray_direction); // this is to turn the ray into a "line"
            double dP21P21 = dot(P2, P1, P2, P1);
            double dP42P42 = dot(b2, b1, b2, b1);
            double denomsq = (dP21P21 * dP42P42) - (dot(b2, b1, P2, P1) * dot(b2, b1, P2, P1));
            double denom = dP42P42;
            //The denominator cannot be percisely zero unless the lines are parallel (which is checked below)
            //See http://softsurfer.com/Archive/algorithm_0106/algorithm_0106.htm#dist_Point_to_Segment()
            //As such, the denominator will be very close to 0.0 but not exactly zero to due numerical precision errors
            //As such, we should check if they are nearly equal, and that will indicate parallelity
            is_parallel = false;     
            // Both tolerances are absolute, so very short segments count as parallel.
            if (NumericExtensions.IsEqualTo(denomsq, 0.0, 1e-9) || NumericExtensions.IsEqualTo(denom, 0.0, 1e-9))
            {//Lines are parallel
                point_on_ray = Vector3.Invalid;
                point_on_b = Vector3.Invalid;
                is_parallel = true;
                return false;
            }
            double s = ((dot(P1, b1, b2, b1) * dot(b2, b1, P2, P1)) - (dot(P1, b1, P2, P1) * dot(b2, b1, b2, b1))) / denomsq;
            double t = (dot(P1, b1, b2, b1) + (s * dot(b2, b1, P2, P1))) / denom;
            //Calculate the closest points
            if (t < 0.0) t = 0.0;
            if (t > 1.0) t = 1.0; //if we are clamping the segment
            if (s < 0.0) s = 0.0;
            point_on_ray = P1 + (s * (P2 - P1));
            point_on_b = b1 + (t * (b2 - b1));
            return true;
        }

        /// <summary>
        /// This follows the same segment-segment scheme, with s left unclamped above 1 so that the
        /// ray continues past P1.
        /// </summary>
        static bool _ray_segment_closest_points2(Vector3 ray_origin, Vector3 ray_direction_normalized, Vector3 b1, Vector3 b2,
                                                out Vector3 point_on_ray, out Vector3 point_on_b, out bool is_parallel)
        {
            point_on_ray = Vector3.Invalid;
            point_on_b = Vector3.Invalid;
            is_parallel = false;

            /* Algo from: http://geomalgorithms.com/a07-_distance.html
             * seg1 == ray (but compare to length 1 segment)
             * seg2 == segment-line
             */

            //Segment1 is segment from P1 to P0:
            Vector3 P0 = ray_origin;
            // The direction is scaled by 100, so a = 10000 for a unit direction. D is then larger
            // than SMALL_NUM for any non-tiny segment that is not parallel.
            Vector3 P1 = ray_origin + (100 * ray_direction_normalized); // extend the ray to a line instead

            //Segment2 is line b1-b2
            Vector3 u = P1 - P0;
            Vector3 v = b2 - b1;
            Vector3 w = P0 - b1;
            double a = u.dot(u);   // always >= 0
            double b = u.dot(v);
            double c = v.dot(v);   // always >= 0
            double d = u.dot(w);
            double e = v.dot(w);

            //Parameters to calculate the closest point
            double sc, tc;
            double D = a * c - b * b;   // always >= 0
            double sN, sD = D;      // sc = sN / sD, default sD = D >= 0
            double tN, tD = D;      // tc = tN / tD, default tD = D >= 0

            //To absorb cross-product magnitude precision error, or return false if lines are parallel (e.g. D approx 0)
            double SMALL_NUM = 1e-15;
            // Parallel or degenerate input is handed to the caller's parallel path.
            if (D < SMALL_NUM)
            {
                is_parallel = true;
                return false;
            }

            //Compute the line parameters of the two closest points, clipping the segment parameter to the segment
            sN = b * e - c * d;
            tN = a * e - b * d;
            // The segment parameter is clamped to [0,1], and sc is recomputed at the clamped end.
            if (tN < 0.0)           // tc < 0 => the t=0 edge is visible
            {
                tN = 0.0;
                // recompute sc for this edge
                if (-d < 0.0)
                    sN = 0.0;
                else if (-d > a)
                    sN = sD;
                else
                {
                    sN = -d;
                    sD = a;
                }
            }
            else if (tN > tD)       // tc > 1 => the t=1 edge is visible
            {
                tN = tD;
                // recompute sc for this edge
                if ((-d + b) < 0.0)
                    sN = 0;
                else if ((-d + b) > a)
                    sN = sD;
                else
                {
                    sN = (-d + b);
                    sD = a;
                }
            }
            // finally do the division to get sc and tc
            sc = (Math.Abs(sN) < SMALL_NUM ? 0.0 : sN / sD);
            // Values near zero are snapped to avoid tiny noise, since tD = D is never zero here.
            tc = (Math.Abs(tN) < SMALL_NUM ? 0.0 : tN / tD);

            point_on_ray = P0 + u * sc;
            point_on_b = b1 + v * tc;

            return true;
        }

        public static bool _ray_segment_assume_parallel(Vector3 ray_origin, Vector3 ray_direction, Vector3 a, Vector3 b, out Vector3 point_of_intersection, double hit_eps = 1e-6)
        {   //Note: this function both assumes and checks for the ray and segment being parallel
            point_of_intersection = Vector3.Invalid;
            // Checks that the ray origin lies on the segment's line, which is stronger than
            // parallel.
            if (_point_line_distance(ray_origin, a, b) >= hit_eps)
            {//ray and seg are not parallel
                return false;
            }
            var closest = _point_segment_closest_point(ray_origin, a, b);
            // The segment point nearest the origin must not lie behind the ray by more than
            // hit_eps.
            if ((closest - ray_origin).dot(ray_direction) < 0 - hit_eps)
            {//segment is on wrong side of ray
                return false;
            }
            point_of_intersection = closest;
            return true;
        }
    }
}
