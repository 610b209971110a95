/*
 * Builds ShaderRenderingProfile values for the different primitive kinds. Each pairs a
 * VertexAttributeDescriptor array (shader input name, component count, GL type, source struct type
 * and byte offset) with a primitive type and optional setup and cleanup delegates run around the
 * draw. GetOrCreateVao matches each descriptor's struct type against an entity's buffer map, so
 * positions and per-vertex attributes may live in separate VBOs. The contour profiles call a state
 * getter inside their setup delegate, so texture ids and values are read at draw time rather than
 * fixed when the profile is built.
 */
using OpenTK.Graphics.OpenGL;
using System;

namespace Stereonet3D;

public static class ShaderRenderingProfileHelper
{
    //--------------------------------------------------------
    // ATTRIBUTE NAMES (consistent with shaders)
    //--------------------------------------------------------
    public const string ATTR_POSITION = "aPosition";
    /// <summary>
    /// These strings must equal the vertex input names declared in the shaders. GetOrCreateVao
    /// looks them up and silently skips any name a program lacks.
    /// </summary>
    public const string ATTR_COLOR = "aColor";
    public const string ATTR_OTHER_DATA = "aOtherData";
    public const string ATTR_SELECTING_ID = "aSelectingId";
    public const string ATTR_TEX_COORD = "aTexCoord";

    //--------------------------------------------------------
    // UNIFORM NAMES (some are shared, some are shader-specific)
    //--------------------------------------------------------
    public const string UNIFORM_TEXT_TEXTURE = "textTexture";

    //--------------------------------------------------------
    // BIT MASKS FOR aOtherData
    //--------------------------------------------------------
    public const uint LOW_FLAGS_MASK = 0xFF;
    /// <summary>
    /// Split a packed uint into low 8 flag bits and upper 24 ID bits. For 0x00001203,
    /// LOW_FLAGS_MASK gives 0x03 and SELECTING_ID_MASK gives 0x00001200; shifting that right by 8
    /// gives 0x12, which SELECTING_ID_24BIT_MASK keeps intact.
    /// </summary>
    public const uint SELECTING_ID_MASK = 0xFFFFFF00;
    public const uint SELECTING_ID_24BIT_MASK = 0xFF_FF_FF;

    //--------------------------------------------------------
    // DEFAULT LINE/POINT WIDTHS
    //--------------------------------------------------------
    public const float POINT_SIZE = 6.0f;
    /// <summary>
    /// Sizes in pixels passed to GL.PointSize and GL.LineWidth. Polyline cleanup restores width 1.
    /// Point profiles have no cleanup, so the point size they set stays in GL state for later
    /// draws.
    /// </summary>
    public const float LINE_WIDTH = 6.0f;
    public const float DEFAULT_POINT_LINE_WIDTH = 1.0f;

    //--------------------------------------------------------
    // FACTORY METHODS
    //--------------------------------------------------------

    /// <summary>
    ///     Generic Display profile for POINTS.
    ///     By default, uses GL.PointSize(pointSize) in preRender and no postRender cleanup.
    ///     Positions at offset 0 of the position struct, colors at offset 0 and aOtherData at 12 of the attribute struct.
    ///     This can be tweaked if your struct is different.
    /// </summary>
    public static ShaderRenderingProfile CreatePointDisplayProfile<TPositionStruct, TAttributeStruct>(
        ShaderProfileKind profileKind = ShaderProfileKind.Display,
        int positionOffset = 0,
        int colorOffset = 0,
        int otherDataOffset = 12,
        float pointSize = POINT_SIZE)
    {
        // Position is 2 floats from the position struct. Color (3 floats) and otherData (1 uint)
        // both come from the attribute struct. With the defaults, color fills bytes 0–11 and
        // otherData bytes 12–15; the stride comes from the entity's buffer map, not from here.
        var attributes = new[]
        {
            new VertexAttributeDescriptor(ATTR_POSITION, 2, VertexAttribPointerType.Float, typeof(TPositionStruct),
                positionOffset),
            new VertexAttributeDescriptor(ATTR_COLOR, 3, VertexAttribPointerType.Float, typeof(TAttributeStruct),
                colorOffset),
            new VertexAttributeDescriptor(ATTR_OTHER_DATA, 1, VertexAttribPointerType.UnsignedInt,
                typeof(TAttributeStruct), otherDataOffset, required: false)
        };

        return new ShaderRenderingProfile(
            profileKind,
            attributes,
            PrimitiveType.Points,
            preRenderSetup: _ => { GL.PointSize(pointSize); },
            postRenderCleanup: null
        );
    }

