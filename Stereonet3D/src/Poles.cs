/*
 * Holds pole orientations and per-pole render state in two parallel arrays laid out to match
 * shader buffers, and draws them as selectable GPU points. PoleFactory owns the arrays and hands
 * out IPole3D views that read and write single entries. Poles copies both arrays into OpenGL
 * buffers at construction. After a change through Update, UpdateAll, SetSelected, SetBaseColor or
 * SetSelectionId, it uploads the attribute data again. Positions are uploaded only once, while
 * each attribute record holds colour floats plus a uint of flag bits and a 24-bit selection ID.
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
    public class PoleFactory
    {
        /// <summary>
        /// Both arrays share indexes: entry i of each describes the same pole, and their lengths
        /// are equal.
        /// </summary>
        public readonly PoleTPsPacked[] _vertices;
        public readonly PoleAttributesPacked[] _poleRenderAttributes;
        public IPole3D this[int i]
        {
            // Returns a new value-type view on each call; the view holds no data of its own, so
            // edits through it land in these arrays and reach the GPU only when the owner uploads
            // again.
            get { return new IndexPole(this, i); }
        }
    
        public PoleFactory(PoleTPsPacked[] vertices)
        {
            // The array is kept by reference, not copied, so edits through the factory also change
            // the caller's array.
            _vertices = vertices;
            _poleRenderAttributes = new PoleAttributesPacked[_vertices.Length];

            // Every pole starts visible, not highlighted, not selected and red, with the selection
            // ID bits left at zero.
            for (var i = 0; i < _poleRenderAttributes.Length; i++)
            {
                // The ref edits the array entry itself; setting a property on a copy would leave
                // the array unchanged.
                ref var attribute = ref _poleRenderAttributes[i];
                attribute.Visible = true;
                attribute.Highlight = false;
                attribute.Selected = false;
                attribute.Color = Colors.Red;
            }
        }


        /// <summary>
        /// Holds only a factory reference and an index; the setters still work on a readonly struct
        /// because they write into the factory's arrays. An out-of-range index throws on first
        /// property access, not when the view is created.
        /// </summary>
        private readonly struct IndexPole : IPole3D
        {
            private readonly PoleFactory source;
            private readonly int index;

            public IndexPole(PoleFactory source, int index)
            {
                this.source = source;
                this.index = index;
            }

            public float Trend
            {
                get => source._vertices[index].Trend;
                set => source._vertices[index].Trend = value;
            }

            public float Plunge
            {
                get => source._vertices[index].Plunge;
                set => source._vertices[index].Plunge = value;
            }

            public bool Visible
            {
                get => source._poleRenderAttributes[index].Visible;
                set => source._poleRenderAttributes[index].Visible = value;
            }

            public bool Highlighted
            {
                get => source._poleRenderAttributes[index].Highlight;
                set => source._poleRenderAttributes[index].Highlight = value;
            }

            public bool Selected
            {
                get => source._poleRenderAttributes[index].Selected;
                set => source._poleRenderAttributes[index].Selected = value;
            }

            public Color Color
            {
                get => source._poleRenderAttributes[index].Color;
                set => source._poleRenderAttributes[index].Color = value;
            }
        }

        // Packed structures to match GLSL std430 layout for performance.
        // PoleTPsPacked: matches the 'layout (std430) buffer _poleTPsBuffer' (2 floats: Trend and Plunge)
        // PoleAttributesPacked: matches the 'layout (std430) buffer poleAttributesBuffer' (Color, Visibility, Highlight)
        [StructLayout(LayoutKind.Explicit, Size = 8)]
        public struct PoleTPsPacked
        {
            [FieldOffset(0)]
            public float Trend;
            [FieldOffset(4)]
            public float Plunge;
        }

        /// <summary>
        /// The explicit Size of 16 makes Marshal.SizeOf report 16, which is the stride used for
        /// uploads and for BufferSubData offsets.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        public struct PoleAttributesPacked
        {
            // Color (RGB) - 12 bytes (3 floats)
            [FieldOffset(0)]
            private float R;
            [FieldOffset(4)]
            private float G;
            [FieldOffset(8)]
            private float B;

            // Attributes (uint) containing flags and ID - 4 bytes
            [FieldOffset(12)]
            private PoleRenderAttribues nonColorAttribues;

            /// <summary>
            /// Bits 0 to 2 are flags; SetSelectingId keeps the low byte and overwrites bits 8 to
            /// 31, so these flags survive a new ID.
            /// </summary>
            [Flags]
            private enum PoleRenderAttribues : uint
            {
                None            = 0,
                Visible         = 1 << 0, // bit 0: pole is visible
                Highlighted     = 1 << 1, // bit 1: pole is highlighted
                Selected        = 1 << 2, // bit 2: pole is selected
                All             = ~0U     // bits 0-7: All special persistent state, bits 8-31: pipeline ID (set during render)
            }

            public void SetSelectingId(uint selectingId)
            {
                // Example: flags Visible|Selected (0x05) with ID 0x1234 give 0x00123405; an ID
                // above 0xFFFFFF loses its top byte, so 0x1000001 packs as 0x00000105.
                var packedId = ((uint)nonColorAttribues & 0xFF)| ((selectingId & 0xFFFFFF) << 8) ;
                nonColorAttribues = (PoleRenderAttribues)packedId;
            }
            // Public interface using Colors.Red as default
            public Color Color { 
                // Channels are stored as 0 to 1 floats and scaled back with a truncating cast;
                // alpha is not stored, so the result is always opaque.
                get => Color.FromRgb((byte)(R * 255), (byte)(G * 255), (byte)(B * 255));
                set
                {
                    // Dividing by 255f maps byte 255 to 1.0 and byte 128 to about 0.502.
                    R = value.R / 255f;
                    G = value.G / 255f;
                    B = value.B / 255f;
                }

            }
            public bool Visible
            {
                get => (nonColorAttribues & PoleRenderAttribues.Visible) == PoleRenderAttribues.Visible;
                set
                {
                    // Only this bit is set or cleared; the other flags and the ID bits are left
                    // untouched.
                    if (value)
                        nonColorAttribues |= PoleRenderAttribues.Visible;
                    else
                        nonColorAttribues &= ~PoleRenderAttribues.Visible;
                }
            }

            public bool Highlight
            {
                get => (nonColorAttribues & PoleRenderAttribues.Highlighted) == PoleRenderAttribues.Highlighted;
                set
                {
                    if (value)
                        nonColorAttribues |= PoleRenderAttribues.Highlighted;
                    else
                        nonColorAttribues &= ~PoleRenderAttribues.Highlighted;
                }
            }

            public bool Selected
            {
                get => (nonColorAttribues & PoleRenderAttribues.Selected) == PoleRenderAttribues.Selected;
                set
                {
                    if (value)
                        nonColorAttribues |= PoleRenderAttribues.Selected;
                    else
                        nonColorAttribues &= ~PoleRenderAttribues.Selected;
                }
            }
        }
    }

        
    /// <summary>
    /// A pole set that can be both displayed and picked; its selection profile reads the
    /// flag-and-ID uint at byte 12 of each attribute record.
    /// </summary>
    public class Poles : SelectableEntityBase
    {
        private readonly PoleFactory poles;
        private int _vertexBufferObject;
        private int _vertexAttributeBufferObject;

        // Constructor: Creates poles from an input collection of TrendPlunge.
        public Poles(System.Collections.Generic.IEnumerable<TrendPlunge> polesIn)
        {
            // Doubles are narrowed to float with no range adjustment; an empty input gives
            // zero-length arrays.
            poles = new
                PoleFactory((from x in polesIn 
                             select new PoleFactory.PoleTPsPacked
                { 
                                 Trend = (float)(x.Trend),
                                 Plunge = (float)(x.Plunge)
                             }).ToArray()
                );

            // Create and bind the Vertex Buffer Object (VBO)
            _vertexBufferObject = GL.GenBuffer();
            _vertexAttributeBufferObject = GL.GenBuffer();
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer,
                          poles._vertices.Length * Marshal.SizeOf(typeof(PoleFactory.PoleTPsPacked)),
                          poles._vertices,
                          BufferUsageHint.StaticDraw);

            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexAttributeBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer,
                          poles._poleRenderAttributes.Length * Marshal.SizeOf(typeof(PoleFactory.PoleAttributesPacked)),
                          poles._poleRenderAttributes,
                          BufferUsageHint.DynamicDraw);
        }
        /// <summary>
        /// Takes an already packed array, which PoleFactory keeps by reference.
        /// </summary>
        public Poles(PoleFactory.PoleTPsPacked[] preparedVertices )
        {
            poles = new PoleFactory(preparedVertices);

            // Create and bind the Vertex Buffer Object (VBO)
            _vertexBufferObject = GL.GenBuffer();
            _vertexAttributeBufferObject = GL.GenBuffer();
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer,
                          poles._vertices.Length * Marshal.SizeOf(typeof(PoleFactory.PoleTPsPacked)),
                          poles._vertices,
                          BufferUsageHint.StaticDraw);

            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexAttributeBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer,
                          poles._poleRenderAttributes.Length * Marshal.SizeOf(typeof(PoleFactory.PoleAttributesPacked)),
                          poles._poleRenderAttributes,
                          BufferUsageHint.DynamicDraw);
        }

        protected override void RegisterDisplayProfile()
        {
            // Position and colour are read at offset 0 of their structs here, while the selection
            // profile reads aOtherData at offset 12; any change must match the shader declarations.
            var displayProfile = ShaderRenderingProfileHelper.CreatePointDisplayProfile<PoleFactory.PoleTPsPacked, PoleFactory.PoleAttributesPacked>(
                                            ShaderProfileKind.Display,
                                            positionOffset: 0,
                                            colorOffset: 0,
                                            pointSize: 12
                                        );
            RegisterProfile(displayProfile);
        }

        protected override void RegisterSelectionProfile()
        {
            // Offset 12 points at the uint after the three colour floats, so the selection shader
            // gets the flags and the packed ID.
            var selectionProfile = ShaderRenderingProfileHelper.CreatePointSelectingProfile<PoleFactory.PoleTPsPacked, PoleFactory.PoleAttributesPacked>(
                                            ShaderProfileKind.Selecting,
                                            positionOffset: 0,
                                            otherDataOffset: 12,
                                            pointSize: ShaderRenderingProfileHelper.POINT_SIZE);
            RegisterProfile(selectionProfile);
        }

        /// <summary>
        /// Every pole gets the same ID; only bits 8 to 31 change, so visibility and selection flags
        /// set earlier stay as they were.
        /// </summary>
        public override void SetSelectionId(uint selectionId)
        {
            for (int i = 0; i < poles._poleRenderAttributes.Length; i++)
            {
                poles._poleRenderAttributes[i].SetSelectingId(selectionId);
            }

            // update the buffer
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexAttributeBufferObject);
            // A zero-length set still reaches BufferData, with size zero.
            GL.BufferData(BufferTarget.ArrayBuffer,
                      poles._poleRenderAttributes.Length * Marshal.SizeOf(typeof(PoleFactory.PoleAttributesPacked)),
                      poles._poleRenderAttributes,
                      BufferUsageHint.DynamicDraw);
        }

        protected override Dictionary<Type, (int vbo, int stride)> GetBufferInfo() 
        { 
                return new Dictionary<Type, (int, int)>
                {
                    { typeof(PoleFactory.PoleTPsPacked), (_vertexBufferObject, Marshal.SizeOf(typeof(PoleFactory.PoleTPsPacked))) },
                    { typeof(PoleFactory.PoleAttributesPacked), (_vertexAttributeBufferObject, Marshal.SizeOf(typeof(PoleFactory.PoleAttributesPacked))) }
                };
        }

        /// <summary>
        /// Sends only the one 16-byte record; for index 3 the write starts at byte 48. Trend or
        /// plunge edits made by the action are not uploaded, and an index outside the array throws
        /// on access.
        /// </summary>
        public void Update(int index, Action<IPole3D> toDo)
        {
            
            toDo(poles[index]);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexAttributeBufferObject);
            GL.BufferSubData(BufferTarget.ArrayBuffer,
                             offset: index * Marshal.SizeOf(typeof(PoleFactory.PoleAttributesPacked)), // Offset in bytes into the VBO
                             size: Marshal.SizeOf(typeof(PoleFactory.PoleAttributesPacked)),           // The size of the 'struct'
                             new PoleFactory.PoleAttributesPacked[] { poles._poleRenderAttributes[index] });
        }

        /// <summary>
        /// Runs the action on every pole first, then replaces the whole attribute buffer in one
        /// upload rather than one BufferSubData call per pole.
        /// </summary>
        public void UpdateAll(Action<IPole3D> toDo)
        {
            for (int i = 0; i < poles._vertices.Length; i++)
            {
                toDo(poles[i]);
            }
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexAttributeBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer,
                      poles._poleRenderAttributes.Length * Marshal.SizeOf(typeof(PoleFactory.PoleAttributesPacked)),
                      poles._poleRenderAttributes,
                      BufferUsageHint.DynamicDraw);
        }

        // New, concrete implementation required by the base class.
        public override int VertexCount => poles._vertices.Length;

        public override void SetSelected(bool selected)
        {
            // Sets the same selection state on every pole.
            UpdateAll(pole => pole.Selected = selected);
        }

        public void SetBaseColor(Color color)
        {
            UpdateAll((i) => i.Color = color);
        }

        // New, concrete implementation required by the base class.
        public override Shader GetSelectionShader() => ShaderRegistry.SelectingPole;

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
            if (_vertexAttributeBufferObject != 0)
            {
                GL.DeleteBuffer(_vertexAttributeBufferObject);
                _vertexAttributeBufferObject = 0;
            }
            base.Dispose();
        }
    }
}
