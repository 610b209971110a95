using Silk.NET.OpenGL;

namespace LDViewport;

/// <summary>
/// Which matrix rlMatrixMode makes current.
/// </summary>
public enum MatrixMode
{
    ModelView = 0x1700,
    Projection = 0x1701
}

/// <summary>
/// Pixel layouts for rlLoadTexture and Image.Format: the value is the number of bytes per pixel.
/// </summary>
public enum PixelFormat
{
    RGBA = 4
}

/// <summary>
/// Slots of Shader.Locs read by the instanced draw; the numbers match RLGL2.ShaderLocIndex.
/// </summary>
public enum ShaderLocationIndex
{
    MatrixMvp = 6,
    ColorDiffuse = 12
}

/// <summary>
/// Uniform kinds for RLGL2.rlSetUniform.
/// </summary>
public enum ShaderUniformDataType
{
    Float,
    Vec3,
    Vec4,
    Int
}

/// <summary>
/// Attribute kinds for RLGL2.rlSetVertexAttributeDefault: the value is the number of float
/// components.
/// </summary>
public enum ShaderAttrDataType
{
    Vec4 = 4
}

/// <summary>
/// The viewport's GL call layer over Silk.NET.OpenGL: a matrix stack, an immediate-mode vertex
/// batch (rlBegin/rlVertex/rlEnd, drawn on rlDrawRenderBatchActive), and thin wrappers for shaders,
/// textures, framebuffers and vertex arrays. Matrices are kept on the CPU, and vertices given
/// inside rlPushMatrix/rlPopMatrix in model-view mode are transformed there. Without a GL
/// context (a mock Drawer) all CPU state still works: batches are collected and then dropped, and
/// the GPU calls return 0, false or null.
/// </summary>
public static class RLGL2
{
    /// <summary>
    /// A 4x4 matrix in the column-major order OpenGL reads: m0..m3 is the first column, and the
    /// translation sits in m12, m13, m14.
    /// </summary>
    public struct Matrix
    {
        public float m0, m1, m2, m3;
        public float m4, m5, m6, m7;
        public float m8, m9, m10, m11;
        public float m12, m13, m14, m15;

        public static Matrix Identity => new() { m0 = 1, m5 = 1, m10 = 1, m15 = 1 };

        internal float[] ToArray() =>
            new[] { m0, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, m11, m12, m13, m14, m15 };

        internal static Matrix FromArray(float[] a) => new()
        {
            m0 = a[0], m1 = a[1], m2 = a[2], m3 = a[3],
            m4 = a[4], m5 = a[5], m6 = a[6], m7 = a[7],
            m8 = a[8], m9 = a[9], m10 = a[10], m11 = a[11],
            m12 = a[12], m13 = a[13], m14 = a[14], m15 = a[15]
        };
    }

    /// <summary>
    /// Slots of a shader's location table (Shader.Locs).
    /// </summary>
    public enum ShaderLocIndex
    {
        Vertex_PositionIndex = 0,
        Vertex_TexcoordIndex01 = 1,
        Vertex_NormalIndex = 3,
        Vertex_ColorIndex = 5,
        Mvp = 6,
        Matrix_ModelIndex = 9,
        ColDiffuse = 12,
        Map_DiffuseIndex = 15
    }

    public const int RL_QUADS = 0x0007;
    private const int RL_LINES = 0x0001;
    private const int RL_TRIANGLES = 0x0004;

    private const int MaxShaderLocations = 32;
    private const double CullDistanceNear = 0.01;
    private const double CullDistanceFar = 1000.0;

    /// <summary>
    /// The context rlglInit was given; null on a mock drawer.
    /// </summary>
    public static GL? GL { get; private set; }

    // ----------------------- matrix state -----------------------

    private enum MatrixTarget { ModelView, Projection, Transform }

    private static Matrix _modelview = Matrix.Identity;
    private static Matrix _projection = Matrix.Identity;
    /// <summary>
    /// The model transform built between rlPushMatrix and rlPopMatrix in model-view mode; identity
    /// outside any push.
    /// </summary>
    private static Matrix _transform = Matrix.Identity;
    private static int _matrixMode = (int)MatrixMode.ModelView;
    private static MatrixTarget _current = MatrixTarget.ModelView;
    private static readonly Stack<(MatrixTarget Target, Matrix Value)> _matrixStack = new();
    private static int _transformDepth;

    // ----------------------- batch state -----------------------

    private struct DrawCall
    {
        public int Mode;
        public uint Texture;
        public int Start;
        public int Count;
    }