    /// <summary>
    ///     Generic Selecting profile for POINTS with only [position + aOtherData].
    /// </summary>
    public static ShaderRenderingProfile CreatePointSelectingProfile<TPositionStruct, TAttributeStruct>(
        ShaderProfileKind profileKind = ShaderProfileKind.Selecting,
        int positionOffset = 0,
        int otherDataOffset = 12,
        float pointSize = POINT_SIZE)
    {
        // Omits color and keeps otherData, which carries the flag and ID bits the selecting
        // shaders read.
        var attributes = new[]
        {
            new VertexAttributeDescriptor(ATTR_POSITION, 2, VertexAttribPointerType.Float, typeof(TPositionStruct),
                positionOffset),
            new VertexAttributeDescriptor(ATTR_OTHER_DATA, 1, VertexAttribPointerType.UnsignedInt,
                typeof(TAttributeStruct), otherDataOffset, required: false)
        };

        return new ShaderRenderingProfile(
            profileKind,
            attributes,
            PrimitiveType.Points,
            preRenderSetup: _ => { GL.PointSize(pointSize); },
            postRenderCleanup: null
        );
    }

    /// <summary>
    ///     Generic Display profile for POLYLINES (LineStrip) with typical [pos, color, otherData].
    ///     By default, sets GL.LineWidth(lineWidth) in preRender, 1.0f in postRender.
    /// </summary>
    public static ShaderRenderingProfile CreatePolylineDisplayProfile<TPositionStruct, TAttributeStruct>(
        ShaderProfileKind profileKind = ShaderProfileKind.Display,
        int positionOffset = 0,
        int colorOffset = 0,
        int otherDataOffset = 12,
        float lineWidth = LINE_WIDTH)
    {
        // LineStrip joins consecutive vertices, so one Render call draws a single connected line
        // through all VertexCount vertices.
        var attributes = new[]
        {
            new VertexAttributeDescriptor(ATTR_POSITION, 2, VertexAttribPointerType.Float, typeof(TPositionStruct),
                positionOffset),
            new VertexAttributeDescriptor(ATTR_COLOR, 3, VertexAttribPointerType.Float, typeof(TAttributeStruct),
                colorOffset),
            new VertexAttributeDescriptor(ATTR_OTHER_DATA, 1, VertexAttribPointerType.UnsignedInt,
                typeof(TAttributeStruct), otherDataOffset, required: false)
        };

        // Setup sets the captured width, and cleanup returns it to 1 so later line draws are not
        // affected.
        return new ShaderRenderingProfile(
            profileKind,
            attributes,
            PrimitiveType.LineStrip,
            preRenderSetup: _ => { GL.LineWidth(lineWidth); },
            postRenderCleanup: _ => { GL.LineWidth(DEFAULT_POINT_LINE_WIDTH); }
        );
    }

    /// <summary>
    ///     Generic Selecting profile for POLYLINES with [position + aOtherData].
    ///     By default, sets GL.LineWidth(lineWidth) in preRender, 1.0f in postRender.
    /// </summary>
    public static ShaderRenderingProfile CreatePolylineSelectingProfile<TPositionStruct, TAttributeStruct>(
        ShaderProfileKind profileKind = ShaderProfileKind.Selecting,
        int positionOffset = 0,
        int otherDataOffset = 12,
        float lineWidth = LINE_WIDTH)
    {
        // Same layout as the polyline display profile minus color, with the same width set and
        // restored around the draw.
        var attributes = new[]
        {
            new VertexAttributeDescriptor(ATTR_POSITION, 2, VertexAttribPointerType.Float, typeof(TPositionStruct),
                positionOffset),
            new VertexAttributeDescriptor(ATTR_OTHER_DATA, 1, VertexAttribPointerType.UnsignedInt,
                typeof(TAttributeStruct), otherDataOffset, required: false)
        };

        return new ShaderRenderingProfile(
            profileKind,
            attributes,
            PrimitiveType.LineStrip,
            preRenderSetup: _ => { GL.LineWidth(lineWidth); },
            postRenderCleanup: _ => { GL.LineWidth(DEFAULT_POINT_LINE_WIDTH); }
        );
    }

