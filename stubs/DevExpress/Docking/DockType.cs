// Stands in for DevExpress.Xpf.Layout.Core's DockType: where an item is docked against a target.
namespace DevExpress.Xpf.Layout.Core
{
    public enum DockType
    {
        /// <summary>Not docked.</summary>
        None,
        Left,
        Top,
        Right,
        Bottom,
        /// <summary>Into the target itself: a panel docked into a document group becomes one of its tabs.</summary>
        Fill
    }
}
