using OpenTK.Mathematics;
using OpenTK.Graphics.OpenGL;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Stereonet3D
{
    /// <summary>
    /// 3D arrow marker for H3 trend/plunge visualization
    /// </summary>
    public class Arrow3D : ShaderCompatibleEntityBase
    {
        /// <summary>
        /// Vertex format for arrow rendering
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 24)] // 6 floats * 4 bytes = 24 bytes
        public struct ArrowVertex
        {
            /// <summary>
            /// Offsets 0, 4 and 8 hold the position and offsets 12, 16 and 20 hold the colour. The
            /// display profile reads the attributes at offsets 0 and 12, so moving fields breaks
            /// the shader binding.
            /// </summary>
            [FieldOffset(0)]  public float X;
            [FieldOffset(4)]  public float Y;
            [FieldOffset(8)]  public float Z;
            [FieldOffset(12)] public float R;
            [FieldOffset(16)] public float G;
            [FieldOffset(20)] public float B;
        }
        
        private readonly int _vertexBufferObject;
        
        // Stored vertex data
        private readonly ArrowVertex[] _vertices;
        
        /// <summary>
        /// Constructor - arrow geometry is computed immediately
        /// </summary>
        /// <param name="position">Anchor position of the arrow in 3D space</param>
        /// <param name="direction">Arrow direction (will be normalized)</param>
        /// <param name="totalHeight">Total arrow height (shaft + cone)</param>
        /// <param name="color">Arrow color</param>
        /// <param name="shaftRadius">Radius of the cylindrical shaft</param>
        /// <param name="coneHeightRatio">Ratio of cone height to total height (0-1)</param>
        /// <param name="segments">Number of segments for cylinder and cone</param>
        public Arrow3D(Vector3 position, Vector3 direction, float totalHeight, System.Drawing.Color color, 
                       float shaftRadius = 0.02f, float coneHeightRatio = 0.25f, int segments = 16)
        {
            // Convert color to float components
            float r = color.R / 255.0f;
            float g = color.G / 255.0f;
            float b = color.B / 255.0f;
            
            // Calculate cone properties
            float coneHeight = totalHeight * coneHeightRatio;
            // The cone base is twice the shaft radius. With the default 0.02 shaft, the base
            // radius is 0.04.
            float coneBaseRadius = shaftRadius * 2.0f; // Cone is typically wider than shaft
            
            // Generate cylinder mesh at origin (pointing along Z)
            float cylinderHeight = totalHeight - coneHeight; // Height of cylindrical portion
            // Both meshes are centred on the origin along Z. With totalHeight 1 and ratio 0.25,
            // the cylinder spans -0.375..0.375 and the cone spans -0.125..0.125 before the offset.
            var cylinderVertices = CylinderMesh.Generate(shaftRadius, cylinderHeight, 
                                                        segments, r, g, b);
            
            // Generate cone mesh at origin (pointing along Z)
            var coneVertices = ConeMesh.Generate(coneBaseRadius, coneHeight, segments, r, g, b);
            
            // Position cone so its base sits on top of the cylinder
            // Cylinder spans from -cylinderHeight/2 to +cylinderHeight/2
            // Cone spans from -coneHeight/2 (base) to +coneHeight/2 (tip)
            // Move the cone up by (cylinderHeight/2 + coneHeight/2)
            float coneZOffset = cylinderHeight / 2.0f - (-coneHeight / 2.0f);
            // The stride is 6 floats per vertex, and index 2 within each vertex is Z. Only Z is
            // shifted, so the colour stays untouched.
            for (int i = 2; i < coneVertices.Length; i += 6)
            {
                // In the example the offset is 0.375 + 0.125 = 0.5. This puts the cone base at
                // 0.375, on the cylinder top, and the tip at 0.625.
                coneVertices[i] += coneZOffset; // Offset Z coordinates
            }
            
            // Combine cylinder shaft and cone tip
            var combinedVertices = new float[cylinderVertices.Length + coneVertices.Length];
            // The cylinder vertices come first and the cone vertices follow. Both are drawn as one
            // triangle list, so the order only affects the layout in the buffer.
            System.Array.Copy(cylinderVertices, 0, combinedVertices, 0, cylinderVertices.Length);
            System.Array.Copy(coneVertices, 0, combinedVertices, cylinderVertices.Length, coneVertices.Length);
            
            // Create transformation matrix to orient the arrow along the direction
            Matrix4 transform = CreateTransformMatrix(direction, position, totalHeight);
            
            // Transform all vertices to the final orientation
            TransformVertices(combinedVertices, transform);
            
            // Convert to structured array
            _vertices = ConvertToStructuredArray(combinedVertices);
            
            // Generate buffer objects
            _vertexBufferObject = GL.GenBuffer();
            
            // Upload vertex data once (static)
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexBufferObject);
            // The upload goes to whichever GL context is current, so construction needs a live
            // context.
            GL.BufferData(BufferTarget.ArrayBuffer, 
                         _vertices.Length * Marshal.SizeOf<ArrowVertex>(), 
                         _vertices, 
                         BufferUsageHint.StaticDraw);
            
            // No VAO setup needed - handled by shader profile pattern
        }
        
        /// <summary>
        /// Convert flat float array to structured ArrowVertex array (6 floats per vertex)
        /// </summary>
        private static ArrowVertex[] ConvertToStructuredArray(float[] flat)
        {
            // This assumes a length divisible by 6. Any trailing partial vertex would be dropped.
            int vertexCount = flat.Length / 6;
            var structured = new ArrowVertex[vertexCount];
            
            for (int i = 0; i < vertexCount; i++)
            {
                int baseIndex = i * 6;
                structured[i] = new ArrowVertex
                {
                    X = flat[baseIndex],
                    Y = flat[baseIndex + 1],
                    Z = flat[baseIndex + 2],
                    R = flat[baseIndex + 3],
                    G = flat[baseIndex + 4],
                    B = flat[baseIndex + 5]
                };
            }
            
            return structured;
        }
        
        /// <summary>
        /// This counts vertices, not floats. With 16 segments it is 16*6 + 16*3 = 144.
        /// </summary>
        public override int VertexCount => _vertices.Length;
        
        /// <summary>
        /// Provide buffer info for shader profiles
        /// </summary>
        protected override Dictionary<System.Type, (int vbo, int stride)> GetBufferInfo()
        {
            return new Dictionary<System.Type, (int handle, int stride)>
            {
                { typeof(ArrowVertex), (_vertexBufferObject, Marshal.SizeOf<ArrowVertex>()) }
            };
        }
        
        /// <summary>
        /// Register the display rendering profile for Arrow3D
        /// </summary>
        protected override void RegisterDisplayProfile()
        {
            // Use ShaderRenderingProfileHelper for simple 3D interpolated coloring
            var displayProfile = ShaderRenderingProfileHelper.CreateArrow3DDisplayProfile<ArrowVertex>(0, 12);
            
            // Attribute offsets 0 and 12 must match the FieldOffsets of ArrowVertex.
            RegisterProfile(displayProfile);
        }
        
        /// <summary>
        /// Creates transformation matrix to orient arrow along direction
        /// </summary>
        /// <param name="direction">Target direction</param>
        /// <param name="position">Anchor position of the arrow</param>
        /// <param name="totalHeight">Total height of the arrow</param>
        /// <returns>Transformation matrix</returns>
        private static Matrix4 CreateTransformMatrix(Vector3 direction, Vector3 position, float totalHeight)
        {
            // Normalize the input direction
            Vector3 normalizedDirection = direction.Normalized();
            
            // Create rotation matrix that orients the arrow along the direction
            Matrix4 rotation = CreateRotationFromDirection(normalizedDirection);
            
            // Shift along the direction by half the total height
            Vector3 displacement = normalizedDirection * (totalHeight / 2.0f);
            // The shift by half the height is along the unnormalised-then-normalised direction. A
            // zero direction vector normalises to NaN, and every vertex becomes NaN.
            Matrix4 offset = Matrix4.CreateTranslation(position + displacement);
            
            // OpenTK uses row vectors, so rotation * offset rotates first and then translates.
            return rotation * offset;
        }
        
        /// <summary>
        /// Creates rotation matrix to orient along arbitrary direction
        /// </summary>
        /// <param name="forward">Target forward direction (normalized)</param>
        /// <returns>Rotation matrix</returns>
        private static Matrix4 CreateRotationFromDirection(Vector3 forward)
        {
            // Special cases for common directions to avoid gimbal lock issues
            if (System.Math.Abs(forward.Z - 1.0f) < 0.0001f && 
                System.Math.Abs(forward.X) < 0.0001f && 
                System.Math.Abs(forward.Y) < 0.0001f)
            {
                // Already pointing in +Z direction (our canonical arrow direction)
                return Matrix4.Identity;
            }
            
            // This exactly anti-parallel case would make the general cross-product basis
            // degenerate when up is parallel to forward.
            if (System.Math.Abs(forward.Z + 1.0f) < 0.0001f && 
                System.Math.Abs(forward.X) < 0.0001f && 
                System.Math.Abs(forward.Y) < 0.0001f)
            {
                // Pointing in -Z direction - rotate 180 degrees around X axis
                return Matrix4.CreateRotationX((float)System.Math.PI);
            }
            
            // General case using cross products
            Vector3 up = System.Math.Abs(forward.Z) > 0.9f ? Vector3.UnitY : Vector3.UnitZ;
            // The up vector is swapped to UnitY when forward is near ±Z. This keeps the cross
            // product away from zero length.
            Vector3 right = Vector3.Cross(up, forward).Normalized();
            // Forward and right are already orthonormal, so this completes a right-handed basis.
            Vector3 actualUp = Vector3.Cross(forward, right).Normalized();
            
            // Create rotation matrix from orthonormal basis
            return new Matrix4(
                right.X, right.Y, right.Z, 0,
                actualUp.X, actualUp.Y, actualUp.Z, 0,
                forward.X, forward.Y, forward.Z, 0,
                0, 0, 0, 1
            );
        }
        
        /// <summary>
        /// Apply transformation matrix to all vertices
        /// </summary>
        /// <param name="vertices">Vertex array (6 floats per vertex: X,Y,Z,R,G,B)</param>
        /// <param name="transform">Transformation matrix</param>
        private static void TransformVertices(float[] vertices, Matrix4 transform)
        {
            // The same 6-float stride as the mesh generators is assumed. Only indices 0 to 2 of
            // each vertex are positions.
            for (int i = 0; i < vertices.Length; i += 6)
            {
                // Extract position (first 3 components)
                Vector3 position = new Vector3(vertices[i], vertices[i + 1], vertices[i + 2]);
                
                // Transform position
                Vector3 transformed = Vector3.TransformPosition(position, transform);
                
                // Update position in vertex array
                vertices[i] = transformed.X;
                // TransformPosition applies the translation row. A direction transform would leave
                // the arrow at the origin.
                vertices[i + 1] = transformed.Y;
                vertices[i + 2] = transformed.Z;
                
                // Color components remain unchanged
            }
        }
        
        /// <summary>
        /// Cleanup resources
        /// </summary>
        public override void Dispose()
        {
            // Dispose of shader-managed buffers
            base.Dispose();
            
            // Only delete buffers that arrow3d created
            if (_vertexBufferObject != 0)
                GL.DeleteBuffer(_vertexBufferObject);
        }
    }
}
