namespace DipsStereonet.SpatialIndex;

/// <summary>
/// A uniform grid-based spatial index for fast nearest-neighbor and radius queries.
///
/// Grid-based spatial indexing is a technique that divides space into uniform cells and uses
/// that structure to quickly find nearby objects. The general approach:
///
/// 1. Coarse Partitioning: Overlay a uniform grid on the coordinate space (like
///    graph paper superimposed on your data)
/// 2. Bin Items to Cells: Each point gets assigned to the cell
///    containing its coordinates, stored in a lookup structure
/// 3. Localized Search: To find nearby items, only check the cell where the query
///    point lives plus adjacent cells, rather than scanning all items
/// 4. Ring Expansion (optional): If nearby cells are empty, expand the search
///    radius by checking progressively outer rings of cells
///
/// The key insight is that spatial locality is preserved - points that are close together
/// in space are likely to hash to nearby or identical cells, making the search O(1) expected
/// time instead of O(n). It trades memory overhead for dramatic speedup on spatial queries,
/// which is why it's ubiquitous in computer graphics, game engines, and data visualization.
///
/// Allows insertion and querying with support for radius-based queries and nearest-neighbor searches.
/// </summary>
/// <typeparam name="T">Type of items stored in the grid</typeparam>
public class SpatialHashGrid<T>
{
    private readonly float _cellSize;
    private readonly Dictionary<(int, int), List<SpatialItem>> _grid;
    private int _itemCount;

    /// <summary>
    /// Creates a new spatial hash grid.
    /// </summary>
    /// <param name="cellSize">Size of each grid cell. Should be roughly equal to expected query radius.</param>
    public SpatialHashGrid(float cellSize)
    {
        // A zero, infinite or NaN size would make the cell indices meaningless.
        if (cellSize <= 0 || float.IsInfinity(cellSize) || float.IsNaN(cellSize))
            throw new ArgumentException("Cell size must be finite & positive", nameof(cellSize));

        _cellSize = cellSize;
        _grid = new Dictionary<(int, int), List<SpatialItem>>();
        _itemCount = 0;
    }

    /// <summary>
    /// Converts world coordinates to cell grid indices.
    /// </summary>
    private (int cx, int cy) GetCellIndex(float x, float y)
        => ((int)Math.Floor(x / _cellSize), (int)Math.Floor(y / _cellSize));
    /// <summary>
    /// Inserts an item at the specified world position.
    /// </summary>
    public void Insert(T item, float x, float y)
    {
        if (item == null) throw new ArgumentNullException(nameof(item));

        var cellIdx = GetCellIndex(x, y);
        if (!_grid.TryGetValue(cellIdx, out var cell))
        {
            cell = new List<SpatialItem>();
            _grid[cellIdx] = cell;
        }

        cell.Add(new SpatialItem(item, x, y));
        _itemCount++;
    }

    /// <summary>
    /// Queries for all items within a radius of the given world position.
    /// </summary>
    public IEnumerable<T> Query(float x, float y, float radius)
    {
        // Distances are compared squared, which avoids a square root for each item.
        float radiusSquared = radius * radius;

        // Get range of cells to check (cells that could contain items within radius)
        // When the radius is no larger than the cell size, at most 9 cells are searched
        int minCellX = (int)Math.Floor((x - radius) / _cellSize);
        int maxCellX = (int)Math.Floor((x + radius) / _cellSize);
        int minCellY = (int)Math.Floor((y - radius) / _cellSize);
        int maxCellY = (int)Math.Floor((y + radius) / _cellSize);

        for (int cx = minCellX; cx <= maxCellX; cx++)
        {
            for (int cy = minCellY; cy <= maxCellY; cy++)
            {
                if (!_grid.TryGetValue((cx, cy), out var cell)) continue;

                foreach (var item in cell)
                {
                    float distX = item.X - x;
                    float distY = item.Y - y;
                    if (distX * distX + distY * distY <= radiusSquared)
                    {
                        yield return item.Item;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Queries for the nearest item to the given position.
    /// </summary>
    public T? QueryNearest(float x, float y, float radius)
    {
        T? nearest = default;
        // The search radius sets the starting best distance, so items beyond it are never
        // returned; if nothing is found the result is default(T).
        float nearestDistSquared = radius * radius;

        int minCellX = (int)Math.Floor((x - radius) / _cellSize);
        int maxCellX = (int)Math.Floor((x + radius) / _cellSize);
        int minCellY = (int)Math.Floor((y - radius) / _cellSize);
        int maxCellY = (int)Math.Floor((y + radius) / _cellSize);

        for (int cx = minCellX; cx <= maxCellX; cx++)
        {
            for (int cy = minCellY; cy <= maxCellY; cy++)
            {
                if (!_grid.TryGetValue((cx, cy), out var cell)) continue;

                foreach (var item in cell)
                {
                    float distX = item.X - x;
                    float distY = item.Y - y;
                    float distSquared = distX * distX + distY * distY;

                    // With <=, a tie goes to the item visited last.
                    if (distSquared <= nearestDistSquared)
                    {
                        nearestDistSquared = distSquared;
                        nearest = item.Item;
                    }
                }
            }
        }

        return nearest;
    }

    /// <summary>
    /// Clears all items from the grid.
    /// </summary>
    public void Clear()
    {
        _grid.Clear();
        _itemCount = 0;
    }

    private struct SpatialItem
    {
        public T Item;
        public float X;
        public float Y;
        public SpatialItem(T item, float x, float y)
        {
            Item = item;
            X = x;
            Y = y;
        }
    }
}
