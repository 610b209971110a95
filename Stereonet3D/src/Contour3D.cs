using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using OpenTK.Graphics.OpenGL;
using OpenTK.Mathematics;
using DipsData;

namespace Stereonet3D
{
    /// <summary>
    /// Contour3D: per-level 3D hemisphere renderer using a stencil-based seam-free pipeline.
    /// One Contour3D instance per contour level.
    /// </summary>
    public class Contour3D : ShaderCompatibleEntityBase
    {
        #region Stored Data

        private readonly HemisphereMesh mesh;

        #endregion

        #region GL Buffers

        private int _vertexBufferObject;
        private int _vertexArrayObject;

        // Textures
        private int _colorTextureId; // RGBA8 — hemisphere surface, sampled with clamp; alpha = per-pixel transparency

        // Phase state (set by DrawFrontPhase/DrawBackPhase, read by the display profile)
        private float _currentGlobalAlpha;

        #endregion

        #region Constructor

        /// <summary>
        /// Create a Contour3D entity.
        /// Call SetColorTexture() before drawing; nothing is drawn without a color texture.
        /// </summary>
        public Contour3D(HemisphereMesh mesh, float globalAlpha)
        {
            // The mesh is kept for its vertex count at draw time. Its vertices are uploaded only
            // once, here.
            this.mesh = mesh     ?? throw new ArgumentNullException(nameof(mesh));
            // The alpha is clamped to the 0..1 range, so 1.5 becomes 1.
            _currentGlobalAlpha   = Math.Clamp(globalAlpha, 0f, 1f);

            _vertexArrayObject  = GL.GenVertexArray();
            _vertexBufferObject = GL.GenBuffer();

            // Upload source mesh
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexBufferObject);
            GL.BufferData(BufferTarget.ArrayBuffer,
                          this.mesh.Vertices.Length * Marshal.SizeOf<HemisphereMesh.VertexTPPacked>(),
                          this.mesh.Vertices, BufferUsageHint.StaticDraw);
            GL.BindVertexArray(_vertexArrayObject);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexBufferObject);
            GL.EnableVertexAttribArray(0);
            // Only two floats are read, at offset 0 of each packed vertex. The stride is still the
            // full struct size.
            GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float,
                                   false, Marshal.SizeOf<HemisphereMesh.VertexTPPacked>(), 0);
            GL.BindVertexArray(0);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
        }

        #endregion
        public override int VertexCount => mesh.Vertices.Length;
        #region Shader Profiles

        /// <summary>
        /// Register the level-display profile.
        /// Attribute layout for the shared box mesh: location 0 = vec2(TP.Trend, TP.Plunge).
        /// </summary>
        protected override void RegisterDisplayProfile()
        {
            var profile = ShaderRenderingProfileHelper.CreateContourLevelDisplayProfile<HemisphereMesh.VertexTPPacked>(
                () => (_colorTextureId, _currentGlobalAlpha), 0);
            
            RegisterProfile(profile);
        }

        #endregion

        #region Buffer Info

        protected override Dictionary<Type, (int vbo, int stride)> GetBufferInfo()
        {
            return new Dictionary<Type, (int handle, int stride)>
            {
                { typeof(HemisphereMesh.VertexTPPacked), (_vertexBufferObject, Marshal.SizeOf<HemisphereMesh.VertexTPPacked>()) }
            };
        }

        #endregion

        #region Color Texture

        /// <summary>
        /// Set the color texture for hemisphere rendering.
        /// colorData must be vec4 RGBA (RGB color, A = per-pixel transparency) over the
        /// stereonet texture domain.
        /// Callers that want uniform transparency should set A = alpha for every in-domain pixel
        /// and A = 0 for out-of-domain pixels.
        /// </summary>
        public void SetColorTexture(byte[] colorData, int width, int height)
        {
            // Delete old texture if it exists
            if (_colorTextureId != 0)
            {
                // The old texture is freed before any early return. A null or empty array
                // therefore leaves this level with no texture, and it stops drawing.
                GL.DeleteTexture(_colorTextureId);
                _colorTextureId = 0;
            }

            if (colorData == null || colorData.Length == 0)
                return;

            _colorTextureId = UploadColorTexture(colorData, width, height);
        }

        #endregion

        #region Private Helper Methods

        private static unsafe int UploadColorTexture(byte[] colorData, int width, int height)
        {
            int textureId = GL.GenTexture();
            GL.ActiveTexture(TextureUnit.Texture0);
            GL.BindTexture(TextureTarget.Texture2D, textureId);

            // S repeats because trend wraps around 360°, while T is clamped at the plunge limits.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.Repeat);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
            // LINEAR filtering for a smooth hemisphere surface.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);

            if (colorData != null && colorData.Length > 0)
            {
                fixed(byte *ptr = colorData)
                {
                    GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba8,
                                  width, height, 0, PixelFormat.Rgba, PixelType.UnsignedByte,
                                  (IntPtr)ptr);
                }
            }

            GL.BindTexture(TextureTarget.Texture2D, 0);
            return textureId;
        }

        #endregion

        #region Phase Management

        /// <summary>
        /// Draw this level's surface for the front phase.
        /// Writes color without depth, stamps stencil = 1 on all drawn fragments.
        /// </summary>
        public void DrawFrontPhase(Shader shader)
        {
            // Without a texture this level draws nothing, and it leaves the stencil unstamped.
            if (_colorTextureId == 0) return;
            var profile = GetDisplayProfile();
            GL.BindVertexArray(_vertexArrayObject);
            GL.Enable(EnableCap.CullFace);
            GL.ColorMask(true, true, true, true);
            GL.DepthMask(false);
            GL.CullFace(CullFaceMode.Back);
            // Every fragment that passes stamps 1 in the stencil. The back phase uses that mark to
            // skip those pixels, which prevents double blending.
            GL.StencilFunc(StencilFunction.Always, 1, 0xFF);
            GL.StencilOp(StencilOp.Keep, StencilOp.Keep, StencilOp.Replace);
            GL.Enable(EnableCap.PolygonOffsetFill);
            // The offset pushes the surface back in depth, so other geometry at the same depth
            // draws over it.
            GL.PolygonOffset(3.0f, 1.0f);
            SetCurrentState(_colorTextureId, _currentGlobalAlpha);
            profile.PreRenderSetup?.Invoke(shader);
            GL.DrawArrays(PrimitiveType.Triangles, 0, mesh.Vertices.Length);
            GL.Disable(EnableCap.PolygonOffsetFill);
            GL.Disable(EnableCap.CullFace);
            GL.BindVertexArray(0);
            profile.PostRenderCleanup?.Invoke(shader);
        }

        /// <summary>
        /// Draw this level's surface for the back phase.
        /// Fragments where the stencil has already been stamped are skipped by the
        /// stencil test. No further stencil writes occur.
        /// </summary>
        public void DrawBackPhase(Shader shader)
        {
            if (_colorTextureId == 0) return;

            var profile = GetDisplayProfile();
            GL.BindVertexArray(_vertexArrayObject);
            GL.Enable(EnableCap.CullFace);
            GL.ColorMask(true, true, true, true);
            GL.DepthMask(false);
            // Front faces are culled, so only the inner, far side is drawn. It must run after all
            // front phases so the stencil marks are already in place.
            GL.CullFace(CullFaceMode.Front);
            // Only pixels still at stencil 0 are drawn, meaning those not covered by any front
            // phase.
            GL.StencilFunc(StencilFunction.Equal, 0, 0xFF);
            GL.StencilOp(StencilOp.Keep, StencilOp.Keep, StencilOp.Keep);
            GL.Enable(EnableCap.PolygonOffsetFill);
            GL.PolygonOffset(3.0f, 1.0f);
            SetCurrentState(_colorTextureId, _currentGlobalAlpha);
            profile.PreRenderSetup?.Invoke(shader);
            GL.DrawArrays(PrimitiveType.Triangles, 0, mesh.Vertices.Length);
            GL.Disable(EnableCap.PolygonOffsetFill);
            GL.Disable(EnableCap.CullFace);
            GL.BindVertexArray(0);
            profile.PostRenderCleanup?.Invoke(shader);
        }

        #endregion



        #region State and Cleanup

        private void SetCurrentState(int colorTextureId, float globalAlpha)
        {
            _colorTextureId = colorTextureId;
            _currentGlobalAlpha = globalAlpha;
        }

        public override void Dispose()
        {
            // The texture, VAO and buffer are released before base.Dispose. Each handle is zeroed
            // so a second Dispose skips the delete.
            if (_colorTextureId != 0) { GL.DeleteTexture(_colorTextureId);     _colorTextureId  = 0; }
            if (_vertexArrayObject != 0) { GL.DeleteVertexArray(_vertexArrayObject); _vertexArrayObject = 0; }
            if (_vertexBufferObject != 0) { GL.DeleteBuffer(_vertexBufferObject);   _vertexBufferObject = 0; }
            base.Dispose();
        }

        #endregion
    }
}
