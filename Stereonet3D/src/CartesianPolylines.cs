/*
 * Packs a set of colored 3D polylines into one static vertex buffer and draws them all as separate
 * line strips with a single multi-draw call. The constructor flattens every non-empty polyline
 * into consecutive vertices and records where each one starts and how many vertices it has. Render
 * later passes those two arrays to MultiDrawArrays. The base class builds the VAO from
 * GetBufferInfo and the registered display profile, whose attribute offsets 0 and 12 match the X
 * and R fields of the vertex struct.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK.Graphics.OpenGL;
using OpenTK.Mathematics;
using System.Runtime.InteropServices;

namespace Stereonet3D
{
    public class CartesianPolylines : ShaderCompatibleEntityBase
    {
        /// <summary>
        /// Six floats take 24 bytes, with position at offset 0 and color at offset 12; the display
        /// profile's attribute offsets rely on this layout.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 24)]
        public struct CartesianVertex
        {
            [FieldOffset(0)] public float X;
            [FieldOffset(4)] public float Y;
            [FieldOffset(8)] public float Z;
            [FieldOffset(12)] public float R;
            [FieldOffset(16)] public float G;
            [FieldOffset(20)] public float B;
        }

        private readonly CartesianVertex[] _vertices;
        /// <summary>
        /// For each polyline, this holds the index of its first vertex in _vertices; it pairs
        /// element by element with _vertexCounts.
        /// </summary>
        private readonly int[] _vertexIndexStarts;
        private readonly int[] _vertexCounts;
        private readonly int _vertexBufferObject;
        private readonly float _lineWidth;

        public CartesianPolylines(IList<(IList<Vector3> points, Color color)> polylines, float lineWidth = 1f)
        {
            _lineWidth = lineWidth;
            InitializeVertexData(polylines, out _vertices, out _vertexIndexStarts, out _vertexCounts);
            _vertexBufferObject = GL.GenBuffer();
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer,
                _vertices.Length * Marshal.SizeOf<CartesianVertex>(),
                _vertices,
                BufferUsageHint.StaticDraw);
        }
        public override int VertexCount  => _vertices.Length;
        /// <summary>
        /// Provide buffer info for shader profiles
        /// </summary>
        protected override Dictionary<System.Type, (int vbo, int stride)> GetBufferInfo()
        {
            return new Dictionary<System.Type, (int handle, int stride)>
            {
                { typeof(CartesianVertex), (_vertexBufferObject, Marshal.SizeOf<CartesianVertex>()) }
            };
        }
        
        /// <summary>
        /// Register the display rendering profile for CartesianPolylines
        /// </summary>
        protected override void RegisterDisplayProfile()
        {
            var attributes = new[]
            {
                new VertexAttributeDescriptor("aPosition", 3, VertexAttribPointerType.Float, typeof(CartesianVertex), 0, true),
                new VertexAttributeDescriptor("aColor", 3, VertexAttribPointerType.Float, typeof(CartesianVertex), 12, true)
            };
            var displayProfile = new ShaderRenderingProfile(
                profileKind: ShaderProfileKind.Display,
                attributeDescriptors: attributes,
                primitiveType: PrimitiveType.LineStrip,
                preRenderSetup: (shader) =>
                {
                    // This resets the width to 1, but Render sets _lineWidth after invoking this
                    // setup, so the per-instance width is the one used for drawing.
                    GL.LineWidth(1.0f);
                }
            );
            RegisterProfile(displayProfile);
        }
        
        /// <summary>
        /// Custom render method that handles MultiDrawArrays for multiple polylines
        /// </summary>
        public override void Render(Shader shader, ShaderRenderingProfile profile)
        {
            // A profile this entity does not support returns before any GL state changes, so
            // nothing is drawn.
            if (!SupportsProfile(profile)) return;
            
            profile.PreRenderSetup?.Invoke(shader);
            
            // Set line width before drawing
            GL.LineWidth(_lineWidth);
            
            int vao = GetOrCreateVao(shader, profile);
            GL.BindVertexArray(vao);
            
            // Use MultiDrawArrays for drawing multiple polylines in one call
            // Use the pre-calculated indices and counts from initialization
            var starts = _vertexIndexStarts;
            var counts = _vertexCounts;
            
            // Each recorded polyline is drawn as its own strip, so separate polylines are never
            // joined; for example, polylines of 3 and 2 points give starts [0,3] and counts [3,2].
            GL.MultiDrawArrays(PrimitiveType.LineStrip, starts, counts, starts.Length);
            
            GL.BindVertexArray(0);
            profile.PostRenderCleanup?.Invoke(shader);
        }

        private void InitializeVertexData(
            IList<(IList<Vector3> points, Color color)> polylines,
            out CartesianVertex[] vertices,
            out int[] vertexIndexStarts,
            out int[] vertexCounts)
        {
            var vertexList = new System.Collections.Generic.List<CartesianVertex>();
            var indexStarts = new System.Collections.Generic.List<int>();
            var counts = new System.Collections.Generic.List<int>();

            foreach (var (points, color) in polylines)
            {
                // A null or empty polyline gets no entry in the starts or counts arrays, so the
                // draw count covers only non-empty polylines.
                if (points == null || points.Count == 0) continue;

                // Store the starting vertex index for this polyline
                indexStarts.Add(vertexList.Count);

                // Color bytes from 0 to 255 are scaled to floats from 0 to 1, and every vertex of
                // one polyline gets the same color.
                float r = color.R / 255.0f;
                float g = color.G / 255.0f;
                float b = color.B / 255.0f;

                foreach (var pt in points)
                {
                    vertexList.Add(new CartesianVertex { X = pt.X, Y = pt.Y, Z = pt.Z, R = r, G = g, B = b });
                }

                counts.Add(points.Count);
            }

            vertices = vertexList.ToArray();
            vertexIndexStarts = indexStarts.ToArray();
            vertexCounts = counts.ToArray();
        }

        /// <summary>
        /// Base-class resources are released first, then the vertex buffer this instance generated;
        /// a zero handle is skipped.
        /// </summary>
        public override void Dispose()
        {
            // Dispose of shader-managed buffers
            base.Dispose();
            
            // Only delete buffers that cartesianpolylines created
            if (_vertexBufferObject != 0) 
                GL.DeleteBuffer(_vertexBufferObject);
        }
    }
}
