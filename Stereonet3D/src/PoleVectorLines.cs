/*
 * Draws a set of poles as GPU points from two buffers. Trend and plunge pairs go into one vertex
 * buffer that is uploaded once. Per-pole colour and flag records go into a second buffer, which is
 * uploaded again whenever all poles are changed. The PoleFactory arrays are the CPU copy that both
 * buffers are filled from, and GetBufferInfo gives the base class the buffer names and struct
 * strides for the display profile.
 */
using OpenTK.Graphics.OpenGL;
using OpenTK.Mathematics;
using System.Runtime.InteropServices;
using DipsData;
using DipsData.BearingData;
using System.Windows.Media;

namespace Stereonet3D
{
    public class PoleVectorLines : ShaderCompatibleEntityBase
    {
        private readonly PoleFactory poles;
        private int _vertexBufferObject;
        private int _vertexAttributeBufferObject;
        private Color _baseColor;

        public PoleVectorLines(IEnumerable<TrendPlunge> polesIn)
        {
            // Each TrendPlunge is narrowed to float with no range adjustment; an empty input gives
            // zero-length arrays and zero-byte buffers.
            poles = new(  (from x in polesIn select new PoleFactory.PoleTPsPacked
            {
                Trend = (float)x.Trend,
                Plunge = (float)x.Plunge
            }).ToArray());
          
            // Create and bind the Vertex Buffer Object (VBO)
            _vertexBufferObject = GL.GenBuffer();
            _vertexAttributeBufferObject = GL.GenBuffer();
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexBufferObject);
            // Size is the element count times the 8-byte packed struct, so 100 poles upload 800
            // bytes.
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
            // The generic arguments must be the same struct types used as keys in GetBufferInfo,
            // or the two cannot be matched.
            var profile = ShaderRenderingProfileHelper.CreatePointDisplayProfile<PoleFactory.PoleTPsPacked, PoleFactory.PoleAttributesPacked>(ShaderProfileKind.Display, 0, 0, 12, 6f);
            RegisterProfile(profile);
        }

        protected override Dictionary<Type, (int vbo, int stride)> GetBufferInfo() =>
            new Dictionary<Type, (int, int)>
            {
                { typeof(PoleFactory.PoleTPsPacked), (_vertexBufferObject, Marshal.SizeOf(typeof(PoleFactory.PoleTPsPacked))) },
                { typeof(PoleFactory.PoleAttributesPacked), (_vertexAttributeBufferObject, Marshal.SizeOf(typeof(PoleFactory.PoleAttributesPacked))) }
            };

        public override int VertexCount => poles._vertices.Length;
        public void SetBaseColor(Color color)
        {
             _baseColor = color;  // to support interface stuff
             // The colour is written through IPole3D views into the attribute array, and that
             // array is then uploaded again in full.
             UpdateAll(pole => pole.Color = color);
        }

        // Method to update all points at once
        private void UpdateAll(Action<IPole3D> toDo)
        {
            for (int i = 0; i < poles._vertices.Length; i++)
            {
                // Each indexer call returns a fresh view bound to index i, so the action edits the
                // factory's arrays in place.
                toDo(poles[i]);
            }
            // Only the attribute buffer is uploaded again; any trend or plunge edits made by the
            // action stay in the CPU array.
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexAttributeBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer,
                      poles._poleRenderAttributes.Length * Marshal.SizeOf(typeof(PoleFactory.PoleAttributesPacked)),
                      poles._poleRenderAttributes,
                      BufferUsageHint.DynamicDraw);
        }

        
        // Dispose method to release OpenGL resources


        public override void Dispose()
        {
            // Zero marks a buffer that is already deleted, since OpenGL never hands out 0 as a
            // buffer name, so a second Dispose call skips the deletes.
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