    private static readonly List<float> _positions = new();
    private static readonly List<float> _texcoords = new();
    private static readonly List<float> _normals = new();
    private static readonly List<byte> _colors = new();
    private static readonly List<DrawCall> _drawCalls = new();
    /// <summary>
    /// -1 outside rlBegin/rlEnd.
    /// </summary>
    private static int _currentMode = -1;
    private static readonly (float X, float Y, float Z, float U, float V, float NX, float NY, float NZ, byte R, byte G, byte B, byte A)[] _quadCorners = new (float, float, float, float, float, float, float, float, byte, byte, byte, byte)[4];
    private static int _quadCornerCount;
    private static float _texU, _texV;
    private static float _normalX, _normalY, _normalZ = 1f;
    private static byte _colorR = 255, _colorG = 255, _colorB = 255, _colorA = 255;
    private static uint _currentTexture;

    // ----------------------- GPU state -----------------------

    private static uint _defaultTextureId;
    private static uint _defaultShaderId;
    private static int[] _defaultShaderLocs = NewLocs();
    private static uint _batchShaderId;
    private static int[] _batchShaderLocs = _defaultShaderLocs;
    private static uint _batchVao;
    private static uint _batchVboPositions, _batchVboTexcoords, _batchVboNormals, _batchVboColors;
    private static uint _activeFramebuffer;
    private static int _framebufferWidth, _framebufferHeight;
    private static float _lineWidth = 1f;

    private const string DefaultVertexShader = @"
#version 330
in vec3 vertexPosition;
in vec2 vertexTexCoord;
in vec4 vertexColor;
out vec2 fragTexCoord;
out vec4 fragColor;
uniform mat4 mvp;
void main()
{
    fragTexCoord = vertexTexCoord;
    fragColor = vertexColor;
    gl_Position = mvp * vec4(vertexPosition, 1.0);
}
";

    private const string DefaultFragmentShader = @"
#version 330
in vec2 fragTexCoord;
in vec4 fragColor;
out vec4 finalColor;
uniform sampler2D texture0;
uniform vec4 colDiffuse;
void main()
{
    finalColor = texture(texture0, fragTexCoord) * colDiffuse * fragColor;
}
";

    private static int[] NewLocs()
    {
        var locs = new int[MaxShaderLocations];
        Array.Fill(locs, -1);
        return locs;
    }

    // ----------------------- initialisation -----------------------

    /// <summary>
    /// Binds the layer to a GL context and sets the framebuffer size. The default texture, the
    /// default shader and the batch buffers are created once per context; calling it again with
    /// the same (shared) context only resets the size and the matrices.
    /// </summary>
    public static void rlglInit(GL gl, int width, int height)
    {
        if (gl != null && !ReferenceEquals(GL, gl))
        {
            GL = gl;
            _defaultTextureId = rlLoadTexture(new byte[] { 255, 255, 255, 255 }, 1, 1, (int)PixelFormat.RGBA, 1);

            _defaultShaderId = rlLoadShaderCode(DefaultVertexShader, DefaultFragmentShader);
            var locs = NewLocs();
            if (_defaultShaderId != 0)
            {
                locs[(int)ShaderLocIndex.Vertex_PositionIndex] = gl.GetAttribLocation(_defaultShaderId, "vertexPosition");
                locs[(int)ShaderLocIndex.Vertex_TexcoordIndex01] = gl.GetAttribLocation(_defaultShaderId, "vertexTexCoord");
                locs[(int)ShaderLocIndex.Vertex_ColorIndex] = gl.GetAttribLocation(_defaultShaderId, "vertexColor");
                locs[(int)ShaderLocIndex.Mvp] = gl.GetUniformLocation(_defaultShaderId, "mvp");
                locs[(int)ShaderLocIndex.ColDiffuse] = gl.GetUniformLocation(_defaultShaderId, "colDiffuse");
                locs[(int)ShaderLocIndex.Map_DiffuseIndex] = gl.GetUniformLocation(_defaultShaderId, "texture0");
            }
            _defaultShaderLocs = locs;

            _batchVao = gl.GenVertexArray();
            _batchVboPositions = gl.GenBuffer();
            _batchVboTexcoords = gl.GenBuffer();
            _batchVboNormals = gl.GenBuffer();
            _batchVboColors = gl.GenBuffer();
        }

        _batchShaderId = _defaultShaderId;
        _batchShaderLocs = _defaultShaderLocs;
        _modelview = Matrix.Identity;
        _projection = Matrix.Identity;
        _transform = Matrix.Identity;
        _matrixStack.Clear();
        _transformDepth = 0;
        _matrixMode = (int)MatrixMode.ModelView;
        _current = MatrixTarget.ModelView;
        _framebufferWidth = width;
        _framebufferHeight = height;
    }

