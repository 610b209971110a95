using System.Collections.Generic;
using System.Drawing; // For Color
using DipsData; // For BearingData
using BearingData = DipsData.BearingData;
using OpenTK.Graphics.OpenGL;
using OpenTK.Mathematics;
using System.Runtime.InteropServices; // For Marshal.SizeOf

namespace Stereonet3D
{
    /// <summary>
    /// Represents a 3D line visual element that can be added to a Stereonet.
    /// Multiple polylines are efficiently batched for rendering using glMultiDrawArrays.
    /// Supports Display and Selection rendering modes.
    /// </summary>
    public class Polylines : ShaderCompatibleEntityBase
    {
        /// <summary>
        /// Represents a vertex in a polyline with trend, plunge, and color information.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 20)] // Explicitly define size: 2+3 floats * 4 bytes/float = 20 bytes
        public struct PolylineVertex
        {
            /// <summary>
            /// Field offsets must match the attribute offsets in RegisterDisplayProfile: Trend and
            /// Plunge at 0 and 4 form the two-float aPosition, and R, G, B from 8 to 19 form
            /// aColor. Moving a field here means changing those descriptors too.
            /// </summary>
            [FieldOffset(0)] public float Trend;
            [FieldOffset(4)] public float Plunge;
            [FieldOffset(8)] public float R;
            [FieldOffset(12)] public float G;
            [FieldOffset(16)] public float B;
        }

        // Batched data
        private readonly PolylineVertex[] _vertices;
        /// <summary>
        /// Each entry is the index of a polyline's first vertex in _vertices. Together with
        /// _vertexCounts it is passed straight to MultiDrawArrays, so both arrays must keep the
        /// same length and order.
        /// </summary>
        private readonly int[] _vertexIndexStarts; // Start index per line (in vertices)
        private readonly int[] _vertexCounts;      // Count per line (in vertices)

        // OpenGL buffers
        private readonly int _vertexBufferObject;

        // Line width for rendering
        private readonly float _lineWidth;

        /// <summary>
        /// Creates a new polyline visual element.
        /// </summary>
        /// <param name="polylines">The polylines to add. Each tuple item1 is the polyline path and item2 is its color.</param>
        /// <param name="lineWidth">The width of the lines in pixels.</param>
        public Polylines(
            IList<(IList<BearingData.TrendPlunge> polyline, Color color)> polylines,
            float lineWidth = 1.0f)
        {
            _lineWidth = lineWidth;

            // Build interleaved vertex data
            InitializeVertexDataFromPolylines(polylines, out _vertices, out _vertexIndexStarts, out _vertexCounts);

            // Generate VBO
            _vertexBufferObject = GL.GenBuffer();

            // Upload VBO data
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexBufferObject);
            // The byte size comes from Marshal.SizeOf, which is 20 because of the explicit layout.
            // For example, 3 polylines of 10 vertices upload 30 * 20 = 600 bytes.
            GL.BufferData(BufferTarget.ArrayBuffer, _vertices.Length * Marshal.SizeOf<PolylineVertex>(), _vertices, BufferUsageHint.StaticDraw);
        }

        // --- ShaderCompatibleEntityBase Abstract Implementations ---

        public override int VertexCount => _vertices.Length;

        /// <summary>
        /// The buffer is keyed by the vertex struct type, and each attribute descriptor names a
        /// StructType. This presumably lets the base class find the buffer and stride for each
        /// attribute.
        /// </summary>
        protected override Dictionary<System.Type, (int vbo, int stride)> GetBufferInfo()
        {
            return new Dictionary<System.Type, (int bufferId, int elementSizeBytes)>
            {
                { typeof(PolylineVertex), (_vertexBufferObject, Marshal.SizeOf<PolylineVertex>()) }
            };
        }

