namespace Stereonet3D;

public enum QuadOrientation
{
    /// <summary>
    /// Each value names the axis the text's front faces.
    /// </summary>
    FacingPlusX,    // Normal: X+ is front (text faces positive X) - DEFAULT
    FacingPlusY,    // Right: Y+ is front (text faces positive Y)
    FacingPlusZ,    // Up: Z+ is front (text faces positive Z)
    FacingMinusX,   // Left: X- is front (text faces negative X)
    FacingMinusY,   // Down: Y- is front (text faces negative Y)
    FacingMinusZ,   // Down: Z- is front (text faces negative Z)
}
