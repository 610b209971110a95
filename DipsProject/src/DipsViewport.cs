/*
 * Wraps a ViewportControl and adds GPU model caching, preview boxes, preview models and a
 * camera-facing lighting shader with an optional cutting plane. Once the control reports ready,
 * the shader is compiled and its camera-direction uniform located, and only then is OnReady
 * raised. Triangle soups are converted to float models, uploaded once per soup instance and kept
 * in a dictionary. Drawing them is left to Render subscribers, which call the Draw methods with
 * the drawer they receive. Uploads are skipped while the control has no drawer.
 */
using System;
using System.Drawing;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsProject;
using LDViewport;
using Vector3 = LDViewport.Vector3;

namespace DipsProject
{

    /// <summary>
    /// Mutable holder, so the box can be moved after registration; with no Equals override, the
    /// viewport's set tracks boxes by reference.
    /// </summary>
    public class PreviewBox
    {
        public AABB AABB;
    }

    public class DipsViewport
    {
        private readonly ViewportControl _viewportControl;
        private bool _dirty = false;
        public object Content => _viewportControl;

        public Drawer Drawer => _viewportControl.Drawer;
        /// <summary>
        /// Stays null until _onReady runs, so previews drawn before the control is ready get a null
        /// shader.
        /// </summary>
        protected Shader dfnLightingShader;
        protected int dfnLightingCameraDirLoc;

        private const string _dfnFaceLightingVert = @"
#version 330

layout (location = 0) in vec3 vertexPosition;
layout (location = 1) in vec2 vertexTexCoord;
layout (location = 2) in vec3 vertexNormal;
layout (location = 3) in vec4 vertexColor;

out vec3 fragNormal;
out vec4 fragColor;
out vec3 fragWorldPos;

uniform mat4 mvp;
uniform mat4 matModel;

void main()
{
    vec4 worldPos = matModel * vec4(vertexPosition, 1.0);
    fragWorldPos = worldPos.xyz;
    gl_Position = mvp * vec4(vertexPosition, 1.0);
    fragNormal = mat3(matModel) * vertexNormal;
    fragColor = vertexColor;
}
";

        /// <summary>
        /// With the plane enabled, fragments on the positive side are discarded and fragments
        /// within the thickness band blend toward yellow, up to 80% at the plane itself (t = 1) and
        /// 40% at half the thickness. Lighting is 0.3 + 0.7·|n·camDir|, so a face toward the camera
        /// gets 1.0, an edge-on face 0.3, and back faces light like front faces.
        /// </summary>
        private const string _dfnFaceLightingFrag = @"
#version 330

in vec3 fragNormal;
in vec4 fragColor;
in vec3 fragWorldPos;

out vec4 finalColor;

uniform vec4 colDiffuse;
uniform vec3 uCameraDir;

uniform vec3 uCuttingPlanePos;
uniform vec3 uCuttingPlaneNormal;
uniform float uUseCuttingPlane;
uniform float uCuttingPlaneThickness;

void main()
{
    if (uUseCuttingPlane > 0.5)
    {
        float distToPlane = dot(fragWorldPos - uCuttingPlanePos, uCuttingPlaneNormal);
        if (distToPlane > 0.0)
            discard;
    }

    vec3 norm = normalize(fragNormal);
    float diff = abs(dot(norm, uCameraDir));
    float lightLevel = 0.3 + 0.7 * diff;
    vec3 baseColor = colDiffuse.rgb * fragColor.rgb * lightLevel;

    if (uUseCuttingPlane > 0.5)
    {
        float distToPlane = dot(fragWorldPos - uCuttingPlanePos, uCuttingPlaneNormal);
        if (abs(distToPlane) < uCuttingPlaneThickness)
        {
            float t = 1.0 - abs(distToPlane) / uCuttingPlaneThickness;
            vec3 highlightColor = vec3(1.0, 1.0, 0.0);
            baseColor = mix(baseColor, highlightColor, t * 0.8);
        }
    }

    finalColor = vec4(baseColor, colDiffuse.a * fragColor.a);
}
";

        public bool Start()
        {
            return _viewportControl.Start();
        }

        public event Action OnReady;
        public event Action<Drawer, float> Render;

        /// <summary>
        /// One uploaded model per TriangleSoup instance; the same soup used as a preview and a DFN
        /// model shares one entry.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<TriangleSoup, Model> _models = new();
        readonly System.Collections.Generic.HashSet<PreviewBox> _previewBoxes = new();
        readonly System.Collections.Generic.List<(TriangleSoup soup, Color color)> _previewModels = new();
        

        public DipsViewport()
        {
            _viewportControl = new ViewportControl();
            _viewportControl.Ready += _onReady;
            _viewportControl.Render += _onViewportRender;
        }

        public void Invalidate()
        {
            // Marks the view stale and then asks the control for a redraw; _onViewportRender
            // clears the flag after the Render handlers run.
            _dirty = true;
            RequestRedraw();
        }

        private void _onReady()
        {
            var drawer = Drawer;
            // The shader must exist before OnReady subscribers start drawing, which is why it is
            // loaded before the event is raised.
            dfnLightingShader = Shader.LoadFromCode(drawer.GLOrNull, _dfnFaceLightingVert, _dfnFaceLightingFrag);
            dfnLightingCameraDirLoc = drawer.GetUniformLocation(dfnLightingShader.Id, "uCameraDir");

            OnReady?.Invoke();
        }

