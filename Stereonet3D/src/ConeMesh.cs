using OpenTK.Mathematics;
using System;

namespace Stereonet3D
{
    /// <summary>
    /// Utility class for generating cone mesh geometry
    /// </summary>
    public static class ConeMesh
    {
        /// <summary>
        /// Generate cone vertices from origin pointing along Z-axis
        /// </summary>
        /// <param name="baseRadius">Radius of the cone base</param>
        /// <param name="height">Height of the cone</param>
        /// <param name="segments">Number of segments around the circumference</param>
        /// <param name="r">Red color component (0-1)</param>
        /// <param name="g">Green color component (0-1)</param>
        /// <param name="b">Blue color component (0-1)</param>
        /// <returns>Vertex array with 6 floats per vertex (X, Y, Z, R, G, B)</returns>
        public static float[] Generate(float baseRadius, float height, int segments, float r, float g, float b)
        {
            // Fewer than 3 segments cannot enclose a base, so such input is rejected.
            if (segments < 3)
                throw new ArgumentException("Cone must have at least 3 segments", nameof(segments));
                
            // Each triangle is 3 vertices × 6 floats = 18 floats, and we need 'segments' triangles
            var vertices = new float[segments * 3 * 6];
            float halfHeight = height / 2.0f;
            
            float angleStep = (float)(2.0 * Math.PI / segments);
            
            // Tip vertex (same for all triangles)
            float tipX = 0f, tipY = 0f, tipZ = halfHeight;
            
            int vertexIndex = 0;
            
            for (int i = 0; i < segments; i++)
            {
                float angle1 = i * angleStep;
                // The modulo closes the ring: the last triangle reuses angle 0 exactly instead of
                // 2π, avoiding a float gap.
                float angle2 = ((i + 1) % segments) * angleStep;
                
                // Calculate base circle vertices
                float base1X = baseRadius * (float)Math.Cos(angle1);
                float base1Y = baseRadius * (float)Math.Sin(angle1);
                float base2X = baseRadius * (float)Math.Cos(angle2);
                float base2Y = baseRadius * (float)Math.Sin(angle2);
                
                // First vertex - base point 1
                vertices[vertexIndex++] = base1X;
                vertices[vertexIndex++] = base1Y;
                // The base sits at -height/2 and the tip at +height/2. Arrow3D's Z offset relies
                // on this centring.
                vertices[vertexIndex++] = -halfHeight;
                vertices[vertexIndex++] = r;
                vertices[vertexIndex++] = g;
                vertices[vertexIndex++] = b;
                
                // Second vertex - base point 2
                vertices[vertexIndex++] = base2X;
                vertices[vertexIndex++] = base2Y;
                vertices[vertexIndex++] = -halfHeight;
                vertices[vertexIndex++] = r;
                vertices[vertexIndex++] = g;
                vertices[vertexIndex++] = b;
                
                // Third vertex - tip
                vertices[vertexIndex++] = tipX;
                vertices[vertexIndex++] = tipY;
                vertices[vertexIndex++] = tipZ;
                vertices[vertexIndex++] = r;
                vertices[vertexIndex++] = g;
                vertices[vertexIndex++] = b;
            }
            
            // The base is not capped, so only the side triangles are emitted.
            return vertices;
        }
        
    }
}
