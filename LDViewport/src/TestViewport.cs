/*
 * A demo viewport that, once the GL context is ready, builds a unit cube, six offscreen render
 * targets, an instanced cloud of 500 small cubes with a per-instance selection flag, and three
 * shader programs. Each frame it then renders several test scenes into those targets and
 * composites them onto the screen in a final 2D pass. OnReady must run before OnRender, because
 * every pass uses the textures, shaders and multimesh it creates. State that must persist across
 * frames (orbit angle, selection timer and offset, cutting-plane positions) lives in fields. Each
 * pass opens and closes its texture, 3D, shader and matrix scopes in nested order.
 */
using System;
using System.Drawing;
using System.Numerics;
using Silk.NET.OpenGL;

namespace LDViewport;

public class TestViewport : ViewportControl
{
    /// <summary>
    /// One render target per pass; all are 256x256 except the manip box target, which is 512x512,
    /// and each is drawn once in the 2D pass.
    /// </summary>
    private RenderTexture _cubeTex;
    private RenderTexture _multimeshTex;
    private RenderTexture _testTex;
    private RenderTexture _globalOffsetTex;
    private RenderTexture _manipBoxTex;
    private RenderTexture _shaderPlaneTex;

    private MultiMesh _cubeWorld;
    private Mesh _cubeMesh;
    private Model _cubeModel;
    private Shader _lightingShader;
    private Shader _multimeshShader;
    private Shader _testShader;
    private Camera _camera = Camera.Create();
    private Camera _manipCamera = Camera.Create();
    private Camera _cameraBig = Camera.Create();

    /// <summary>
    /// Orbit angle in radians, growing by 0.5 per second without bound; Cos and Sin keep the camera
    /// on its circle however large it gets.
    /// </summary>
    private float _cameraAngle = 0.0f;
    /// <summary>
    /// Seconds since the selection window last advanced; reset to zero once it exceeds 0.1.
    /// </summary>
    private float deltaSecElpased = 0.0f;
    /// <summary>
    /// Start index of the 50-instance unselected window, wrapped by the instance count when used.
    /// </summary>
    private int cubeWorldIndexOffset = 0;

    private ActionManager _actionManager = new();
    private ManipBox3 _manipBox = new()
    {
        Position = Vector3.One * 3.5f,
        Size = Vector3.One * 3.0f,
        Rotation = Quaternion.Identity,
    };

    /// <summary>
    /// Passed by ref to ShowCuttingPlane each frame so it can write back the plane's new position;
    /// both start at the origin.
    /// </summary>
    private Vector3 _cuttingPlanePosition;
    private Vector3 _shaderTestCuttingPlanePos;

    /* ---------------- Shader code ---------------- */
    private const string SIMPLE_VERTEX_SHADER = @"
#version 330
layout (location = 0) in vec3 vertexPosition;
layout (location = 1) in vec2 vertexTexCoord;
layout (location = 2) in vec3 vertexNormal;
layout (location = 3) in vec4 vertexColor;

out vec2 fragTexCoord;
out vec3 fragNormal;
out vec4 fragColor;

uniform mat4 mvp;
uniform mat4 matModel;

void main()
{
    gl_Position = mvp * vec4(vertexPosition, 1.0);
    fragTexCoord = vertexTexCoord;
    fragNormal = mat3(matModel) * vertexNormal;
    fragColor = vertexColor;
}
";

    /// <summary>
    /// Shading is 0.3 ambient plus 0.7 times the diffuse term, using uCameraDir as the light
    /// direction: a normal facing the camera gets 1.0, one side-on or facing away gets 0.3.
    /// </summary>
    private const string FRAGMENT_SHADER = @"
#version 330

in vec3 fragNormal;
in vec4 fragColor;

uniform vec3 uCameraDir;
uniform vec4 colDiffuse;

out vec4 finalColor;

void main()
{
    vec3 norm = normalize(fragNormal);
    float diff = max(dot(norm, uCameraDir), 0.0);
    vec3 lighting = vec3(1.0, 1.0, 1.0) * (0.3 + 0.7 * diff);
    finalColor = vec4(lighting * colDiffuse.rgb * fragColor.rgb, colDiffuse.a * fragColor.a);
}
";

