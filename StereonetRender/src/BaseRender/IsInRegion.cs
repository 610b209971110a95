/*
 * Small data holders for selection: PointRegion is the region type passed to collection-view hit
 * tests, IsInRegionEnabledMode wraps a fixed selection mode, and SelectionContext carries an
 * additive flag.
 */
namespace StereonetRender.BaseRender
{
    public class PointRegion
    {
        public int X;
        public int Y;
        public int PointSize;
    }

    public class IsInRegionEnabledMode
    {
        public IsInRegionEnabledMode(SelectionMode mode)
        {
            Mode = mode;
        }

        public enum SelectionMode
        {
            None,
            Point,
            Box
        }

        public SelectionMode Mode { get; }
    }

    public class SelectionContext
    {
        public bool IsAdditive { get; }

        public SelectionContext(bool isAdditive)
        {
            IsAdditive = isAdditive;
        }
    }
}