        /// <summary>
        /// The display profile draws line strips without an element buffer, because Render issues
        /// one MultiDrawArrays call over ranges of the vertex buffer.
        /// </summary>
        protected override void RegisterDisplayProfile()
        {
            var attributes = new VertexAttributeDescriptor[]
            {
                new VertexAttributeDescriptor(
                    attributeName: "aPosition",
                    componentCount: 2, // Vector2 for Trend (x) and Plunge (y)
                    dataType: VertexAttribPointerType.Float,
                    structType: typeof(PolylineVertex),
                    offsetInStruct: 0 // Trend/Plunge at the beginning of the struct
                ),
                new VertexAttributeDescriptor(
                    attributeName: "aColor",
                    componentCount: 3, // R, G, B
                    dataType: VertexAttribPointerType.Float,
                    structType: typeof(PolylineVertex),
                    offsetInStruct: 8 // Color after two floats (2 * 4 bytes = 8 bytes)
                )
            };

            // The pre-render hook sets a width of 1. Render then sets _lineWidth after the hook
            // runs, so the per-entity width is the one that applies.
            var displayProfile = new ShaderRenderingProfile(
                ShaderProfileKind.Display,
                attributes,
                PrimitiveType.LineStrip,
                null, // No element buffer for multidraw
                (shader) =>
                {
                    GL.LineWidth(1.0f); // Default for display profile, can be overridden per entity.
                }
            );
            RegisterProfile(displayProfile);
        }

        // --- IRenderable Implementation ---

        public override void Render(Shader shader, ShaderRenderingProfile profile)
        {
            // Render does nothing for a profile this entity has not registered.
            if (!SupportsProfile(profile)) return;

            profile.PreRenderSetup?.Invoke(shader);

            // This runs after PreRenderSetup so the entity's own width replaces the profile
            // default.
            GL.LineWidth(_lineWidth); // Set line width per entity
            GL.BindVertexArray(GetOrCreateVao(shader, profile));

            // Use glMultiDrawArrays for efficiency
            GL.MultiDrawArrays(PrimitiveType.LineStrip, _vertexIndexStarts, _vertexCounts, _vertexIndexStarts.Length);
            // Unbinding keeps later GL calls from changing this entity's VAO state.
            GL.BindVertexArray(0); // Unbind VAO

            profile.PostRenderCleanup?.Invoke(shader);
        }

        // --- CPU-Side Data Preparation ---
        private void InitializeVertexDataFromPolylines(
            IList<(IList<BearingData.TrendPlunge> polyline, Color color)> polylines,
            out PolylineVertex[] vertices,
            out int[] vertexIndexStarts,
            out int[] vertexCounts)
        {
            // Lists grow as vertices are added. Polylines that are skipped add nothing, so the
            // start and count arrays stay paired.
            var tempVerticesList = new List<PolylineVertex>();
            var tempVertexStartsList = new List<int>();
            var tempVertexCountsList = new List<int>();

            foreach (var (polyline, color) in polylines)
            {
                // Null or empty paths are dropped. The output arrays can therefore be shorter than
                // the input list, and an empty input gives empty arrays and a draw call with a
                // count of zero.
                if (polyline == null || polyline.Count == 0) continue;

                // The start of this polyline is the number of vertices already emitted. For
                // example, after paths of 4 and 3 vertices, the next start is 7.
                tempVertexStartsList.Add(tempVerticesList.Count);

                // Colour bytes from 0 to 255 are mapped to floats from 0 to 1. For example, R =
                // 128 becomes about 0.502. Alpha is dropped.
                float r = color.R / 255f;
                float g = color.G / 255f;
                float b = color.B / 255f;

                foreach (var tp in polyline)
                {
                    // Each trend and plunge is passed through EnsureBearingValidRange before it is
                    // stored, and only the values it outputs reach the GPU.
                    DipsUtility.EnsureBearingValidRange(tp.Trend, tp.Plunge, out double t, out double p, false);

                    tempVerticesList.Add(new PolylineVertex
                    {
                        Trend = (float)t,
                        Plunge = (float)p,
                        R = r,
                        G = g,
                        B = b
                    });
                }
                // The count is taken from polyline.Count, which equals the number of vertices
                // added above because every point adds exactly one vertex.
                tempVertexCountsList.Add(polyline.Count);
            }
            vertices = tempVerticesList.ToArray();
            vertexIndexStarts = tempVertexStartsList.ToArray();
            vertexCounts = tempVertexCountsList.ToArray();
        }


        // --- IDisposable Implementation ---
        public override void Dispose()
        {
            base.Dispose(); // Call the base implementation
            // The buffer is deleted only when its handle is non-zero.
            if (_vertexBufferObject != 0) GL.DeleteBuffer(_vertexBufferObject);
        }
    }
}