    // Simple shader for multimesh: includes per-instance selection attribute
    private const string MULTIMESH_VERTEX_SHADER = @"
#version 330

// Shared vertex attributes
layout (location = 0) in vec3 vertexPosition;
layout (location = 1) in vec2 vertexTexCoord;
layout (location = 2) in vec3 vertexNormal;
layout (location = 3) in vec4 vertexColor;

// Instanced attributes
layout (location = 4) in mat4 instanceModel;  // mat4 uses locations 4,5,6,7
layout (location = 8) in vec4 instanceColor;
layout (location = 9) in float aSelected;     // Custom property: selection state

uniform mat4 mvp;

// Outputs to fragment shader
out vec3 fragNormal;
out vec4 fragColor;
out float fragSelected;

void main()
{
    gl_Position = mvp * instanceModel * vec4(vertexPosition, 1.0);
    fragNormal = mat3(instanceModel) * vertexNormal;
    fragColor = instanceColor * vertexColor;
    fragSelected = aSelected;
}
";

    /// <summary>
    /// mix with fragSelected 1 gives white and 0 gives the instance colour; light strength tops out
    /// at 0.8 here, and alpha still comes from fragColor only.
    /// </summary>
    private const string MULTIMESH_FRAGMENT_SHADER = @"
#version 330

in vec3 fragNormal;
in vec4 fragColor;
in float fragSelected;

uniform vec3 uCameraDir;
uniform vec4 colDiffuse;

out vec4 finalColor;

void main()
{
    vec3 norm = normalize(fragNormal);
    float diff = max(dot(norm, uCameraDir), 0.0);
    vec3 lighting = vec3(0.8, 0.8, 0.8) * (0.3 + 0.7 * diff);
    
    // If selected (aSelected ~= 1), color is white; otherwise use the fragment color
    vec3 color = mix(fragColor.rgb, vec3(1.0, 1.0, 1.0), fragSelected);
    
    finalColor = vec4(lighting * colDiffuse.rgb * color, colDiffuse.a * fragColor.a);
}
";

    private const string TEST_VERTEX_SHADER = @"
#version 330
layout (location = 0) in vec3 vertexPosition;
layout (location = 1) in vec2 vertexTexCoord;
layout (location = 2) in vec3 vertexNormal;
layout (location = 3) in vec4 vertexColor;

uniform mat4 mvp;
uniform mat4 matModel;

out vec2 fragTexCoord;
out vec4 fragColor;

void main()
{
    gl_Position = mvp * vec4(vertexPosition, 1.0);
    fragTexCoord = vertexTexCoord;
    fragColor = vertexColor;
}
";

    /// <summary>
    /// Writes U to red and V to green, multiplied by the vertex colour, so UV layout can be checked
    /// visually.
    /// </summary>
    private const string TEST_FRAGMENT_SHADER = @"
#version 330
in vec2 fragTexCoord;
in vec4 fragColor;

out vec4 finalColor;

uniform sampler2D texture0;
uniform vec4 colDiffuse;

void main()
{
    // UV gradient test: X = red, Y = green
    finalColor = vec4(fragTexCoord.x, fragTexCoord.y, 0.0, 1.0) * fragColor;
}
";
    /* ---------------- Demo ---------------- */

    public TestViewport()
    {
        // Setup and per-frame drawing are both driven by the base control's events.
        Ready += OnReady;
        Render += OnRender;
    }

