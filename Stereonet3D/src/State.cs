/*
 * View interaction modes: none, rotate, zoom or pan.
 */
namespace Stereonet3D;

enum State
{
    NONE,
    ROTATE,
    ZOOM,
    PAN
}
