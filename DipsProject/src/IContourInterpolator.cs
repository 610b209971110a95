using System.Drawing;

namespace DipsProject
{
    /// <summary>
    /// Gives the colour of a contour value, as <see cref="ContourInterpolatorFactory"/> builds it
    /// from a project's contour options.
    /// </summary>
    public interface IContourInterpolator
    {
        Color GetColor(double val);
    }
}