    private void OnReady()
    {
        var drawer = Drawer;

        // One 1x1x1 cube mesh is shared by _cubeModel and the multimesh.
        Mesh cube = drawer.GenMeshCube(1, 1, 1);
        drawer.UploadMesh(cube, false);

        _cubeModel = new Model
        {
            Meshes = new[] { cube },
            Transform = Utils.MatrixIdentity()
        };

        _multimeshTex = drawer.LoadRenderTexture(256, 256);
        _cubeTex = drawer.LoadRenderTexture(256, 256);
        _testTex = drawer.LoadRenderTexture(256, 256);
        _globalOffsetTex = drawer.LoadRenderTexture(256, 256);
        _manipBoxTex = drawer.LoadRenderTexture(512, 512);
        _shaderPlaneTex = drawer.LoadRenderTexture(256, 256);

        // Registers aSelected with default false; the name matches the float attribute the
        // multimesh vertex shader reads.
        _cubeWorld = MultiMesh
            .Begin(cube)
            .AddInstanceProperty("aSelected", false)
            .Build(10000);

        // A fixed seed yields the same sequence, and so the same cube cloud, on every run.
        var rand = new Random(42);
        for (int i = 0; i < 500; i++)
        {
            // Each component lies in [-1, 1), so the cloud fills a 2-unit cube centred on the
            // origin.
            var pos = new Vector3(
                (float)(rand.NextDouble() * 2 - 1),
                (float)(rand.NextDouble() * 2 - 1),
                (float)(rand.NextDouble() * 2 - 1));

            float s = Utils.Lerp(0.01f, 0.1f, (float)rand.NextDouble());
            var scale = new Vector3(s, s, s);

            // Each angle lies in [-π, π); CreateFromYawPitchRoll takes yaw (Y), pitch (X), roll
            // (Z), hence yr first.
            float xr = (float)(rand.NextDouble() * 2 * Math.PI - Math.PI);
            float yr = (float)(rand.NextDouble() * 2 * Math.PI - Math.PI);
            float zr = (float)(rand.NextDouble() * 2 * Math.PI - Math.PI);

            var rot = Quaternion.CreateFromYawPitchRoll(yr, xr, zr);
            // Opaque colour; Next(256) gives 0 to 255 per channel.
            var col = Color.FromArgb(255, rand.Next(256), rand.Next(256), rand.Next(256));

            MeshInstance instance = new(pos, scale, rot, col, 0);

            _cubeWorld.AddInstance(instance);
        }
        // Uploaded once after all 500 instances are added.
        _cubeWorld.Upload();

        _lightingShader = Shader.LoadFromCode(
            drawer.GLOrNull,
            SIMPLE_VERTEX_SHADER,
            FRAGMENT_SHADER);

        _multimeshShader = Shader.LoadFromCode(
            drawer.GLOrNull,
            MULTIMESH_VERTEX_SHADER,
            MULTIMESH_FRAGMENT_SHADER);

        _testShader = Shader.LoadFromCode(
            drawer.GLOrNull,
            TEST_VERTEX_SHADER,
            TEST_FRAGMENT_SHADER);

        // Cache per-instance attribute locations once (locations for instanceModel, instanceColor, aSelected etc.)
        _cubeWorld.CacheAttributeLocations(_multimeshShader.Id);

        // Both cameras look at the origin; the manip camera starts at (10, 10, 10).
        _camera.Target = Vector3d.Zero;
        _manipCamera.Target = Vector3d.Zero;
        _manipCamera.Position = Vector3d.One * 10;
    }

