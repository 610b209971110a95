/*
 * Stores a polyline of trend and plunge points with one colour-and-flag record per point. It draws
 * them as a line strip, or as a single point when there is only one vertex. PolylineFactory builds
 * the two parallel arrays; Polyline uploads the positions once and uploads the attribute array
 * again after each colour, selection or ID change. The attribute record mirrors the pole record:
 * three colour floats, then a uint whose low byte holds flags and whose upper 24 bits hold the
 * selection ID. Render sets the line width or point size before drawing and resets the point size
 * afterwards.
 */
using OpenTK.Graphics.OpenGL;
using OpenTK.Mathematics;
using System.Runtime.InteropServices;
using DipsData;
using DipsData.BearingData;
using System.Windows.Media;
using DipsStereonet;

namespace Stereonet3D
{
    public class PolylineFactory
    {
        /// <summary>
        /// These are parallel arrays of equal length; entry i of the attribute array belongs to
        /// point i.
        /// </summary>
        public readonly PolylinePointPacked[] _vertices;
        public readonly PolylineAttributesPacked[] _polylineAttributes;
        // Constructor
        public PolylineFactory(PolylinePointPacked[] vertices)
        {
            // The array is kept by reference, not copied.
            _vertices = vertices;
            _polylineAttributes = new PolylineAttributesPacked[_vertices.Length];
            // Each point starts visible, not selected and green, with zero ID bits; the highlight
            // flag is left clear and has no property in this struct.
            for (var i = 0; i < _polylineAttributes.Length; i++)
            {
                // The ref edits the array entry itself; changes to a copy would be lost.
                ref var attribute = ref _polylineAttributes[i];
                attribute.Visible = true;
                attribute.Selected = false;
                attribute.Color = Colors.Green;
            }
        }

        // Packed structures to match GLSL std430 layout for performance.
        // PolylinePointPacked: 2 floats (Trend and Plunge)
        // PolylineAttributesPacked: Color and state flags
        [StructLayout(LayoutKind.Explicit, Size = 8)]
        public struct PolylinePointPacked
        {
            [FieldOffset(0)]
            public float Trend;
            [FieldOffset(4)]
            public float Plunge;

            /// <summary>
            /// Narrows both values to float with no range adjustment, unlike
            /// ConvertTrendPlungeToPolylinePoint in Polyline.
            /// </summary>
            public static implicit operator PolylinePointPacked(TrendPlunge tp)
            {
                return new PolylinePointPacked { Trend = (float)tp.Trend, Plunge = (float)tp.Plunge };
            }
        }

        /// <summary>
        /// Uses the same 16-byte layout as PoleAttributesPacked, so both have colour at offset 0
        /// and flags at offset 12.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        public struct PolylineAttributesPacked
        {
            // Color (RGB) - 12 bytes (3 floats)
            [FieldOffset(0)]
            private float R;
            [FieldOffset(4)]
            private float G;
            [FieldOffset(8)]
            private float B;

            // Attributes (uint) containing flags and ID - 4 bytes, consistent with the Pole struct layout
            [FieldOffset(12)]
            private PolylineRenderAttributes attributes;
            [Flags]
            private enum PolylineRenderAttributes : uint
            {
                None = 0,
                Visible = 1 << 0, // bit 0: pole is visible
                Highlighted = 1 << 1, // bit 1: pole is highlighted
                Selected = 1 << 2, // bit 2: pole is selected
                All = ~0U     // bits 0-7: All special persistent state, bits 8-31: pipeline ID (set during render)
            }

            public void SetSelectingId(uint selectingId)
            {
                // Keeps the low byte of flags and puts the low 24 bits of the ID above it; for
                // example, Visible (0x01) with ID 0xABCDEF gives 0xABCDEF01.
                var packedId = ((uint)attributes & 0xFF) | ((selectingId & 0xFFFFFF) << 8);
                attributes = (PolylineRenderAttributes)packedId;
            }

            // Color property to convert between Float3 (R,G,B) and System.Windows.Media.Color
            public Color Color
            {
                // The cast back to bytes truncates; alpha is not stored, so the result is always
                // opaque.
                get => Color.FromRgb((byte)(R * 255), (byte)(G * 255), (byte)(B * 255));
                set
                {
                    R = value.R / 255f;
                    G = value.G / 255f;
                    B = value.B / 255f;
                }
            }

            // Visible property corresponds to bit 0 (1)
            public bool Visible
            {
                get => (attributes & PolylineRenderAttributes.Visible) == PolylineRenderAttributes.Visible;
                set
                {
                    if (value)
                        attributes |= PolylineRenderAttributes.Visible;
                    else
                        attributes &= ~PolylineRenderAttributes.Visible;
                }
            }


            public bool Selected
            {
                get => (attributes & PolylineRenderAttributes.Selected) == PolylineRenderAttributes.Selected;
                set
                {
                    if (value)
                        attributes |= PolylineRenderAttributes.Selected;
                    else
                        attributes &= ~PolylineRenderAttributes.Selected;
                }
            }
        }
    }
    /// <summary>
    /// A selectable polyline whose points all share one selection ID; VertexCount is the point
    /// count and drives both drawing and every attribute loop.
    /// </summary>
    public class Polyline : SelectableEntityBase
    {
        private readonly PolylineFactory polylines;
        private int _vertexBufferObject;
        private int _vertexAttributeBufferObject;
        /// <summary>
        /// Only Render uses this, and it applies it only when there is more than one vertex.
        /// </summary>
        private readonly float _lineWidth; 

