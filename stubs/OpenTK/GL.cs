// STAND-IN for OpenTK.Graphics.OpenGL (OpenTK 4): a renderer's plain stand-in. These machines have
// no GPU, so the entry points draw nothing. They hand out object names, keep the few pieces of
// state that callers read back (framebuffer bindings, viewport, depth function), report shaders and
// programs as compiled and linked with no active uniforms, report framebuffers as complete, and
// read back zero pixels. The enum members carry the OpenGL values.
using System;
using OpenTK.Mathematics;

namespace OpenTK.Graphics.OpenGL;

public static class GL
{
    /// <summary>
    /// One counter serves every object kind, so names never repeat across kinds; real OpenGL
    /// numbers each kind separately, so a texture and a buffer can both be 1.
    /// </summary>
    private static int _lastName;
    private static int _drawFramebuffer;
    private static int _readFramebuffer;
    private static int _depthFunc = (int)DepthFunction.Less;
    private static readonly int[] _viewport = new int[4];

    private static int NextName() => ++_lastName;

    // ---- object names ----
    public static int GenBuffer() => NextName();
    public static int GenTexture() => NextName();
    public static int GenVertexArray() => NextName();
    public static int GenFramebuffer() => NextName();
    public static int GenRenderbuffer() => NextName();
    public static int CreateShader(ShaderType type) => NextName();
    public static int CreateProgram() => NextName();

    public static void DeleteBuffer(int buffer) { }
    public static void DeleteTexture(int texture) { }
    public static void DeleteVertexArray(int array) { }
    /// <summary>
    /// Deleting does nothing here, so a deleted framebuffer stays in the binding fields; OpenGL
    /// rebinds 0 when the bound framebuffer is deleted.
    /// </summary>
    public static void DeleteFramebuffer(int framebuffer) { }
    public static void DeleteRenderbuffer(int renderbuffer) { }
    public static void DeleteShader(int shader) { }

    // ---- shaders and programs ----
    public static void ShaderSource(int shader, string source) { }
    public static void CompileShader(int shader) { }
    public static void AttachShader(int program, int shader) { }
    public static void DetachShader(int program, int shader) { }
    public static void LinkProgram(int program) { }
    public static void UseProgram(int program) { }

    /// <summary>
    /// Compile status reads true for any source, and every other parameter, such as the info log
    /// length, reads 0; real OpenGL reports failed compiles as false.
    /// </summary>
    public static void GetShader(int shader, ShaderParameter pname, out int value) =>
        value = pname == ShaderParameter.CompileStatus ? (int)All.True : 0;

    /// <summary>
    /// Linking always reads as successful and the active uniform count as 0, whatever the program
    /// holds.
    /// </summary>
    public static void GetProgram(int program, GetProgramParameterName pname, out int value) =>
        value = pname == GetProgramParameterName.LinkStatus ? (int)All.True : 0;

    public static string GetShaderInfoLog(int shader) => string.Empty;
    public static string GetProgramInfoLog(int program) => string.Empty;

    public static string GetActiveUniform(int program, int uniformIndex, out int size, out ActiveUniformType type)
    {
        size = 0;
        type = ActiveUniformType.Float;
        return string.Empty;
    }

    /// <summary>
    /// -1: no uniform, attribute or block of that name is active.
    /// </summary>
    public static int GetUniformLocation(int program, string name) => -1;
    public static int GetAttribLocation(int program, string name) => -1;
    public static int GetUniformBlockIndex(int program, string uniformBlockName) => -1;
    public static void UniformBlockBinding(int program, int uniformBlockIndex, int uniformBlockBinding) { }

    public static void Uniform1(int location, int v0) { }
    public static void Uniform1(int location, float v0) { }
    public static void Uniform3(int location, Vector3 vector) { }
    public static void Uniform4(int location, Vector4 vector) { }
    public static void UniformMatrix4(int location, bool transpose, ref Matrix4 matrix) { }

    // ---- buffers and vertex arrays ----
    public static void BindBuffer(BufferTarget target, int buffer) { }
    public static void BindBufferBase(BufferRangeTarget target, int index, int buffer) { }
    public static void BufferData(BufferTarget target, int size, IntPtr data, BufferUsageHint usage) { }
    public static void BufferData<T>(BufferTarget target, int size, T[] data, BufferUsageHint usage) where T : struct { }
    public static void BufferSubData<T>(BufferTarget target, IntPtr offset, int size, T[] data) where T : struct { }
    public static void BufferSubData<T>(BufferTarget target, IntPtr offset, int size, ref T data) where T : struct { }
    public static void BindVertexArray(int array) { }
    public static void EnableVertexAttribArray(int index) { }
    public static void VertexAttribPointer(int index, int size, VertexAttribPointerType type, bool normalized, int stride, int offset) { }
    public static void VertexAttribIPointer(int index, int size, VertexAttribIntegerType type, int stride, IntPtr offset) { }
    public static void VertexAttrib3(int index, float x, float y, float z) { }