    private void OnRender(Drawer drawer, float deltaTime)
    {
        // Updated first so that both ShowCuttingPlane calls later this frame see the same state.
        _actionManager.Update();

        deltaSecElpased += deltaTime;

        // At 60 fps (deltaTime ≈ 0.0167) this adds about 0.0083 rad per frame, so one orbit takes
        // 2π / 0.5 ≈ 12.6 seconds.
        _cameraAngle += deltaTime * 0.5f;
        float radius = 4.0f;
        // Camera circles the origin at radius 4 in the XZ plane, 2 units up.
        _camera.Position.X = (float)Math.Cos(_cameraAngle) * radius;
        _camera.Position.Y = 2.0;
        _camera.Position.Z = (float)Math.Sin(_cameraAngle) * radius;

        drawer.BeginTextureMode(_cubeTex);
        drawer.ClearBackground(Color.FromArgb(255, 50, 50, 50));
        drawer.Begin3D(_camera);
        drawer.BeginShader(_lightingShader);

        // Unit vector from target to camera, used as the light direction so surfaces facing the
        // camera are lit fully; reused by passes 2 and 3, which share this camera.
        Vector3d cameraDistUnit = (_camera.Position - _camera.Target).Normalized();
        int cameraDirLoc = drawer.GetUniformLocation(_lightingShader.Id, "uCameraDir");
        drawer.SetUniformVector3(_lightingShader, cameraDirLoc, cameraDistUnit.AsF());

        drawer.DrawModelEx(_cubeModel, Vector3.Zero, Vector3.Up, 0f, Vector3.One, Color.White, _lightingShader);

        drawer.EndShader();

        drawer.End3D();
        drawer.EndTextureMode();

        /* ---------------- 3D Pass 2 ---------------- */

        drawer.BeginTextureMode(_multimeshTex);
        drawer.Begin3D(_camera);
        drawer.ClearBackground(Color.DarkGray);

        // Push and pop confine the scale and translation to this pass.
        RLGL2.rlPushMatrix();

        RLGL2.rlScalef(0.5f, 0.5f, 0.5f);
        RLGL2.rlTranslatef(0.5f, 0.5f, 0.5f);
        drawer.DrawLine3D(Vector3.Zero, Vector3.Up * 1, Color.Blue);
        drawer.DrawLine3D(Vector3.Zero, Vector3.Right * 1, Color.Red);
        drawer.DrawLine3D(Vector3.Zero, Vector3.Forward * 1, Color.Green);

        drawer.BeginShader(_multimeshShader);
        
        // Update shader uniform for view direction
        {
            cameraDirLoc = drawer.GetUniformLocation(_multimeshShader.Id, "uCameraDir");
            drawer.SetUniformVector3(_multimeshShader, cameraDirLoc, cameraDistUnit.AsF());
        }

        // Update test selection property every 0.1 seconds
        if (deltaSecElpased > 0.1)
        {
            // Resetting to zero rather than subtracting 0.1 drops any leftover time, so steps
            // happen slightly less than ten times a second.
            deltaSecElpased = 0.0f;
            cubeWorldIndexOffset++;
        }
        
        // Every instance is rewritten each frame: the 50 indices starting at the wrapped offset
        // are unselected, all others selected (white). Example with 500 instances: offset 470
        // gives indices 470 to 499, only 30 cubes, because the window does not wrap; offset 500
        // gives 0 to 49.
        for (int i = 0; i < _cubeWorld.Instances.Count; i++)
        {
            // With zero instances the loop body never runs, so this modulo never divides by zero.
            int rOw = cubeWorldIndexOffset % _cubeWorld.Instances.Count;
            if (i >= rOw && i < rOw + 50)
            {
                _cubeWorld.SetInstanceProperty(i, "aSelected", false);
            }
            else
            {
                _cubeWorld.SetInstanceProperty(i, "aSelected", true);
            }
        }

        // Draw multimesh
        drawer.DrawMultiMesh(_cubeWorld, _multimeshShader);

        drawer.EndShader();

        RLGL2.rlPopMatrix();

        drawer.End3D();
        drawer.EndTextureMode();

        /* ---------------- texcoord debug ---------------- */

        drawer.BeginTextureMode(_testTex);
        drawer.ClearBackground(Color.FromArgb(255, 40, 40, 40));
        drawer.Begin3D(_camera);

        drawer.BeginShader(_testShader);

        // The default texture is bound; the shader ignores it. With colour (255, 128, 0), red runs
        // 0 to 1 with U, green 0 to about 0.5 with V, and blue stays 0.
        RLGL2.rlSetTexture(drawer.DefaultTexture.Id);
        // A unit quad in the XY plane at z = 0, centred on the origin, with UV corners from (0,0)
        // to (1,1).
        RLGL2.rlBegin(RLGL2.RL_QUADS);

        RLGL2.rlColor4ub(255, 128, 0, 255);

        RLGL2.rlTexCoord2f(0, 0);
        RLGL2.rlVertex3f(-0.5f, -0.5f, 0);

        RLGL2.rlTexCoord2f(1, 0);
        RLGL2.rlVertex3f(0.5f, -0.5f, 0);

        RLGL2.rlTexCoord2f(1, 1);
        RLGL2.rlVertex3f(0.5f, 0.5f, 0);

        RLGL2.rlTexCoord2f(0, 1);
        RLGL2.rlVertex3f(-0.5f, 0.5f, 0);

        RLGL2.rlEnd();

        drawer.EndShader();

        drawer.End3D();
        drawer.EndTextureMode();

        /* ---------------- pass 3: offset test ---------------- */

        drawer.BeginTextureMode(_globalOffsetTex);
        drawer.Begin3D(_camera);
        drawer.ClearBackground(Color.DarkGray);

        // Draws the same lit cube as pass 1 but inside a pushed scale and translation, so the two
        // textures can be compared side by side.
        RLGL2.rlPushMatrix();

        RLGL2.rlScalef(0.5f, 0.5f, 0.5f);
        RLGL2.rlTranslatef(0.5f, 0.5f, 0.5f);

        drawer.BeginShader(_lightingShader);
        {
            // Update uniform each frame in case the camera changes later
            cameraDirLoc = drawer.GetUniformLocation(_lightingShader.Id, "uCameraDir");
            drawer.SetUniformVector3(_lightingShader, cameraDirLoc, cameraDistUnit.AsF());
        }
        drawer.DrawModelEx(_cubeModel, Vector3.Zero, Vector3.Up, 0f, Vector3.One, Color.White, _lightingShader);
        drawer.EndShader();

        RLGL2.rlPopMatrix();

        drawer.End3D();
        drawer.EndTextureMode();

        /* ---------------- pass 4: manip box ---------------- */

        drawer.BeginTextureMode(_manipBoxTex);
        drawer.Begin3D(_manipCamera);

        // KEYBOARD CONTROLLED CAMERA!!!!!!!!!!!!!!!!
        Camera.MovementUpdate(drawer.InputManager, _manipCamera);

        drawer.ClearBackground(Color.DarkGray);

        drawer.DrawLine3D(Vector3.Zero, Vector3.Up * 5, Color.Blue);
        drawer.DrawLine3D(Vector3.Zero, Vector3.Right * 5, Color.Red);
        drawer.DrawLine3D(Vector3.Zero, Vector3.Forward * 5, Color.Green);

        // Equals the screen position where _manipBoxTex is drawn below (808, 120); subtracting it
        // turns window mouse coordinates into texture-local pixels, so the two must change
        // together.
        Vector2 manipBoxWindowViewportOffset = new(808, 120);
        Vector2 manipTextureSize = new(_manipBoxTex.Texture.Width, _manipBoxTex.Texture.Height);
        // Rotates the plane 90° about the forward axis.
        Quaternion cuttingRot = Quaternion.CreateFromAxisAngle(Vector3.Forward, MathF.PI / 2f);
        _actionManager.ShowCuttingPlane(drawer, "cutting_plane", ref _cuttingPlanePosition, cuttingRot,
                new(2, 1), Color.Blue, _manipCamera,
                drawer.InputManager.GetMousePosition() - manipBoxWindowViewportOffset,
                manipTextureSize, 0.5);


        drawer.End3D();
        drawer.EndTextureMode();

        /* ---------------- pass 5: shader test ---------------- */

        drawer.BeginTextureMode(_shaderPlaneTex);
        drawer.Begin3D(_manipCamera);

        drawer.ClearBackground(Color.FromArgb(255, 30, 30, 50));

        RLGL2.rlPushMatrix();

        RLGL2.rlScalef(0.5f, 0.5f, 0.5f);
        RLGL2.rlTranslatef(1f, 0.0f, 0f);

        drawer.DrawLine3D(Vector3.Zero, Vector3.Up * 2, Color.Blue);
        drawer.DrawLine3D(Vector3.Zero, Vector3.Right * 2, Color.Red);
        drawer.DrawLine3D(Vector3.Zero, Vector3.Forward * 2, Color.Green);

        drawer.BeginShader(_lightingShader);
        {
            // Recomputed because this pass renders from the manip camera, not the orbiting one.
            cameraDistUnit = (_manipCamera.Position - _manipCamera.Target).Normalized();
            cameraDirLoc = drawer.GetUniformLocation(_lightingShader.Id, "uCameraDir");
            drawer.SetUniformVector3(_lightingShader, cameraDirLoc, cameraDistUnit.AsF());
        }
        drawer.DrawModelEx(_cubeModel, Vector3.Zero, Vector3.Up, 0f, Vector3.One, Color.Cyan, _lightingShader);
        drawer.EndShader();
        
        // Equals where _shaderPlaneTex is drawn (276, 386), converting the mouse to this texture's
        // local pixels.
        Vector2 shaderTestViewportOffset = new(276, 386);
        Vector2 shaderTestTextureSize = new(_shaderPlaneTex.Texture.Width, _shaderPlaneTex.Texture.Height);
        _actionManager.ShowCuttingPlane(drawer, "shader_test_plane", ref _shaderTestCuttingPlanePos,
                Quaternion.Identity, new(1.5f, 1.5f), Color.Yellow, _manipCamera,
                drawer.InputManager.GetMousePosition() - shaderTestViewportOffset,
                shaderTestTextureSize);

        RLGL2.rlPopMatrix();
        drawer.End3D();
        drawer.EndTextureMode();

        /* ---------------- 2D Pass ---------------- */

        drawer.Begin2D();
        // Fills the screen background before the six render textures are composited on top.
        drawer.ClearBackground(Color.FromArgb(255, 100, 150, 200));

        // Alpha 70 makes this red square translucent.
        drawer.DrawRect(10, 10, 100, 100, Color.FromArgb(70, Color.Red));
        drawer.DrawText(120, 10, 24, "Hello from Alex's viewport!", Color.White);

        // Layout: 256-pixel tiles with 10-pixel gaps, so the columns sit at 10, 276 (10 + 266) and
        // 542, the second row at 386 (120 + 256 + 10), and the 512 manip tile at 808 (542 + 256 +
        // 10).
        drawer.DrawRenderTexture(_cubeTex, 10, 120);

        drawer.DrawRenderTexture(_multimeshTex, 276, 120);

        drawer.DrawRenderTexture(_testTex, 542, 120);

        drawer.DrawRenderTexture(_globalOffsetTex, 10, 386);

        drawer.DrawRenderTexture(_shaderPlaneTex, 276, 386);

        drawer.DrawRenderTexture(_manipBoxTex, 808, 120);

        drawer.DrawLine2D(new Vector2(500, 10), new Vector2(600, 50), Color.Purple, 1.0f);
        drawer.DrawText(50, 200, 24, "Another text thing", Color.Orange);

        drawer.DrawRect(500, 10, 50, 50, Color.Red);
        drawer.DrawRect(600, 10, 50, 50, Color.Red);
        drawer.DrawText(50, 300, 24, "Another text thing", Color.DarkCyan);

        // Drawn last so the FPS text at (10, 10) appears over the translucent square.
        drawer.DrawFPS(10, 10, 24);

        drawer.End2D();
    }
}
