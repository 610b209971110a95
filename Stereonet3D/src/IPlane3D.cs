/*
 * Per-plane trend, plunge, visibility, highlight and selection state, with a WPF media color.
 */
using System.Windows.Media;

namespace Stereonet3D;

public interface IPlane3D
{
    float Trend { get; set; }
    float Plunge { get; set; }
    bool Visible { get; set; }
    bool Highlighted { get; set; }
    bool Selected { get; set; }
    Color Color { get; set; }
}