    // ----------------------- matrices -----------------------

    private static Matrix GetMatrix(MatrixTarget target) => target switch
    {
        MatrixTarget.Projection => _projection,
        MatrixTarget.Transform => _transform,
        _ => _modelview
    };

    private static void SetMatrix(MatrixTarget target, Matrix value)
    {
        switch (target)
        {
            case MatrixTarget.Projection: _projection = value; break;
            case MatrixTarget.Transform: _transform = value; break;
            default: _modelview = value; break;
        }
    }

    /// <summary>
    /// Applies mat before the current matrix (as glMultMatrix does), so the newest call acts first
    /// on the vertices.
    /// </summary>
    private static void MultiplyCurrent(Matrix mat)
    {
        SetMatrix(_current, Utils.MatrixMultiply(mat, GetMatrix(_current)));
    }

    public static void rlMatrixMode(int mode)
    {
        _matrixMode = mode;
        if (mode == (int)MatrixMode.Projection)
            _current = MatrixTarget.Projection;
        else
            _current = _transformDepth > 0 ? MatrixTarget.Transform : MatrixTarget.ModelView;
    }

    /// <summary>
    /// In model-view mode the push starts (or nests) a model transform that rlVertex calls apply on
    /// the CPU and that rlGetMatrixTransform returns; in projection mode it saves the projection.
    /// </summary>
    public static void rlPushMatrix()
    {
        if (_matrixMode == (int)MatrixMode.ModelView)
        {
            _matrixStack.Push((MatrixTarget.Transform, _transform));
            _transformDepth++;
            _current = MatrixTarget.Transform;
        }
        else
        {
            _matrixStack.Push((_current, GetMatrix(_current)));
        }
    }

    /// <summary>
    /// Restores the matrix saved by the matching push. Popping the last model transform returns
    /// model-view mode to the model-view matrix.
    /// </summary>
    public static void rlPopMatrix()
    {
        if (_matrixStack.Count == 0)
            return;

        var (target, value) = _matrixStack.Pop();
        SetMatrix(target, value);
        if (target == MatrixTarget.Transform)
        {
            _transformDepth--;
            if (_transformDepth == 0 && _current == MatrixTarget.Transform)
                _current = MatrixTarget.ModelView;
        }
    }

    public static void rlLoadIdentity() => SetMatrix(_current, Matrix.Identity);

    public static void rlTranslatef(float x, float y, float z) => MultiplyCurrent(Utils.MatrixTranslate(x, y, z));

    /// <summary>
    /// angle is in degrees.
    /// </summary>
    public static void rlRotatef(float angle, float x, float y, float z) =>
        MultiplyCurrent(Utils.MatrixRotate(new Vector3(x, y, z), angle * MathF.PI / 180f));

    public static void rlScalef(float x, float y, float z) => MultiplyCurrent(Utils.MatrixScale(x, y, z));

    /// <summary>
    /// m points to sixteen floats in Matrix field order (m0..m15).
    /// </summary>
    public static unsafe void rlMultMatrixf(float* m)
    {
        var values = new float[16];
        for (int i = 0; i < 16; i++)
            values[i] = m[i];
        MultiplyCurrent(Matrix.FromArray(values));
    }

    public static void rlOrtho(double left, double right, double bottom, double top, double znear, double zfar) =>
        MultiplyCurrent(Utils.MatrixOrtho(left, right, bottom, top, znear, zfar));

    public static void rlFrustum(double left, double right, double bottom, double top, double znear, double zfar) =>
        MultiplyCurrent(Utils.MatrixFrustum(left, right, bottom, top, znear, zfar));

    public static Matrix rlGetMatrixModelview() => _modelview;
    public static Matrix rlGetMatrixProjection() => _projection;
    public static Matrix rlGetMatrixTransform() => _transform;
    public static void rlSetMatrixModelview(Matrix view) => _modelview = view;
    public static void rlSetMatrixProjection(Matrix projection) => _projection = projection;

    public static double rlGetCullDistanceNear() => CullDistanceNear;
    public static double rlGetCullDistanceFar() => CullDistanceFar;

    // ----------------------- immediate-mode batch -----------------------