    /// <summary>
    ///     Generic Display profile for a geometry-shader-based plane.
    ///     Positions are 2D (x,y). Colors are 3D. Then otherData is a uint for color/selection logic.
    ///     Each plane is sent as a point and expanded by the geometry shader.
    /// </summary>
    public static ShaderRenderingProfile CreatePlaneGeometryDisplayProfile<TPositionStruct>(
        ShaderProfileKind profileKind = ShaderProfileKind.Display,
        int positionOffset = 0,
        int otherDataOffset = 12)
    {
        // The descriptors name PlaneFactory.PlaneTPsPacked and PlaneAttributesPacked as source
        // types, with color at offset 0, so the entity's GetBufferInfo must key its buffers by
        // those two types.
        var attributes = new[]
        {
            new VertexAttributeDescriptor(ATTR_POSITION, 2, VertexAttribPointerType.Float,
                typeof(PlaneFactory.PlaneTPsPacked), positionOffset),
            new VertexAttributeDescriptor(ATTR_COLOR, 3, VertexAttribPointerType.Float,
                typeof(PlaneFactory.PlaneAttributesPacked), 0),
            new VertexAttributeDescriptor(ATTR_OTHER_DATA, 1, VertexAttribPointerType.UnsignedInt,
                typeof(PlaneFactory.PlaneAttributesPacked), otherDataOffset, required: false)
        };

        // Drawn as points with no setup. Each vertex is one plane, which the geometry stage of the
        // plane shaders expands, so no point size is set here.
        return new ShaderRenderingProfile(
            profileKind,
            attributes,
            PrimitiveType.Points,
            preRenderSetup: null,
            postRenderCleanup: null
        );
    }

    /// <summary>
    ///     Generic Selecting profile for geometry-based planes: [pos, aOtherData].
    ///     We skip color or normal since we only need IDs in fragment shader.
    /// </summary>
    public static ShaderRenderingProfile CreatePlaneGeometrySelectingProfile<TPositionStruct, TAttributeStruct>(
        ShaderProfileKind profileKind = ShaderProfileKind.Selecting,
        int positionOffset = 0,
        int otherDataOffset = 12)
    {
        // This one reads from the caller's TPositionStruct and TAttributeStruct, which must match
        // the buffer types the entity reports.
        var attributes = new[]
        {
            new VertexAttributeDescriptor(ATTR_POSITION, 2, VertexAttribPointerType.Float,
                typeof(TPositionStruct), positionOffset),
            new VertexAttributeDescriptor(ATTR_OTHER_DATA, 1, VertexAttribPointerType.UnsignedInt,
                typeof(TAttributeStruct), otherDataOffset,
                required: false)
        };

        return new ShaderRenderingProfile(
            profileKind,
            attributes,
            PrimitiveType.Points,
            preRenderSetup: null,
            postRenderCleanup: null
        );
    }

    /// <summary>
    ///     Generic Display profile for triangles with pos + color.
    /// </summary>
    public static ShaderRenderingProfile CreateTriangleDisplayProfile<TPositionStruct, TAttributeStruct>(
        ShaderProfileKind profileKind = ShaderProfileKind.Display,
        int positionOffset = 0,
        int colorOffset = 0, Action<Shader> preRenderSetup = null, Action<Shader> postRenderCleanup = null)
    {
        // Triangles consumes vertices in threes, so VertexCount should be a multiple of 3; GL
        // ignores leftover vertices.
        var attributes = new[]
        {
            new VertexAttributeDescriptor(ATTR_POSITION, 2, VertexAttribPointerType.Float, typeof(TPositionStruct),
                positionOffset),
            new VertexAttributeDescriptor(ATTR_COLOR, 3, VertexAttribPointerType.Float, typeof(TAttributeStruct),
                colorOffset)
        };

        // Null delegates are allowed because Render calls them with null-conditional invocation.
        return new ShaderRenderingProfile(
            profileKind,
            attributes,
            PrimitiveType.Triangles,
            preRenderSetup: preRenderSetup,
            postRenderCleanup: postRenderCleanup
        );
    }

    /// <summary>
    /// Generic Display profile for triangles with pos only (no color).
    /// Used by contour level rendering which uses fixed color texture.
    /// </summary>
    public static ShaderRenderingProfile CreatePositionOnlyTriangleDisplayProfile<TPositionStruct>(
        ShaderProfileKind profileKind = ShaderProfileKind.Display,
        int positionOffset = 0,
        Action<Shader> preRenderSetup = null,
        Action<Shader> postRenderCleanup = null)
    {
        // Position only, so the shader gets its color elsewhere; the contour level profile below
        // builds on this.
        var attributes = new[]
        {
            new VertexAttributeDescriptor(ATTR_POSITION, 2, VertexAttribPointerType.Float, typeof(TPositionStruct),
                positionOffset)
        };

        return new ShaderRenderingProfile(
            profileKind,
            attributes,
            PrimitiveType.Triangles,
            preRenderSetup: preRenderSetup,
            postRenderCleanup: postRenderCleanup
        );
    }