    // ---- drawing ----
    public static void DrawArrays(PrimitiveType mode, int first, int count) { }
    public static void MultiDrawArrays(PrimitiveType mode, int[] first, int[] count, int drawcount) { }
    public static void Clear(ClearBufferMask mask) { }
    public static void ClearColor(float red, float green, float blue, float alpha) { }
    public static void ClearDepth(double depth) { }
    /// <summary>
    /// Values are stored without OpenGL's check for a negative width or height, and the viewport
    /// reads as all zeros until this is first called, whereas OpenGL starts it at the window's
    /// size.
    /// </summary>
    public static void Viewport(int x, int y, int width, int height)
    {
        _viewport[0] = x;
        _viewport[1] = y;
        _viewport[2] = width;
        _viewport[3] = height;
    }

    // ---- fixed-function state ----
    public static void Enable(EnableCap cap) { }
    public static void Disable(EnableCap cap) { }
    public static void BlendFunc(BlendingFactor sfactor, BlendingFactor dfactor) { }
    public static void DepthFunc(DepthFunction func) => _depthFunc = (int)func;
    public static void DepthMask(bool flag) { }
    public static void DepthRange(double near, double far) { }
    public static void ColorMask(bool red, bool green, bool blue, bool alpha) { }
    public static void CullFace(CullFaceMode mode) { }
    public static void LineWidth(float width) { }
    public static void PointSize(float size) { }
    public static void PolygonOffset(float factor, float units) { }
    public static void StencilFunc(StencilFunction func, int reference, int mask) { }
    public static void StencilMask(int mask) { }
    public static void StencilOp(StencilOp sfail, StencilOp dpfail, StencilOp dppass) { }

    /// <summary>
    /// Only the two framebuffer bindings and the depth function are tracked; every other name reads
    /// 0 here rather than the real state.
    /// </summary>
    public static void GetInteger(GetPName pname, out int data)
    {
        data = pname switch
        {
            GetPName.DrawFramebufferBinding => _drawFramebuffer,
            GetPName.ReadFramebufferBinding => _readFramebuffer,
            GetPName.DepthFunc => _depthFunc,
            _ => 0
        };
    }

    public static void GetInteger(GetPName pname, int[] data)
    {
        if (pname == GetPName.Viewport)
            Array.Copy(_viewport, data, Math.Min(data.Length, _viewport.Length));
        else if (data.Length > 0)
        {
            GetInteger(pname, out int value);
            data[0] = value;
        }
    }

    // ---- textures ----
    public static void ActiveTexture(TextureUnit texture) { }
    public static void BindTexture(TextureTarget target, int texture) { }
    public static void TexParameter(TextureTarget target, TextureParameterName pname, int param) { }
    public static void TexImage2D(TextureTarget target, int level, PixelInternalFormat internalformat, int width, int height,
        int border, PixelFormat format, PixelType type, IntPtr pixels) { }

    // ---- framebuffers ----
    public static void BindFramebuffer(FramebufferTarget target, int framebuffer)
    {
        if (target != FramebufferTarget.ReadFramebuffer)
            _drawFramebuffer = framebuffer;
        if (target != FramebufferTarget.DrawFramebuffer)
            _readFramebuffer = framebuffer;
    }

    public static void BindRenderbuffer(RenderbufferTarget target, int renderbuffer) { }
    public static void RenderbufferStorage(RenderbufferTarget target, RenderbufferStorage internalformat, int width, int height) { }
    public static void FramebufferTexture2D(FramebufferTarget target, FramebufferAttachment attachment, TextureTarget textarget, int texture, int level) { }
    public static void FramebufferRenderbuffer(FramebufferTarget target, FramebufferAttachment attachment, RenderbufferTarget renderbuffertarget, int renderbuffer) { }
    /// <summary>
    /// Reports complete whatever is attached; OpenGL returns an incompleteness code for missing or
    /// mismatched attachments.
    /// </summary>
    public static FramebufferErrorCode CheckFramebufferStatus(FramebufferTarget target) => FramebufferErrorCode.FramebufferComplete;
    public static void DrawBuffer(DrawBufferMode buf) { }
    public static void DrawBuffers(int n, DrawBuffersEnum[] bufs) { }
    public static void ReadBuffer(ReadBufferMode src) { }
    public static void BlitFramebuffer(int srcX0, int srcY0, int srcX1, int srcY1, int dstX0, int dstY0, int dstX1, int dstY1,
        ClearBufferMask mask, BlitFramebufferFilter filter) { }

