using System.Numerics;

namespace LDViewport;

#region Drawer Structs

/// <summary>
/// Mode of drawing mouse-driven boxes.
/// </summary>
public enum ViewportMode
{
    /// <summary>
    /// Mouse cursor handling is normal.
    /// </summary>
    Idle,

    /// <summary>
    /// A box is being drawn.
    /// </summary>
    BoxSelect
}

/// <summary>
/// Rectangle.
/// </summary>
public struct Rectangle
{
    /// <summary>
    /// Minimum X coordinate.
    /// </summary>
    public float X;

    /// <summary>
    /// Minimum Y coordinate.
    /// </summary>
    public float Y;

    /// <summary>
    /// Width.
    /// </summary>
    public float Width;

    /// <summary>
    /// Height.
    /// </summary>
    public float Height;
}

/// <summary>
/// Vector with 4 floats.
/// </summary>
public struct Vector4
{
    /// <summary>
    /// X component.
    /// </summary>
    public float X;

    /// <summary>
    /// Y component.
    /// </summary>
    public float Y;

    /// <summary>
    /// Z component.
    /// </summary>
    public float Z;

    /// <summary>
    /// W component.
    /// </summary>
    public float W;
}

/// <summary>
/// Bitmap font glyph metadata.
/// </summary>
public struct GlyphInfo
{
    /// <summary>
    /// Unicode codepoint.
    /// </summary>
    public int Value;

    /// <summary>
    /// X offset from pen position.
    /// </summary>
    public int OffsetX;

    /// <summary>
    /// Y offset from pen position.
    /// </summary>
    public int OffsetY;

    /// <summary>
    /// Horizontal advance to next glyph.
    /// </summary>
    public int AdvanceX;
}

/// <summary>
/// Mouse input buttons.
/// </summary>
public enum MouseButton
{
    None = 0,
    /// <summary>
    /// Bit values let several held buttons coexist. For example, Left and Middle held together give
    /// 5.
    /// </summary>
    Left = 1 << 0,
    Right = 1 << 1,
    Middle = 1 << 2
}

/// <summary>
/// Input state wrapper.
/// </summary>
public struct Input
{
    /// <summary>
    /// In device pixels, measured from the viewport's top-left corner.
    /// </summary>
    public Vector2 MousePosition;
    public MouseButton MouseButtonsDown;
    /// <summary>
    /// Wheel notches from the last wheel event. Positive means the wheel was rotated away from the
    /// user. The control resets it to 0 after each frame.
    /// </summary>
    public float ScrollDelta;
    public bool IsAnyItemActive;
}

#endregion