    /// <summary>
    /// Starts a primitive run (1 lines, 4 triangles, 7 quads). Quads are stored as two triangles
    /// each. Consecutive runs with the same primitive and texture share one draw call.
    /// </summary>
    public static void rlBegin(int mode)
    {
        _currentMode = mode;
        _quadCornerCount = 0;
        int drawMode = mode == RL_QUADS ? RL_TRIANGLES : mode;
        int vertexCount = _positions.Count / 3;
        if (_drawCalls.Count > 0)
        {
            var last = _drawCalls[^1];
            if (last.Mode == drawMode && last.Texture == _currentTexture && last.Start + last.Count == vertexCount)
                return;
        }
        _drawCalls.Add(new DrawCall { Mode = drawMode, Texture = _currentTexture, Start = vertexCount, Count = 0 });
    }

    /// <summary>
    /// Ends the run; the corners of an unfinished quad are dropped.
    /// </summary>
    public static void rlEnd()
    {
        _currentMode = -1;
        _quadCornerCount = 0;
    }

    public static void rlVertex2f(float x, float y) => rlVertex3f(x, y, 0f);

    public static void rlVertex3f(float x, float y, float z)
    {
        if (_currentMode == -1)
            return;

        if (_transformDepth > 0)
        {
            var p = Utils.Vector3Transform(new Vector3(x, y, z), _transform);
            x = p.X;
            y = p.Y;
            z = p.Z;
        }

        if (_currentMode == RL_QUADS)
        {
            _quadCorners[_quadCornerCount++] = (x, y, z, _texU, _texV, _normalX, _normalY, _normalZ, _colorR, _colorG, _colorB, _colorA);
            if (_quadCornerCount < 4)
                return;
            _quadCornerCount = 0;
            foreach (int i in new[] { 0, 1, 2, 0, 2, 3 })
            {
                var c = _quadCorners[i];
                AddVertex(c.X, c.Y, c.Z, c.U, c.V, c.NX, c.NY, c.NZ, c.R, c.G, c.B, c.A);
            }
            return;
        }

        AddVertex(x, y, z, _texU, _texV, _normalX, _normalY, _normalZ, _colorR, _colorG, _colorB, _colorA);
    }

    private static void AddVertex(float x, float y, float z, float u, float v, float nx, float ny, float nz,
        byte r, byte g, byte b, byte a)
    {
        _positions.Add(x); _positions.Add(y); _positions.Add(z);
        _texcoords.Add(u); _texcoords.Add(v);
        _normals.Add(nx); _normals.Add(ny); _normals.Add(nz);
        _colors.Add(r); _colors.Add(g); _colors.Add(b); _colors.Add(a);

        var last = _drawCalls[^1];
        last.Count++;
        _drawCalls[^1] = last;
    }

    public static void rlTexCoord2f(float x, float y)
    {
        _texU = x;
        _texV = y;
    }

    public static void rlNormal3f(float x, float y, float z)
    {
        _normalX = x;
        _normalY = y;
        _normalZ = z;
    }

    public static void rlColor4ub(byte r, byte g, byte b, byte a)
    {
        _colorR = r;
        _colorG = g;
        _colorB = b;
        _colorA = a;
    }

    /// <summary>
    /// Texture for the following runs; 0 means the default white texture.
    /// </summary>
    public static void rlSetTexture(uint id) => _currentTexture = id;

