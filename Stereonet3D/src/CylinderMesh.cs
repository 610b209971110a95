using OpenTK.Mathematics;
using System;

namespace Stereonet3D
{
    /// <summary>
    /// Utility class for generating cylinder mesh geometry
    /// </summary>
    public static class CylinderMesh
    {
        /// <summary>
        /// Generate cylinder vertices from origin pointing along Z-axis
        /// </summary>
        /// <param name="radius">Radius of the cylinder</param>
        /// <param name="height">Height of the cylinder</param>
        /// <param name="segments">Number of segments around the circumference</param>
        /// <param name="r">Red color component (0-1)</param>
        /// <param name="g">Green color component (0-1)</param>
        /// <param name="b">Blue color component (0-1)</param>
        /// <returns>Vertex array with 6 floats per vertex (X, Y, Z, R, G, B)</returns>
        public static float[] Generate(float radius, float height, int segments, float r, float g, float b)
        {
            // At least three segments are needed to form a closed tube.
            if (segments < 3)
                throw new ArgumentException("Cylinder must have at least 3 segments", nameof(segments));
                
            // Each quad is made of 2 triangles, 6 vertices per quad
            // Each vertex has 6 floats (X, Y, Z, R, G, B)
            // So we need segments * 6 * 6 floats
            var vertices = new float[segments * 6 * 6];
            float halfHeight = height / 2.0f;
            
            float angleStep = (float)(2.0 * Math.PI / segments);
            
            int vertexIndex = 0;
            
            for (int i = 0; i < segments; i++)
            {
                float angle1 = i * angleStep;
                // The modulo closes the ring exactly on the first angle. No caps are generated.
                float angle2 = ((i + 1) % segments) * angleStep;
                
                // Calculate circle vertices
                float x1_bottom = radius * (float)Math.Cos(angle1);
                float y1_bottom = radius * (float)Math.Sin(angle1);
                float x1_top = x1_bottom;
                float y1_top = y1_bottom;
                
                float x2_bottom = radius * (float)Math.Cos(angle2);
                float y2_bottom = radius * (float)Math.Sin(angle2);
                float x2_top = x2_bottom;
                float y2_top = y2_bottom;
                
                // First triangle
                // Bottom vertex
                vertices[vertexIndex++] = x1_bottom; // X
                vertices[vertexIndex++] = y1_bottom; // Y
                // The tube spans -height/2..height/2, centred on the origin like the cone.
                vertices[vertexIndex++] = -halfHeight; // Z
                vertices[vertexIndex++] = r; // R
                vertices[vertexIndex++] = g; // G
                vertices[vertexIndex++] = b; // B
                
                // Top vertex (same X,Y, different Z)
                vertices[vertexIndex++] = x1_top; // X
                vertices[vertexIndex++] = y1_top; // Y
                vertices[vertexIndex++] = halfHeight; // Z
                vertices[vertexIndex++] = r; // R
                vertices[vertexIndex++] = g; // G
                vertices[vertexIndex++] = b; // B
                
                // Top vertex for next segment
                vertices[vertexIndex++] = x2_top; // X
                vertices[vertexIndex++] = y2_top; // Y
                vertices[vertexIndex++] = halfHeight; // Z
                vertices[vertexIndex++] = r; // R
                vertices[vertexIndex++] = g; // G
                vertices[vertexIndex++] = b; // B
                
                // Second triangle
                // Bottom vertex (same as above)
                vertices[vertexIndex++] = x1_bottom; // X
                vertices[vertexIndex++] = y1_bottom; // Y
                vertices[vertexIndex++] = -halfHeight; // Z
                vertices[vertexIndex++] = r; // R
                vertices[vertexIndex++] = g; // G
                vertices[vertexIndex++] = b; // B
                
                // Top vertex for next segment (same as above)
                vertices[vertexIndex++] = x2_top; // X
                vertices[vertexIndex++] = y2_top; // Y
                vertices[vertexIndex++] = halfHeight; // Z
                vertices[vertexIndex++] = r; // R
                vertices[vertexIndex++] = g; // G
                vertices[vertexIndex++] = b; // B
                
                // Bottom vertex for next segment
                vertices[vertexIndex++] = x2_bottom; // X
                vertices[vertexIndex++] = y2_bottom; // Y
                vertices[vertexIndex++] = -halfHeight; // Z
                vertices[vertexIndex++] = r; // R
                vertices[vertexIndex++] = g; // G
                vertices[vertexIndex++] = b; // B
            }
            
            return vertices;
        }
    }
}
