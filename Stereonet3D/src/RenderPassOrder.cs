/*
 * Integer pass keys; Contours takes a value between Default and Selecting.
 */
namespace Stereonet3D;

public static class RenderPassOrder
{
    public const int Default = 0;
    public const int Contours = 5;
    public const int Selecting = 10;
}
