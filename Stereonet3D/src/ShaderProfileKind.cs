/*
 * Separates the display rendering profile from the selection profile.
 */
namespace Stereonet3D;

public enum ShaderProfileKind
{
    Display,
    Selecting
}
