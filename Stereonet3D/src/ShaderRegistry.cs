/*
 * Holds one shared Shader instance per rendering role, each built by InitializeShaders from files
 * in a Shaders folder under the application's base directory. Until InitializeShaders runs, every
 * property holds null despite the null-forgiving initializers, so it must be called before any
 * property is read. Several roles share a vertex or geometry source and differ only in the
 * fragment file. Calling InitializeShaders again replaces every instance with new ones that reuse
 * the same Ids.
 */
using System;
using System.IO;

namespace Stereonet3D;

public static class ShaderRegistry
{
    /// <summary>
    /// Each Guid is generated fresh per process, so these Ids differ between runs. Every shader
    /// still gets its own Id, even when two shaders share source files.
    /// </summary>
    private static readonly Guid PoleId = Guid.NewGuid();
    private static readonly Guid PlaneId = Guid.NewGuid();
    private static readonly Guid PolylineId = Guid.NewGuid();
    private static readonly Guid PoleVectorLinesId = Guid.NewGuid();
    private static readonly Guid ContourLevelId = Guid.NewGuid();
    private static readonly Guid SelectingPoleId = Guid.NewGuid();
    private static readonly Guid SelectingPlaneId = Guid.NewGuid();
    private static readonly Guid SelectingLineId = Guid.NewGuid();
    private static readonly Guid PositionColorId = Guid.NewGuid();

    public static Shader Pole { get; private set; } = null!;
    public static Shader Plane { get; private set; } = null!;
    public static Shader Polyline { get; private set; } = null!;
    public static Shader PoleVectorLines { get; private set; } = null!;
    public static Shader SelectingPole { get; private set; } = null!;
    public static Shader SelectingPlane { get; private set; } = null!;
    public static Shader SelectingLine { get; private set; } = null!;
    public static Shader ContourLevel { get; private set; } = null!;
    public static Shader PositionColor { get; private set; } = null!;

    private static readonly Guid TexturedQuadId = Guid.NewGuid();
    public static Shader TexturedQuad { get; private set; } = null!;


    public static void InitializeShaders()
    {
        // Paths are resolved against the executable's directory, not the current working
        // directory, so the Shaders folder must sit beside the binaries.
        string shaderDir = AppContext.BaseDirectory;

        Pole = new Shader(PoleId,
            Path.Combine(shaderDir, "Shaders", "shaderPole.vert"),
            Path.Combine(shaderDir, "Shaders", "shaderPole.frag"));

        // The third path is a geometry stage. PoleVectorLines and SelectingPlane use the same
        // vertex source with their own geometry or fragment files.
        Plane = new Shader(PlaneId,
            Path.Combine(shaderDir, "Shaders", "shaderGeometryInput.vert"),
            Path.Combine(shaderDir, "Shaders", "color.frag"),
            Path.Combine(shaderDir, "Shaders", "shaderPlane.geom"));

        Polyline = new Shader(PolylineId,
            Path.Combine(shaderDir, "Shaders", "shaderPolyline.vert"),
            Path.Combine(shaderDir, "Shaders", "color.frag"));

        PoleVectorLines = new Shader(PoleVectorLinesId,
            Path.Combine(shaderDir, "Shaders", "shaderGeometryInput.vert"),
            Path.Combine(shaderDir, "Shaders", "color.frag"),
            Path.Combine(shaderDir, "Shaders", "shaderPoleVectorLines.geom"));

        ContourLevel = new Shader(ContourLevelId,
            Path.Combine(shaderDir, "Shaders", "contourLevel.vert"),
            Path.Combine(shaderDir, "Shaders", "contourLevel.frag"));

        // Uses the same vertex source as Pole, so both need the same vertex inputs; only the
        // fragment stage differs.
        SelectingPole = new Shader(SelectingPoleId,
            Path.Combine(shaderDir, "Shaders", "shaderPole.vert"),
            Path.Combine(shaderDir, "Shaders", "selectingPole.frag"));

        SelectingPlane = new Shader(SelectingPlaneId,
            Path.Combine(shaderDir, "Shaders", "shaderGeometryInput.vert"),
            Path.Combine(shaderDir, "Shaders", "selectingColor.frag"),
            Path.Combine(shaderDir, "Shaders", "shaderPlane.geom"));

        // Pairs the polyline vertex stage with the selecting fragment, as SelectingPlane does for
        // the plane pipeline.
        SelectingLine = new Shader(SelectingLineId,
            Path.Combine(shaderDir, "Shaders", "shaderPolyline.vert"),
            Path.Combine(shaderDir, "Shaders", "selectingColor.frag"));


        PositionColor = new Shader(PositionColorId,
            Path.Combine(shaderDir, "Shaders", "positionColor.vert"),
            Path.Combine(shaderDir, "Shaders", "color.frag"));

        TexturedQuad = new Shader(TexturedQuadId,
            Path.Combine(shaderDir, "Shaders", "texturedQuad.vert"),
            Path.Combine(shaderDir, "Shaders", "texturedQuad.frag"));
    }
}
