/*
 * Finds where a ray meets an infinite plane, accepting only hits on or ahead of the ray origin.
 */
using System;

namespace LDViewport
{
    public static class RayUtils
    {
        public static bool RayPlaneIntersection(Ray ray, Vector3 planeCenter, Vector3 planeNormal, out Vector3 intersectionPoint)
        {
            intersectionPoint = Vector3.Zero;

            float denominator = Vector3.Dot(planeNormal, ray.Direction);
            if (Math.Abs(denominator) < 1e-6) // Ray is parallel to the plane
            {
                return false;
            }

            // For example, origin (0,5,0), direction (0,-1,0), and a plane through the origin with
            // normal (0,1,0) give t = -5 / -1 = 5, a hit at (0,0,0).
            float t = Vector3.Dot(planeCenter - ray.Position, planeNormal) / denominator;
            if (t < 0)
            {
                return false; // Intersection is behind the ray origin
            }

            intersectionPoint = ray.Position + ray.Direction * t;
            return true;
        }
    }
}
