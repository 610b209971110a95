/*
 * Plain data types for GPU textures, render targets, CPU-side images and rays, plus enums picking
 * the camera projection and how shapes or GL primitives are drawn.
 */
using System.Numerics;

namespace LDViewport;

public struct Texture
{
    public uint Id;
    public int Width;
    public int Height;
}

public struct RenderTexture
{
    public uint Id;
    public Texture Texture;
    public Texture Depth;
}

public struct Image
{
    public byte[] Data;
    public int Width;
    public int Height;
    public int Format; // 3 = RGB, 4 = RGBA
}

/// <summary>
/// Position is the ray origin; nothing here normalizes Direction.
/// </summary>
public struct Ray
{
    public Vector3 Position;
    public Vector3 Direction;
}

public enum Projection
{
    Perspective = 0,
    Orthographic = 1
}

public enum DrawMode
{
    Filled,
    Outline,
    // Primitive kinds for RLGL2.rlBegin, with the GL primitive numbers it takes.
    Lines = 0x0001,
    Triangles = 0x0004,
    Quads = 0x0007
}