        private void _onViewportRender(Drawer drawer, float deltaTime)
        {
            Render?.Invoke(drawer, deltaTime);

            _dirty = false;
        }

        #region Delegate Methods

        public void Pause()
        {
            _viewportControl.Pause();
        }
        public void Resume()
        {
            _viewportControl.Resume();
        }
        public void RequestRedraw()
        {
            _viewportControl.RequestRedraw();
        }
        #endregion

        public int Width => _viewportControl.Width;
        public int Height => _viewportControl.Height;

        public void Dispose()
        {
            _viewportControl.Ready -= _onReady;
            _viewportControl.Render -= _onViewportRender;
            // Handlers are detached before disposal so the control cannot call back into this
            // instance.
            _viewportControl.Dispose();
        }

        #region Draw Box

        public void AddPreviewBox(PreviewBox previewBox) => _previewBoxes.Add(previewBox);
        public void RemovePreviewBox(PreviewBox previewBox) => _previewBoxes.Remove(previewBox);
        /// <summary>
        /// All registered boxes are drawn in the single color passed in.
        /// </summary>
        public void DrawPreviewBoxes(Drawer drawer, Color color)
        {
            foreach (var previewBox in _previewBoxes)
            {
                drawer.DrawAABB(previewBox.AABB, color);
            }
        }

        #endregion

        #region Draw Model

        public void ClearPreviewModels()
        {
            // Foreach preview
            foreach ((var soup, _) in _previewModels)
            {
                // Unloads each preview soup from the GPU cache, including one also drawn through
                // DrawDfnModel; that one is uploaded again on its next DrawDfnModel call.
                RemoveModel(soup);
            }

            _previewModels.Clear();
            Invalidate();
        }

        public void AddPreviewModel(TriangleSoup model, Color color)
        {
            _previewModels.Add((model, color));
            // If the drawer does not exist yet, the pair is still listed but nothing is uploaded,
            // and DrawPreviewModels draws nothing for it.
            AddModel(model);
            Invalidate();
        }

        public void DrawPreviewModels(Drawer drawer, Camera camera)
        {
            // The direction runs from target to camera and is computed once per call for all
            // previews.
            var camDir = (camera.Position - camera.Target).Normalized().AsF();

            // Foreach preview
            foreach (var (soup, color) in _previewModels)
            {
                drawer.SetUniformVector3(dfnLightingShader, dfnLightingCameraDirLoc, camDir);
                DrawModel(drawer, soup, Vector3.Zero, color, dfnLightingShader);
            }
        }

        /// <summary>
        /// Draws a realized DFN's fracture model lit as the previews are, uploading it on its first
        /// draw.
        /// </summary>
        public void DrawDfnModel(Drawer drawer, Camera camera, TriangleSoup soup, Color color)
        {
            // Reuses the cached model after the first call; AddModel returns early for a soup it
            // already holds.
            AddModel(soup);
            drawer.SetUniformVector3(dfnLightingShader, dfnLightingCameraDirLoc, (camera.Position - camera.Target).Normalized().AsF());
            DrawModel(drawer, soup, Vector3.Zero, color, dfnLightingShader);
        }

        public void AddModel(TriangleSoup triangleSoup)
        {
            var drawer = _viewportControl.Drawer;
            if (drawer == null)
                return;

            if (_models.ContainsKey(triangleSoup))
                return;

            // Upload happens once per soup instance; changes to a soup's points after upload are
            // not reflected unless it is removed and added again.
            var model = CreateModelFromTriangleSoup(triangleSoup);
            drawer.UploadModel(model);
            _models[triangleSoup] = model;
        }

        public bool IsModelUploaded(TriangleSoup soup)
        {
            return _models.ContainsKey(soup);
        }

        public void RemoveModel(TriangleSoup triangleSoup)
        {
            // Unknown soups are ignored. Without a drawer the entry is still dropped from the
            // cache but not unloaded.
            if (!_models.TryGetValue(triangleSoup, out var model))
                return;

            var drawer = _viewportControl.Drawer;
            if (drawer != null)
            {
                drawer.UnloadModel(model);
            }

            _models.Remove(triangleSoup);
        }

        public void DrawModel(Drawer drawer, TriangleSoup triangleSoup, Vector3 position, Color tint, Shader? shader)
        {
            // A soup that was never uploaded is skipped silently, with no error.
            if (_models.TryGetValue(triangleSoup, out var model))
            {
                drawer.DrawModel(model, position, tint, shader);
            }
        }

        private static Model CreateModelFromTriangleSoup(TriangleSoup soup)
        {
            // Convert points from double precision to float.
            var points = new System.Collections.Generic.List<Vector3>(soup.Points.Count);
            foreach (var point in soup.Points)
                points.Add(new Vector3((float)point.X, (float)point.Y, (float)point.Z));

            var modelBuilder = new ModelBuilder();
            modelBuilder.AddTriangles(soup.TriangleIndices, points);
            var model = modelBuilder.GenerateModel();
            return model;
        }

        #endregion
    }

}
