/*
 * Builds one textured rectangle of two triangles (six vertices) centred on a point and lying in an
 * axis-aligned plane, uploads it once to an OpenGL array buffer, and draws it with alpha blending.
 * The constructor picks one of six corner generators by orientation, repacks the flat floats into
 * 20-byte QuadVertex structs and fills a static-draw buffer. GetBufferInfo and
 * RegisterDisplayProfile pass that buffer, its stride and the position and texture-coordinate byte
 * offsets to the base class, whose GetOrCreateVao supplies the vertex array that Render binds.
 * Dispose deletes the buffer and also the texture, so the quad owns the texture id it is given.
 */
using OpenTK.Graphics.OpenGL;
using OpenTK.Mathematics;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Stereonet3D
{
    public class TexturedQuad : ShaderCompatibleEntityBase
    {
        private readonly int _textureId;
        private readonly int _vertexBufferObject;
        private readonly QuadVertex[] _vertices;

        /// <summary>
        /// Fields sit back to back: position at bytes 0 to 11, texture coordinates at 12 to 19;
        /// these offsets must match the 0 and 12 passed in RegisterDisplayProfile.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 20)] // 5 floats * 4 bytes
        public struct QuadVertex
        {
            [FieldOffset(0)]  public float X;
            [FieldOffset(4)]  public float Y;
            [FieldOffset(8)]  public float Z;
            [FieldOffset(12)] public float U; // Texture Coordinate 1
            [FieldOffset(16)] public float V; // Texture Coordinate 2
        }
        /// <summary>
        /// Width and height span the two in-plane axes; for FacingPlusX a quad at the origin with
        /// width 2 and height 1 covers Y from -1 to 1 and Z from -0.5 to 0.5. OpenGL calls here
        /// need a current context, and the new buffer stays bound afterwards.
        /// </summary>
        public TexturedQuad(int textureId, Vector3 center, float width, float height, QuadOrientation orientation = QuadOrientation.FacingPlusX)
        {
            _textureId = textureId;

            float halfW = width / 2f;
            float halfH = height / 2f;

            float[] flat = orientation switch
            {
                QuadOrientation.FacingPlusX => CreateQuadFacingPlusX(center, halfW, halfH),
                QuadOrientation.FacingPlusY => CreateQuadFacingPlusY(center, halfW, halfH),
                QuadOrientation.FacingPlusZ => CreateQuadFacingPlusZ(center, halfW, halfH),
                QuadOrientation.FacingMinusX => CreateQuadFacingMinusX(center, halfW, halfH),
                QuadOrientation.FacingMinusY => CreateQuadFacingMinusY(center, halfW, halfH),
                QuadOrientation.FacingMinusZ => CreateQuadFacingMinusZ(center, halfW, halfH),
                _ => CreateQuadFacingPlusX(center, halfW, halfH) // Default
            };

            // Six vertices of 20 bytes each, so BufferData uploads 120 bytes.
            _vertices = ConvertToStructuredArray(flat);

            _vertexBufferObject = GL.GenBuffer();
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer, _vertices.Length * Marshal.SizeOf<QuadVertex>(), _vertices, BufferUsageHint.StaticDraw);
        }

        /// <summary>
        /// Integer division drops trailing floats that do not make a full vertex; 30 floats give 6
        /// vertices, and vertex 2 reads flat[10] to flat[14].
        /// </summary>
        private static QuadVertex[] ConvertToStructuredArray(float[] flat)
        {
            int vertCount = flat.Length / 5;
            var structured = new QuadVertex[vertCount];
            for (int i = 0; i < vertCount; i++)
            {
                int offset = i * 5;
                structured[i] = new QuadVertex
                {
                    X = flat[offset + 0],
                    Y = flat[offset + 1],
                    Z = flat[offset + 2],
                    U = flat[offset + 3],
                    V = flat[offset + 4]
                };
            }
            return structured;
        }
        /// <summary>
        /// Must equal the six vertices each generator emits, since DrawArrays draws exactly this
        /// many.
        /// </summary>
        public override int VertexCount => 6; // 2 triangles = 6 verts

        protected override Dictionary<Type, (int vbo, int stride)> GetBufferInfo()
        {
            // One entry keyed by the vertex struct type, giving the buffer and its 20-byte stride.
            return new Dictionary<Type, (int, int)>
            {
                { typeof(QuadVertex), (_vertexBufferObject, Marshal.SizeOf<QuadVertex>()) }
            };
        }

        protected override void RegisterDisplayProfile()
        {
            var profile = ShaderRenderingProfileHelper.CreateTexturedQuadDisplayProfile<QuadVertex>(
                _textureId,
                0,
                12
            );

            RegisterProfile(profile);
        }

        public override void Render(Shader shader, ShaderRenderingProfile profile)
        {
            // A profile this quad never registered is skipped without drawing.
            if (!SupportsProfile(profile)) return;

            // Blending mixes transparent texels with what is already drawn; it is switched off
            // again after the draw whatever its earlier state.
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);

            int vao = GetOrCreateVao(shader, profile);

            GL.BindVertexArray(vao);
            GL.ActiveTexture(TextureUnit.Texture0);
            GL.BindTexture(TextureTarget.Texture2D, _textureId);
            // The sampler uniform is pointed at unit 0, the unit activated just above.
            shader.SetInt("textTexture", 0);

            GL.DrawArrays(PrimitiveType.Triangles, 0, VertexCount);
           
            // Unbinding keeps later vertex-array and texture calls from altering this quad's
            // state.
            GL.BindVertexArray(0);
            GL.Disable(EnableCap.Blend);
            GL.BindTexture(TextureTarget.Texture2D, 0);
        }

        /// <summary>
        /// Each generator emits two triangles sharing the first and third corners; here U runs 0 to
        /// 1 as Y increases and V is 1 on the lower Z edge and 0 on the upper.
        /// </summary>
        private static float[] CreateQuadFacingPlusX(Vector3 c, float halfW, float halfH)
        {
            return new float[]
            {
                c.X, c.Y - halfW, c.Z - halfH, 0f, 1f,
                c.X, c.Y + halfW, c.Z - halfH, 1f, 1f,
                c.X, c.Y + halfW, c.Z + halfH, 1f, 0f,

                c.X, c.Y - halfW, c.Z - halfH, 0f, 1f,
                c.X, c.Y + halfW, c.Z + halfH, 1f, 0f,
                c.X, c.Y - halfW, c.Z + halfH, 0f, 0f
            };
        }

        /// <summary>
        /// U runs from 1 at the low X edge to 0 at the high X edge; V is 1 on the low Z edge.
        /// </summary>
        private static float[] CreateQuadFacingPlusY(Vector3 c, float halfW, float halfH)
        {
            return new float[]
            {
                c.X - halfW, c.Y, c.Z - halfH, 1f, 1f,
                c.X - halfW, c.Y, c.Z + halfH, 1f, 0f,
                c.X + halfW, c.Y, c.Z + halfH, 0f, 0f,

                c.X - halfW, c.Y, c.Z - halfH, 1f, 1f,
                c.X + halfW, c.Y, c.Z + halfH, 0f, 0f,
                c.X + halfW, c.Y, c.Z - halfH, 0f, 1f
            };
        }

        private static float[] CreateQuadFacingPlusZ(Vector3 c, float halfW, float halfH)
        {
            return new float[]
            {
                c.X - halfW, c.Y - halfH, c.Z, 0f, 1f,
                c.X + halfW, c.Y - halfH, c.Z, 1f, 1f,
                c.X + halfW, c.Y + halfH, c.Z, 1f, 0f,

                c.X - halfW, c.Y - halfH, c.Z, 0f, 1f,
                c.X + halfW, c.Y + halfH, c.Z, 1f, 0f,
                c.X - halfW, c.Y + halfH, c.Z, 0f, 0f
            };
        }

        /// <summary>
        /// Same corners as FacingPlusX but U is reversed: 1 at the low Y edge, 0 at the high one.
        /// </summary>
        private static float[] CreateQuadFacingMinusX(Vector3 c, float halfW, float halfH)
        {
            return new float[]
            {
                c.X, c.Y - halfW, c.Z - halfH, 1f, 1f,
                c.X, c.Y - halfW, c.Z + halfH, 1f, 0f,
                c.X, c.Y + halfW, c.Z + halfH, 0f, 0f,

                c.X, c.Y - halfW, c.Z - halfH, 1f, 1f,
                c.X, c.Y + halfW, c.Z + halfH, 0f, 0f,
                c.X, c.Y + halfW, c.Z - halfH, 0f, 1f
            };
        }

        /// <summary>
        /// U runs 0 to 1 as X increases; V is 1 on the low Z edge.
        /// </summary>
        private static float[] CreateQuadFacingMinusY(Vector3 c, float halfW, float halfH)
        {
            return new float[]
            {
                c.X - halfW, c.Y, c.Z - halfH, 0f, 1f,
                c.X + halfW, c.Y, c.Z - halfH, 1f, 1f,
                c.X + halfW, c.Y, c.Z + halfH, 1f, 0f,

                c.X - halfW, c.Y, c.Z - halfH, 0f, 1f,
                c.X + halfW, c.Y, c.Z + halfH, 1f, 0f,
                c.X - halfW, c.Y, c.Z + halfH, 0f, 0f
            };
        }

        /// <summary>
        /// Same corners as FacingPlusZ but U is reversed: 1 at the low X edge, 0 at the high one.
        /// </summary>
        private static float[] CreateQuadFacingMinusZ(Vector3 c, float halfW, float halfH)
        {
            return new float[]
            {
                c.X - halfW, c.Y - halfH, c.Z, 1f, 1f,
                c.X - halfW, c.Y + halfH, c.Z, 1f, 0f,
                c.X + halfW, c.Y + halfH, c.Z, 0f, 0f,

                c.X - halfW, c.Y - halfH, c.Z, 1f, 1f,
                c.X + halfW, c.Y + halfH, c.Z, 0f, 0f,
                c.X + halfW, c.Y - halfH, c.Z, 0f, 1f
            };
        }
        public override void Dispose()
        {
            // Base cleanup runs before this quad's own buffer and texture are deleted.
            base.Dispose(); 

            // Zero is not a generated OpenGL name, so it is skipped; after disposal the texture id
            // is gone for every other user of it.
            if (_vertexBufferObject != 0)
                GL.DeleteBuffer(_vertexBufferObject);
            if (_textureId != 0)
                GL.DeleteTexture(_textureId);
        }
    }
}