    /// <summary>
    /// Nothing is rendered, so every pixel reads as zero.
    /// </summary>
    public static void ReadPixels(int x, int y, int width, int height, PixelFormat format, PixelType type, byte[] pixels) =>
        Array.Clear(pixels);
}

public enum All { False = 0, True = 1 }

public enum PrimitiveType { Points = 0x0000, LineStrip = 0x0003, Triangles = 0x0004 }

public enum VertexAttribPointerType { UnsignedInt = 0x1405, Float = 0x1406 }

public enum VertexAttribIntegerType { UnsignedInt = 0x1405 }

public enum BufferTarget { ArrayBuffer = 0x8892, UniformBuffer = 0x8A11 }

public enum BufferRangeTarget { UniformBuffer = 0x8A11 }

public enum BufferUsageHint { StaticDraw = 0x88E4, DynamicDraw = 0x88E8 }

[Flags]
public enum ClearBufferMask { DepthBufferBit = 0x0100, StencilBufferBit = 0x0400, ColorBufferBit = 0x4000 }

public enum EnableCap { CullFace = 0x0B44, DepthTest = 0x0B71, StencilTest = 0x0B90, Blend = 0x0BE2, PolygonOffsetFill = 0x8037 }

public enum BlendingFactor { SrcAlpha = 0x0302, OneMinusSrcAlpha = 0x0303 }

public enum DepthFunction { Less = 0x0201, Lequal = 0x0203 }

public enum CullFaceMode { Front = 0x0404, Back = 0x0405 }

public enum StencilFunction { Equal = 0x0202, Always = 0x0207 }

public enum StencilOp { Keep = 0x1E00, Replace = 0x1E01 }

public enum ShaderType { FragmentShader = 0x8B30, VertexShader = 0x8B31, GeometryShader = 0x8DD9 }

public enum ShaderParameter { CompileStatus = 0x8B81 }

public enum GetProgramParameterName { LinkStatus = 0x8B82, ActiveUniforms = 0x8B86 }

public enum ActiveUniformType { Float = 0x1406 }

public enum GetPName { DepthFunc = 0x0B74, Viewport = 0x0BA2, DrawFramebufferBinding = 0x8CA6, ReadFramebufferBinding = 0x8CAA }

public enum TextureTarget { Texture1D = 0x0DE0, Texture2D = 0x0DE1 }

public enum TextureUnit { Texture0 = 0x84C0, Texture1 = 0x84C1, Texture2 = 0x84C2, Texture3 = 0x84C3, Texture4 = 0x84C4 }

public enum TextureParameterName { TextureMagFilter = 0x2800, TextureMinFilter = 0x2801, TextureWrapS = 0x2802, TextureWrapT = 0x2803 }

public enum TextureMinFilter { Nearest = 0x2600, Linear = 0x2601 }

public enum TextureMagFilter { Linear = 0x2601 }

public enum TextureWrapMode { Repeat = 0x2901, ClampToEdge = 0x812F }

public enum PixelInternalFormat { Rgba = 0x1908, Rgb8 = 0x8051, Rgba8 = 0x8058 }

public enum PixelFormat { Rgb = 0x1907, Rgba = 0x1908, Bgra = 0x80E1 }

public enum PixelType { UnsignedByte = 0x1401 }

public enum FramebufferTarget { ReadFramebuffer = 0x8CA8, DrawFramebuffer = 0x8CA9, Framebuffer = 0x8D40 }

public enum FramebufferAttachment { ColorAttachment0 = 0x8CE0, ColorAttachment1 = 0x8CE1, DepthAttachment = 0x8D00 }

public enum FramebufferErrorCode { FramebufferComplete = 0x8CD5 }

public enum RenderbufferTarget { Renderbuffer = 0x8D41 }

public enum RenderbufferStorage { DepthComponent24 = 0x81A6 }

public enum DrawBufferMode { ColorAttachment0 = 0x8CE0, ColorAttachment1 = 0x8CE1 }

public enum DrawBuffersEnum { ColorAttachment0 = 0x8CE0 }

public enum ReadBufferMode { ColorAttachment0 = 0x8CE0, ColorAttachment1 = 0x8CE1 }

public enum BlitFramebufferFilter { Linear = 0x2601 }