    /// <summary>
    /// Draws every queued run with the batch shader and the current model-view and projection,
    /// then empties the batch. Without a context the batch is only emptied.
    /// </summary>
    public static unsafe void rlDrawRenderBatchActive()
    {
        var gl = GL;
        int vertexCount = _positions.Count / 3;
        if (gl != null && vertexCount > 0 && _batchShaderId != 0)
        {
            gl.BindVertexArray(_batchVao);
            UploadAttribute(gl, _batchVboPositions, _positions.ToArray(), _batchShaderLocs[(int)ShaderLocIndex.Vertex_PositionIndex], 3);
            UploadAttribute(gl, _batchVboTexcoords, _texcoords.ToArray(), _batchShaderLocs[(int)ShaderLocIndex.Vertex_TexcoordIndex01], 2);
            UploadAttribute(gl, _batchVboNormals, _normals.ToArray(), _batchShaderLocs[(int)ShaderLocIndex.Vertex_NormalIndex], 3);

            var colors = _colors.ToArray();
            gl.BindBuffer(BufferTargetARB.ArrayBuffer, _batchVboColors);
            fixed (byte* p = colors)
                gl.BufferData(BufferTargetARB.ArrayBuffer, (nuint)colors.Length, p, BufferUsageARB.DynamicDraw);
            int colorLoc = _batchShaderLocs[(int)ShaderLocIndex.Vertex_ColorIndex];
            if (colorLoc != -1)
            {
                gl.VertexAttribPointer((uint)colorLoc, 4, VertexAttribPointerType.UnsignedByte, true, 0, (void*)0);
                gl.EnableVertexAttribArray((uint)colorLoc);
            }

            gl.UseProgram(_batchShaderId);
            int mvpLoc = _batchShaderLocs[(int)ShaderLocIndex.Mvp];
            if (mvpLoc != -1)
                rlSetUniformMatrix(mvpLoc, Utils.MatrixMultiply(_modelview, _projection));
            int diffuseLoc = _batchShaderLocs[(int)ShaderLocIndex.ColDiffuse];
            if (diffuseLoc != -1)
                gl.Uniform4(diffuseLoc, 1f, 1f, 1f, 1f);
            int samplerLoc = _batchShaderLocs[(int)ShaderLocIndex.Map_DiffuseIndex];
            if (samplerLoc != -1)
                gl.Uniform1(samplerLoc, 0);

            gl.ActiveTexture(TextureUnit.Texture0);
            foreach (var draw in _drawCalls)
            {
                if (draw.Count == 0)
                    continue;
                gl.BindTexture(TextureTarget.Texture2D, draw.Texture == 0 ? _defaultTextureId : draw.Texture);
                gl.DrawArrays((PrimitiveType)draw.Mode, draw.Start, (uint)draw.Count);
            }

            gl.BindTexture(TextureTarget.Texture2D, 0);
            gl.BindBuffer(BufferTargetARB.ArrayBuffer, 0);
            gl.BindVertexArray(0);
            gl.UseProgram(0);
        }

        _positions.Clear();
        _texcoords.Clear();
        _normals.Clear();
        _colors.Clear();
        _drawCalls.Clear();
        // A run that is still open continues in a fresh draw call.
        if (_currentMode != -1)
            rlBegin(_currentMode);
    }

    private static unsafe void UploadAttribute(GL gl, uint vbo, float[] data, int location, int components)
    {
        gl.BindBuffer(BufferTargetARB.ArrayBuffer, vbo);
        fixed (float* p = data)
            gl.BufferData(BufferTargetARB.ArrayBuffer, (nuint)(data.Length * sizeof(float)), p, BufferUsageARB.DynamicDraw);
        if (location == -1)
            return;
        gl.VertexAttribPointer((uint)location, components, VertexAttribPointerType.Float, false, 0, (void*)0);
        gl.EnableVertexAttribArray((uint)location);
    }

    // ----------------------- render state -----------------------

    public static void rlViewport(int x, int y, int width, int height)
    {
        GL?.Viewport(x, y, (uint)Math.Max(0, width), (uint)Math.Max(0, height));
    }

    public static void rlSetFramebufferWidth(int width) => _framebufferWidth = width;
    public static void rlSetFramebufferHeight(int height) => _framebufferHeight = height;

