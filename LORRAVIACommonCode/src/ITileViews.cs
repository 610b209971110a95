using System;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// Lays the open document views side by side; the view that hosts them sets the actions.
    /// </summary>
    public interface ITileViews
    {
        Action? TileVertically { get; set; }
        Action? TileHorizontally { get; set; }
    }
}