    /// <summary>
    /// Uniform names for the contour level shader, used only by CreateContourLevelDisplayProfile.
    /// </summary>
    public static class ContourLevelUniforms
    {
        public const string U_COLOR_TEX = "uColorTex";
        public const string U_GLOBAL_ALPHA = "uGlobalAlpha";
    }

    /// <summary>
    /// Creates a display profile for contour level rendering using color texture.
    /// </summary>
    public static ShaderRenderingProfile CreateContourLevelDisplayProfile<TPositionStruct>(
        Func<(int colorTexId, float alpha)> getState,
        int positionOffset = 0)
    {
        return CreatePositionOnlyTriangleDisplayProfile<TPositionStruct>(
            profileKind: ShaderProfileKind.Display,
            positionOffset: positionOffset,
            preRenderSetup: shader =>
            {
                // Called once per draw, so a changed texture id or alpha takes effect on the next
                // Render without rebuilding the profile.
                var state = getState();

                // Enable blending for transparency
                GL.Enable(EnableCap.Blend);
                // Standard alpha blending: output = src × a + dst × (1 − a), so alpha 0.25 keeps
                // 75% of what was already drawn.
                GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);

                // Bind color texture
                GL.ActiveTexture(TextureUnit.Texture0);
                GL.BindTexture(TextureTarget.Texture2D, state.colorTexId);
                // The sampler uniform holds the unit index, 0, matching the unit made active just
                // above.
                shader.SetInt(ContourLevelUniforms.U_COLOR_TEX, 0);

                // Set alpha
                shader.SetFloat(ContourLevelUniforms.U_GLOBAL_ALPHA, state.alpha);
            },
            postRenderCleanup: shader =>
            {
                // Leaves depth writes enabled after the draw, whatever their state before it.
                GL.DepthMask(true);

                // Restore GL state
                GL.Disable(EnableCap.Blend);

                // Unbind texture
                GL.ActiveTexture(TextureUnit.Texture0);
                // Unbinds the texture from unit 0 and leaves unit 0 active, so later binds that do
                // not select a unit land there.
                GL.BindTexture(TextureTarget.Texture2D, 0);

                GL.ActiveTexture(TextureUnit.Texture0);
            }
        );
    }

    /// <summary>
    /// Helper struct for contour uniform state
    /// </summary>
    public struct ContourUniformState
    {
        /// <summary>
        /// Snapshot the contour fill setup reads each draw. The five texture ids are GL names bound
        /// to units 0–4, the last three only when RenderMode is 3 or 4. Intervals below 1 are sent
        /// as 1, and TrendStartRadians sets both ends of the trend range.
        /// </summary>
        public int FieldTextureId;
        public int RampTextureId;
        public int PolyPointsTexId;
        public int LoopInfoTexId;
        public int LoopBBoxTexId;
        public int NumLoops;
        public float Alpha;
        public float TrendStartRadians;
        public float MinValue;
        public float MaxValue;
        public int Intervals;
        public int RenderMode;
        public float LineHalfWidth;
    }

    /// <summary>
    /// Helper class for contour uniform names
    /// </summary>
    public static class ContourUniforms
    {
        /// <summary>
        /// The polygon texture uniforms and uNumLoops are not listed here;
        /// CreateContourFillDisplayProfile passes them as literal strings.
        /// </summary>
        public const string U_ALPHA = "uAlpha";
        public const string U_FIELD_TEX = "uFieldTex";
        public const string U_RAMP_TEX = "uRampTex";
        public const string U_TREND_MIN = "uTrendMin";
        public const string U_TREND_MAX = "uTrendMax";
        public const string U_PLUNGE_MIN = "uPlungeMin";
        public const string U_PLUNGE_MAX = "uPlungeMax";
        public const string U_MIN_VALUE = "uMinValue";
        public const string U_MAX_VALUE = "uMaxValue";
        public const string U_INTERVALS = "uIntervals";
        public const string U_RENDER_MODE = "uRenderMode";
        public const string U_LINE_HALF_WIDTH = "uLineHalfWidth";
    }

    /// <summary>
    /// Creates a blended display profile with configurable setup/cleanup.
    /// </summary>
    public static ShaderRenderingProfile CreateBlendedTriangleDisplayProfile<TPositionStruct, TAttributeStruct>(
        Action<Shader> preRenderSetup,
        Action<Shader> postRenderCleanup,
        int positionOffset = 0,
        int colorOffset = 0)
    {
        // Blending is left entirely to the supplied delegates; this wrapper only forces the
        // Display kind.
        return CreateTriangleDisplayProfile<TPositionStruct, TAttributeStruct>(
            profileKind: ShaderProfileKind.Display,
            positionOffset: positionOffset,
            colorOffset: colorOffset,
            preRenderSetup: preRenderSetup,
            postRenderCleanup: postRenderCleanup);
    }

    /// <summary>
    ///     Generic Selecting profile for triangles with pos + aOtherData.
    /// </summary>
    public static ShaderRenderingProfile CreateTriangleSelectingProfile<TPositionStruct, TAttributeStruct>(
        ShaderProfileKind profileKind = ShaderProfileKind.Selecting,
        int positionOffset = 0,
        int otherDataOffset = 12)              // default: byte-offset 12 matches Display profile
    {
        // The default offset 12 matches the display profiles, so one attribute buffer serves both
        // display and selecting draws.
        var attributes = new[]
        {
            new VertexAttributeDescriptor(
                ATTR_POSITION, 2, VertexAttribPointerType.Float,
                typeof(TPositionStruct), positionOffset),

            new VertexAttributeDescriptor(
                ATTR_OTHER_DATA, 1, VertexAttribPointerType.UnsignedInt,
                typeof(TAttributeStruct), otherDataOffset,
                required: false)
        };

        return new ShaderRenderingProfile(
            profileKind,
            attributes,
            PrimitiveType.Triangles,
            preRenderSetup: null,
            postRenderCleanup: null);
    }

    /// <summary>
    /// Creates a display profile for the contour fill shader.
    /// The setup action is a delegate to get GL texture IDs at render time.
    /// </summary>
    public static ShaderRenderingProfile CreateContourFillDisplayProfile<TPositionStruct, TAttributeStruct>(
        Func<ContourUniformState> getState,
        int positionOffset = 0,
        int colorOffset = 0)
    {
        // The descriptors just need to provide offsets. Types and components don't change.
        var attributes = new[]
        {
            new VertexAttributeDescriptor(ATTR_POSITION, 2, VertexAttribPointerType.Float, typeof(TPositionStruct),
                positionOffset),
            new VertexAttributeDescriptor(ATTR_COLOR, 3, VertexAttribPointerType.Float, typeof(TAttributeStruct),
                colorOffset),
        };

        // Cleanup only disables blending. The textures bound to units 0–4 stay bound, and Texture1
        // or Texture4 remains the active unit after the draw.
        return new ShaderRenderingProfile(
            ShaderProfileKind.Display,
            attributes,
            PrimitiveType.Triangles,
            preRenderSetup: shader =>
            {
                // Get the latest state at render time.
                var state = getState();

                // Set up GL state
                GL.Enable(EnableCap.Blend);
                // The same src-alpha blending as the contour level profile, with the per-draw
                // alpha sent to uAlpha.
                GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);

                // Set alpha uniform
                shader.SetFloat(ContourUniforms.U_ALPHA, state.Alpha);

                // Bind field texture to unit 0
                GL.ActiveTexture(TextureUnit.Texture0);
                GL.BindTexture(TextureTarget.Texture2D, state.FieldTextureId);
                shader.SetInt(ContourUniforms.U_FIELD_TEX, 0);

                // Bind ramp texture to unit 1
                GL.ActiveTexture(TextureUnit.Texture1);
                // The ramp is a 1D texture on unit 1, while the field texture is 2D on unit 0; the
                // shader's sampler types must match.
                GL.BindTexture(TextureTarget.Texture1D, state.RampTextureId);
                shader.SetInt(ContourUniforms.U_RAMP_TEX, 1);

                // Only modes 3 and 4 bind the polygon textures and loop count; in other modes
                // units 2–4 keep whatever was bound before.
                if (state.RenderMode == 3 || state.RenderMode == 4)
                {

                    // Bind polygon textures to units 2, 3, 4
                    GL.ActiveTexture(TextureUnit.Texture2);
                    GL.BindTexture(TextureTarget.Texture2D, state.PolyPointsTexId);
                    shader.SetInt("uPolyPointsTex", 2);

                    GL.ActiveTexture(TextureUnit.Texture3);
                    GL.BindTexture(TextureTarget.Texture2D, state.LoopInfoTexId);
                    shader.SetInt("uLoopInfoTex", 3);

                    GL.ActiveTexture(TextureUnit.Texture4);
                    GL.BindTexture(TextureTarget.Texture2D, state.LoopBBoxTexId);
                    shader.SetInt("uLoopBBoxTex", 4);
                    shader.SetInt("uNumLoops", state.NumLoops);
                }

                // Set uniforms using the state object
                shader.SetFloat(ContourUniforms.U_TREND_MIN, state.TrendStartRadians);
                // The trend range always spans a full circle from its start. For a start of 0.5,
                // the maximum is 0.5 + 6.2832 ≈ 6.7832.
                shader.SetFloat(ContourUniforms.U_TREND_MAX, (float)(state.TrendStartRadians + 2.0 * Math.PI));
                shader.SetFloat(ContourUniforms.U_PLUNGE_MIN, 0.0f);
                // Plunge runs from 0 to π/2 ≈ 1.5708 radians, a quarter turn.
                shader.SetFloat(ContourUniforms.U_PLUNGE_MAX, (float)(Math.PI / 2.0));
                shader.SetFloat(ContourUniforms.U_MIN_VALUE, state.MinValue);
                shader.SetFloat(ContourUniforms.U_MAX_VALUE, state.MaxValue);
                // Clamped so 0 or negative interval counts reach the shader as 1.
                shader.SetInt(ContourUniforms.U_INTERVALS, Math.Max(1, state.Intervals));
                shader.SetInt(ContourUniforms.U_RENDER_MODE, state.RenderMode);
                shader.SetFloat(ContourUniforms.U_LINE_HALF_WIDTH, state.LineHalfWidth);
            },
            postRenderCleanup: shader => { GL.Disable(EnableCap.Blend); });
    }

    /// <summary>
    /// Creates a display profile for 3D arrow rendering with position + color.
    /// </summary>
    public static ShaderRenderingProfile CreateArrow3DDisplayProfile<TVertexStruct>(
        int positionOffset = 0,
        int colorOffset = 12)
    {
        // Position (3 floats) and color (3 floats) come from the same vertex struct, so one
        // interleaved buffer supplies both. With the defaults, xyz fills bytes 0–11 and rgb bytes
        // 12–23.
        var attributes = new[]
        {
            new VertexAttributeDescriptor(ATTR_POSITION, 3, VertexAttribPointerType.Float, typeof(TVertexStruct),
                positionOffset),
            new VertexAttributeDescriptor(ATTR_COLOR, 3, VertexAttribPointerType.Float, typeof(TVertexStruct),
                colorOffset)
        };

        return new ShaderRenderingProfile(
            ShaderProfileKind.Display,
            attributes,
            PrimitiveType.Triangles,
            preRenderSetup: null,
            postRenderCleanup: null
        );
    }

    /// <summary>
    /// Creates a display profile for textured quad rendering with position + texcoord.
    /// </summary>
    public static ShaderRenderingProfile CreateTexturedQuadDisplayProfile<TVertexStruct>(
        int textureId,
        int positionOffset = 0,
        int texCoordOffset = 12)
    {
        // Position is 3 floats at the position offset and texture coordinate is 2 floats, by
        // default at byte 12, both from one interleaved vertex struct.
        var attributes = new[]
        {
            new VertexAttributeDescriptor(ATTR_POSITION, 3, VertexAttribPointerType.Float, typeof(TVertexStruct),
                positionOffset),
            new VertexAttributeDescriptor(ATTR_TEX_COORD, 2, VertexAttribPointerType.Float, typeof(TVertexStruct),
                texCoordOffset)
        };

        // textureId is captured when the profile is built, so drawing with a different texture
        // needs a new profile.
        return new ShaderRenderingProfile(
            ShaderProfileKind.Display,
            attributes,
            PrimitiveType.Triangles,
            preRenderSetup: shader =>
            {
                GL.Enable(EnableCap.Blend);
                GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
                GL.ActiveTexture(TextureUnit.Texture0);
                GL.BindTexture(TextureTarget.Texture2D, textureId);
                // The uniform name textTexture must match the sampler in the textured quad
                // fragment shader; its value is the unit index 0.
                shader.SetInt(UNIFORM_TEXT_TEXTURE, 0);
            },
            postRenderCleanup: shader =>
            {
                // Unbinds from the active unit, which setup left as unit 0.
                GL.Disable(EnableCap.Blend);
                GL.BindTexture(TextureTarget.Texture2D, 0);
            }
        );
    }
}