    public static void rlClearColor(byte r, byte g, byte b, byte a)
    {
        GL?.ClearColor(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    public static void rlClearScreenBuffers()
    {
        GL?.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
    }

    public static void rlEnableDepthTest() => GL?.Enable(EnableCap.DepthTest);
    public static void rlDisableDepthTest() => GL?.Disable(EnableCap.DepthTest);

    public static void rlSetLineWidth(float width)
    {
        _lineWidth = width;
        GL?.LineWidth(width);
    }

    public static float rlGetLineWidth() => _lineWidth;

    // ----------------------- shaders -----------------------

    /// <summary>
    /// Compiles and links a program from the two sources. Returns 0 (and logs the compiler's
    /// message) when a stage fails to compile or the program fails to link, and without a context.
    /// </summary>
    public static uint rlLoadShaderCode(string vsCode, string fsCode)
    {
        var gl = GL;
        if (gl == null)
            return 0;

        uint vs = CompileShader(gl, ShaderType.VertexShader, vsCode);
        uint fs = CompileShader(gl, ShaderType.FragmentShader, fsCode);
        if (vs == 0 || fs == 0)
        {
            if (vs != 0) gl.DeleteShader(vs);
            if (fs != 0) gl.DeleteShader(fs);
            return 0;
        }

        uint program = gl.CreateProgram();
        gl.AttachShader(program, vs);
        gl.AttachShader(program, fs);
        gl.LinkProgram(program);
        gl.GetProgram(program, ProgramPropertyARB.LinkStatus, out int linked);
        gl.DetachShader(program, vs);
        gl.DetachShader(program, fs);
        gl.DeleteShader(vs);
        gl.DeleteShader(fs);
        if (linked == 0)
        {
            Console.WriteLine($"SHADER: [ID {program}] Link failed: {gl.GetProgramInfoLog(program)}");
            gl.DeleteProgram(program);
            return 0;
        }
        return program;
    }

    private static uint CompileShader(GL gl, ShaderType type, string code)
    {
        uint shader = gl.CreateShader(type);
        gl.ShaderSource(shader, code);
        gl.CompileShader(shader);
        gl.GetShader(shader, ShaderParameterName.CompileStatus, out int compiled);
        if (compiled == 0)
        {
            Console.WriteLine($"SHADER: [ID {shader}] {type} compile failed: {gl.GetShaderInfoLog(shader)}");
            gl.DeleteShader(shader);
            return 0;
        }
        return shader;
    }

    public static uint rlGetShaderIdDefault() => _defaultShaderId;
    public static int[] rlGetShaderLocsDefault() => _defaultShaderLocs;

    /// <summary>
    /// Shader used to draw the batch. Switching it draws what was queued with the previous one
    /// first.
    /// </summary>
    public static void rlSetShader(uint id, int[] locs)
    {
        if (_batchShaderId == id && ReferenceEquals(_batchShaderLocs, locs))
            return;
        rlDrawRenderBatchActive();
        _batchShaderId = id;
        _batchShaderLocs = locs;
    }

    public static void rlEnableShader(uint id) => GL?.UseProgram(id);
    public static void rlDisableShader() => GL?.UseProgram(0);

    public static int rlGetLocationUniform(uint shaderId, string uniformName) =>
        GL?.GetUniformLocation(shaderId, uniformName) ?? -1;

    /// <summary>
    /// Sets count values of the given ShaderUniformDataType at location in the program in use.
    /// </summary>
    public static unsafe void rlSetUniform(int locIndex, void* value, int uniformType, int count)
    {
        var gl = GL;
        if (gl == null || locIndex < 0)
            return;
        switch ((ShaderUniformDataType)uniformType)
        {
            case ShaderUniformDataType.Float: gl.Uniform1(locIndex, (uint)count, (float*)value); break;
            case ShaderUniformDataType.Vec3: gl.Uniform3(locIndex, (uint)count, (float*)value); break;
            case ShaderUniformDataType.Vec4: gl.Uniform4(locIndex, (uint)count, (float*)value); break;
            case ShaderUniformDataType.Int: gl.Uniform1(locIndex, (uint)count, (int*)value); break;
        }
    }

    public static unsafe void rlSetUniformMatrix(int locIndex, Matrix mat)
    {
        var gl = GL;
        if (gl == null || locIndex < 0)
            return;
        var values = mat.ToArray();
        fixed (float* p = values)
            gl.UniformMatrix4(locIndex, 1, false, p);
    }

    // ----------------------- textures -----------------------

    public static uint rlGetTextureIdDefault() => _defaultTextureId;

    /// <summary>
    /// Creates a 2D texture of width x height from data (null leaves it uninitialised) with the
    /// given PixelFormat. More than one mipmap level builds the full chain. Returns 0 without a
    /// context.
    /// </summary>
    public static unsafe uint rlLoadTexture(byte[]? data, int width, int height, int format, int mipmapCount)
    {
        var gl = GL;
        if (gl == null)
            return 0;

        uint id = gl.GenTexture();
        gl.BindTexture(TextureTarget.Texture2D, id);
        gl.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
        var (internalFormat, pixelFormat) = format == (int)PixelFormat.RGBA
            ? (InternalFormat.Rgba8, Silk.NET.OpenGL.PixelFormat.Rgba)
            : (InternalFormat.Rgb8, Silk.NET.OpenGL.PixelFormat.Rgb);
        fixed (byte* p = data)
        {
            gl.TexImage2D(TextureTarget.Texture2D, 0, internalFormat, (uint)width, (uint)height, 0,
                pixelFormat, PixelType.UnsignedByte, p);
        }

        bool mipmaps = mipmapCount > 1;
        if (mipmaps)
            gl.GenerateMipmap(TextureTarget.Texture2D);
        gl.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)GLEnum.Repeat);
        gl.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)GLEnum.Repeat);
        gl.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)GLEnum.Linear);
        gl.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter,
            (int)(mipmaps ? GLEnum.LinearMipmapLinear : GLEnum.Linear));
        gl.BindTexture(TextureTarget.Texture2D, 0);
        return id;
    }

    /// <summary>
    /// Depth storage for a framebuffer: a renderbuffer when useRenderBuffer is true, otherwise a
    /// depth texture.
    /// </summary>
    public static unsafe uint rlLoadTextureDepth(int width, int height, bool useRenderBuffer)
    {
        var gl = GL;
        if (gl == null)
            return 0;

        if (useRenderBuffer)
        {
            uint rb = gl.GenRenderbuffer();
            gl.BindRenderbuffer(RenderbufferTarget.Renderbuffer, rb);
            gl.RenderbufferStorage(RenderbufferTarget.Renderbuffer, InternalFormat.DepthComponent24, (uint)width, (uint)height);
            gl.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);
            return rb;
        }

        uint id = gl.GenTexture();
        gl.BindTexture(TextureTarget.Texture2D, id);
        gl.TexImage2D(TextureTarget.Texture2D, 0, InternalFormat.DepthComponent24, (uint)width, (uint)height, 0,
            Silk.NET.OpenGL.PixelFormat.DepthComponent, PixelType.UnsignedInt, null);
        gl.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)GLEnum.Nearest);
        gl.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)GLEnum.Nearest);
        gl.BindTexture(TextureTarget.Texture2D, 0);
        return id;
    }

    public static void rlUnloadTexture(uint id) => GL?.DeleteTexture(id);

    /// <summary>
    /// The texture's pixels as RGBA rows, bottom row first as GL stores them; null without a
    /// context.
    /// </summary>
    public static unsafe byte[]? rlReadTexturePixels(uint id, int width, int height, int format)
    {
        var gl = GL;
        if (gl == null)
            return null;

        var pixels = new byte[width * height * 4];
        gl.BindTexture(TextureTarget.Texture2D, id);
        gl.PixelStore(PixelStoreParameter.PackAlignment, 1);
        fixed (byte* p = pixels)
            gl.GetTexImage(TextureTarget.Texture2D, 0, Silk.NET.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, p);
        gl.BindTexture(TextureTarget.Texture2D, 0);
        return pixels;
    }

    // ----------------------- framebuffers -----------------------

    public static uint rlLoadFramebuffer() => GL?.GenFramebuffer() ?? 0;

    /// <summary>
    /// Attaches texId to fboId. attachType 0..7 is a colour attachment, 100 depth, 200 stencil;
    /// texType 100 is a 2D texture, 200 a renderbuffer. The framebuffer stays bound.
    /// </summary>
    public static void rlFramebufferAttach(uint fboId, uint texId, int attachType, int texType, int mipLevel)
    {
        var gl = GL;
        if (gl == null)
            return;

        rlEnableFramebuffer(fboId);
        var attachment = attachType switch
        {
            100 => FramebufferAttachment.DepthAttachment,
            200 => FramebufferAttachment.StencilAttachment,
            _ => FramebufferAttachment.ColorAttachment0 + attachType
        };
        if (texType == 200)
            gl.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, attachment, RenderbufferTarget.Renderbuffer, texId);
        else
            gl.FramebufferTexture2D(FramebufferTarget.Framebuffer, attachment, TextureTarget.Texture2D, texId, mipLevel);
    }

    public static void rlEnableFramebuffer(uint id)
    {
        _activeFramebuffer = id;
        GL?.BindFramebuffer(FramebufferTarget.Framebuffer, id);
    }

    public static void rlDisableFramebuffer() => rlEnableFramebuffer(0);

    public static uint rlGetActiveFramebuffer() => _activeFramebuffer;

    public static void rlUnloadFramebuffer(uint id)
    {
        if (_activeFramebuffer == id)
            rlDisableFramebuffer();
        GL?.DeleteFramebuffer(id);
    }

    /// <summary>
    /// One pixel of the bound framebuffer, x and y counted from its bottom-left corner. All zero
    /// without a context.
    /// </summary>
    public static unsafe void rlReadFramebufferPixelRGBA(int x, int y, out byte r, out byte g, out byte b, out byte a)
    {
        r = g = b = a = 0;
        var gl = GL;
        if (gl == null)
            return;

        byte* pixel = stackalloc byte[4];
        gl.PixelStore(PixelStoreParameter.PackAlignment, 1);
        gl.ReadPixels(x, y, 1, 1, Silk.NET.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, pixel);
        r = pixel[0];
        g = pixel[1];
        b = pixel[2];
        a = pixel[3];
    }

    // ----------------------- vertex arrays and buffers -----------------------

    public static uint rlLoadVertexArray() => GL?.GenVertexArray() ?? 0;

    /// <summary>
    /// Binds the vertex array; false when there is no context or no array, so the caller binds the
    /// attributes itself.
    /// </summary>
    public static bool rlEnableVertexArray(uint vaoId)
    {
        var gl = GL;
        if (gl == null || vaoId == 0)
            return false;
        gl.BindVertexArray(vaoId);
        return true;
    }

    public static void rlDisableVertexArray() => GL?.BindVertexArray(0);

    public static void rlUnloadVertexArray(uint vaoId)
    {
        var gl = GL;
        if (gl == null)
            return;
        gl.BindVertexArray(0);
        gl.DeleteVertexArray(vaoId);
    }

    /// <summary>
    /// A new array buffer holding size bytes from buffer; it stays bound for the following
    /// rlSetVertexAttribute.
    /// </summary>
    public static unsafe uint rlLoadVertexBuffer(void* buffer, int size, bool dynamic)
    {
        var gl = GL;
        if (gl == null)
            return 0;
        uint id = gl.GenBuffer();
        gl.BindBuffer(BufferTargetARB.ArrayBuffer, id);
        gl.BufferData(BufferTargetARB.ArrayBuffer, (nuint)size, buffer,
            dynamic ? BufferUsageARB.DynamicDraw : BufferUsageARB.StaticDraw);
        return id;
    }

    /// <summary>
    /// A new element buffer holding size bytes of indices; it stays bound (and so belongs to the
    /// bound vertex array).
    /// </summary>
    public static unsafe uint rlLoadVertexBufferElement(void* buffer, int size, bool dynamic)
    {
        var gl = GL;
        if (gl == null)
            return 0;
        uint id = gl.GenBuffer();
        gl.BindBuffer(BufferTargetARB.ElementArrayBuffer, id);
        gl.BufferData(BufferTargetARB.ElementArrayBuffer, (nuint)size, buffer,
            dynamic ? BufferUsageARB.DynamicDraw : BufferUsageARB.StaticDraw);
        return id;
    }

    public static void rlEnableVertexBuffer(uint id) => GL?.BindBuffer(BufferTargetARB.ArrayBuffer, id);
    public static void rlDisableVertexBuffer() => GL?.BindBuffer(BufferTargetARB.ArrayBuffer, 0);
    public static void rlEnableVertexBufferElement(uint id) => GL?.BindBuffer(BufferTargetARB.ElementArrayBuffer, id);
    public static void rlDisableVertexBufferElement() => GL?.BindBuffer(BufferTargetARB.ElementArrayBuffer, 0);

    /// <summary>
    /// Points attribute index at the bound array buffer; type is a GL type value (GLEnum.Float,
    /// GLEnum.UnsignedByte) and offset is in bytes.
    /// </summary>
    public static unsafe void rlSetVertexAttribute(uint index, int compSize, int type, bool normalized, int stride, int offset)
    {
        GL?.VertexAttribPointer(index, compSize, (VertexAttribPointerType)type, normalized, (uint)stride, (void*)offset);
    }

    public static void rlEnableVertexAttribute(uint index) => GL?.EnableVertexAttribArray(index);
    public static void rlDisableVertexAttribute(uint index) => GL?.DisableVertexAttribArray(index);

    /// <summary>
    /// The constant value a disabled attribute reads; attribType is the number of float
    /// components (1 to 4).
    /// </summary>
    public static unsafe void rlSetVertexAttributeDefault(int locIndex, void* value, int attribType, int count)
    {
        var gl = GL;
        if (gl == null || locIndex < 0)
            return;
        var v = (float*)value;
        switch (attribType)
        {
            case 1: gl.VertexAttrib1((uint)locIndex, v); break;
            case 2: gl.VertexAttrib2((uint)locIndex, v); break;
            case 3: gl.VertexAttrib3((uint)locIndex, v); break;
            case 4: gl.VertexAttrib4((uint)locIndex, v); break;
        }
    }

    public static void rlDrawVertexArray(int offset, int count)
    {
        GL?.DrawArrays(PrimitiveType.Triangles, offset, (uint)count);
    }

    /// <summary>
    /// Draws count 16-bit indices of the bound element buffer as triangles, starting offset indices
    /// past the byte position buffer.
    /// </summary>
    public static unsafe void rlDrawVertexArrayElements(int offset, int count, void* buffer)
    {
        GL?.DrawElements(PrimitiveType.Triangles, (uint)count, DrawElementsType.UnsignedShort,
            (byte*)buffer + offset * sizeof(ushort));
    }
}