        /// <summary>
        /// Constructor: Creates the Polyline ShaderCompatibleEntityBase from an input collection of TrendPlunge.
        /// </summary>
        /// <param name="polylinePoints">An enumerable of TrendPlunge points defining the polyline.</param>
        /// <param name="lineWidth">The desired width of the line segments in pixels.</param>
        public Polyline(IEnumerable<TrendPlunge> polylinePoints, float lineWidth=ShaderRenderingProfileHelper.LINE_WIDTH)
        {
            _lineWidth = lineWidth;
            // Each point passes through ConvertTrendPlungeToPolylinePoint, so the stored values
            // are the ones returned by DipsUtility.EnsureBearingValidRange rather than the raw
            // input.
            var packedPoints = polylinePoints
                               .Select(tp => ConvertTrendPlungeToPolylinePoint(tp))
                               .ToArray();

            polylines = new PolylineFactory(packedPoints);

            // Create and bind the Vertex Buffer Object (VBO)
            _vertexBufferObject = GL.GenBuffer();
            _vertexAttributeBufferObject = GL.GenBuffer();
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer,
                          polylines._vertices.Length * Marshal.SizeOf(typeof(PolylineFactory.PolylinePointPacked)),
                          polylines._vertices,
                          BufferUsageHint.StaticDraw);

            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexAttributeBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer,
                          polylines._polylineAttributes.Length * Marshal.SizeOf(typeof(PolylineFactory.PolylineAttributesPacked)),
                          polylines._polylineAttributes,
                          BufferUsageHint.DynamicDraw);
        }

        private static PolylineFactory.PolylinePointPacked ConvertTrendPlungeToPolylinePoint(TrendPlunge trendPlunge)
        {
            DipsUtility.EnsureBearingValidRange(trendPlunge.Trend, trendPlunge.Plunge, out var trend, out var plunge, false);
            return new PolylineFactory.PolylinePointPacked
            {
                Trend = (float)(trend),
                Plunge = (float)(plunge)
            };
        }

        protected override void RegisterDisplayProfile()
        {
            // The display profile is given the shared LINE_WIDTH constant, not _lineWidth, with
            // colour at offset 0 of the attribute struct.
            var profile = ShaderRenderingProfileHelper.CreatePolylineDisplayProfile<PolylineFactory.PolylinePointPacked, PolylineFactory.PolylineAttributesPacked>(ShaderProfileKind.Display,0, 0, 12, ShaderRenderingProfileHelper.LINE_WIDTH);
            RegisterProfile(profile);
        }

        protected override void RegisterSelectionProfile() 
        {
            // Offset 12 points the selection shader at the flag-and-ID uint.
            var selectingProfile = ShaderRenderingProfileHelper.CreatePolylineSelectingProfile<PolylineFactory.PolylinePointPacked, PolylineFactory.PolylineAttributesPacked>(ShaderProfileKind.Selecting, 0, 12, ShaderRenderingProfileHelper.LINE_WIDTH);
            RegisterProfile(selectingProfile);
        }

        public override void SetSelectionId(uint selectionId)
        {
            var vertexCount = VertexCount;
            // An empty polyline returns here without touching the GPU buffer.
            if(vertexCount <= 0)
            {
                return;
            }
            for (int i = 0; i < vertexCount; i++)
            {
                // Every point of this polyline gets the same ID bits, and its flags in the low
                // byte are kept.
                polylines._polylineAttributes[i].SetSelectingId(selectionId);

            }

            // update the buffer
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexAttributeBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer,
                      polylines._polylineAttributes.Length * Marshal.SizeOf(typeof(PolylineFactory.PolylineAttributesPacked)),
                      polylines._polylineAttributes,
                      BufferUsageHint.DynamicDraw);
        }

        protected override Dictionary<Type, (int vbo, int stride)> GetBufferInfo() =>
            new Dictionary<Type, (int, int)>
            {
                { typeof(PolylineFactory.PolylinePointPacked), (_vertexBufferObject, Marshal.SizeOf(typeof(PolylineFactory.PolylinePointPacked))) },
                { typeof(PolylineFactory.PolylineAttributesPacked), (_vertexAttributeBufferObject, Marshal.SizeOf(typeof(PolylineFactory.PolylineAttributesPacked))) }
            };

        // New, concrete implementation required by the base class.
        public override int VertexCount => polylines._vertices.Length;

        public override void SetSelected(bool selected)
        {
            UpdateAllPoints(selected);
        }

        /// <summary>
        /// Sets the selected bit on every point and uploads the whole attribute array again.
        /// </summary>
        private void UpdateAllPoints(bool selected)
        {
            for (int i = 0; i < VertexCount; i++)
            {
                polylines._polylineAttributes[i].Selected = selected;
            }
            
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexAttributeBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer,
                      polylines._polylineAttributes.Length * Marshal.SizeOf(typeof(PolylineFactory.PolylineAttributesPacked)),
                      polylines._polylineAttributes,
                      BufferUsageHint.DynamicDraw);
        }

        public void SetBaseColor(Color color)
        {
            SetColor(color);
        }

        // --- Method to update all attributes at once ---
        public void UpdateAll(Action<int> updateAction)
        {
            for (int i = 0; i < VertexCount; i++)
            {
                updateAction(i);
            }

            // Re-upload the modified attribute array
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexAttributeBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer,
                      polylines._polylineAttributes.Length * Marshal.SizeOf(typeof(PolylineFactory.PolylineAttributesPacked)),
                      polylines._polylineAttributes,
                      BufferUsageHint.DynamicDraw);
        }

        public override Shader GetSelectionShader() => ShaderRegistry.SelectingLine;

        public void SetColor(Color color)
        {
            // Writing through the array element changes the struct stored in the array, not a copy
            // of it.
            UpdateAll((i) => polylines._polylineAttributes[i].Color = color);
        }

        /// <summary>
        /// Overridden render method to handle both single points (GL_POINTS) and multi-point segments (GL_LINE_STRIP).
        /// </summary>
        public override void Render(Shader shader, ShaderRenderingProfile profile)
        {
            // 1. Check if the profile is registered for this Entity 
            if (!SupportsProfile(profile))
                return;

            // Pre-setup runs before any GL state change here, and PostRenderCleanup runs last,
            // after the point size is reset.
            profile.PreRenderSetup?.Invoke(shader);
            // 2. Determine effective rendering settings
            // Use Points (0) if there's only one vertex, otherwise use the provided LineStrip
            if (VertexCount > 1)
                GL.LineWidth(_lineWidth);

            // A line strip with one vertex draws nothing in OpenGL, so a single vertex is drawn as
            // a point at POINT_SIZE instead.
            var primitiveType = VertexCount == 1
                                ? PrimitiveType.Points
                                : profile.PrimitiveType;

            if (VertexCount == 1)
                GL.PointSize(ShaderRenderingProfileHelper.POINT_SIZE);

            // Binds the VAO returned for this shader and profile pair, then draws all VertexCount
            // vertices from index 0.
            GL.BindVertexArray(GetOrCreateVao(shader, profile));

            // 4. Draw the primitive
            GL.DrawArrays(primitiveType, 0, VertexCount);

            // 6. Cleanup
            if (VertexCount == 1)
                GL.PointSize(1.0f);
            // The point size is reset to 1.0 only on the single-vertex path; the line width set
            // above is left as it is.
            profile.PostRenderCleanup?.Invoke(shader);
        }

        /// <summary>
        /// Zero marks a deleted buffer, so repeat calls skip the deletes before calling the base
        /// Dispose.
        /// </summary>
        public override void Dispose()
        {
            if (_vertexBufferObject != 0)
            {
                GL.DeleteBuffer(_vertexBufferObject);
                _vertexBufferObject = 0;
            }
            if(_vertexAttributeBufferObject != 0)
            {
                GL.DeleteBuffer(_vertexAttributeBufferObject);
                _vertexAttributeBufferObject = 0;
            }
            base.Dispose();
        }
    }
}
