using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.PoleData;
using DipsStereonet;
using DipsStereonet.SpatialIndex;
using StereonetRender.SKRender;
using StereonetRender.SKRender.SKEntities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace StereonetRender.BaseRender
{

    /// <summary>
    /// A 2D selection view which manages a collection of poles from the 
    /// DipsStereonet engine. The projection function maps each pole's
    /// trend/plunge to logical coordinates.
    /// 
    /// The challenge with maintainting a responsive, clean interface between the mouse
    /// and the geometry is performance. Every effort should be made to make the "hot"
    /// paths - mouse adjacent - efficient. We do this using a simple pattern:
    /// 
    /// 1. Each visible pole is projected to its logical position and inserted
    ///    into a spatial hash grid.
    ///
    ///    We also establish a pair of Dictionaries. The first is a mapping
    ///    from Pole -> SKPoleEntity. The second is a mapping from SKPoleEntity -> Pole.
    ///    This bi-gram map allows us to establish a quick route from the geomerty to
    ///    to the business entity.
    ///    
    /// 2. During a mouse hit-test, the mouse position in the Logical Coordinate Space 
    ///    is used to query the spatial grid for the nearest pole within the hit radius.
    ///
    ///    If there is a hit, we return the pole and its drawable entity.
    /// </summary>
    public class PoleCollectionSelectionView : IHoverableCollectionView2D
    {
        /// <summary>
        /// Both maps are built once in the constructor and never change, so OwnsEntity and the hit
        /// test always see the same pole set.
        /// </summary>
        private readonly Dictionary<Pole, SKPoleEntity> _poleToEntityMap;
        /// <summary>
        /// The constructor throws if two poles share one entity, because entities become keys here.
        /// </summary>
        private readonly Dictionary<SKPoleEntity, Pole> _entityToPoleMap;
        private SKPoleEntity? _hoveredEntity = null;
        private readonly HashSet<Pole> _selectedPoles = new();
        /// <summary>
        /// Queried on every hit test; a missing value means no hit.
        /// </summary>
        private readonly Func<Maybe<Vector2D>> _getMousePositionLogical;
        private Func<TrendPlunge, Vector2D>? _projectionFunction;
        private SpatialHashGrid<Pole>? _spatialGrid;

        // Suppresses redraws of this layer during bulk selection changes
        private readonly ISuppressable? _suppressableLayer;

        // DETAIL LEVELS - Performance tuning constants
        private const float SPATIAL_GRID_CELL_SIZE = 0.08f; // Logical units, relative to 3D stereonet unit, depdendent on _projectionFunction
        private const float HIT_TEST_RADIUS = 0.035f;        // Detection area on low res layers, relative to 3D stereonet unit, depdendent on _projectionFunction

        public PoleCollectionSelectionView(Dictionary<Pole, (SKPoleEntity Entity, SKPlaneEntity PlaneEntity)> skEntMapping,
                                                 Func<Maybe<Vector2D>> getMousePositionLogical,
                                                 Func<TrendPlunge, Vector2D>? projectionFunction,
                                                 ISuppressable? suppressableLayer = null)
        {
            // The plane entities in the mapping are dropped; only the pole entities take part in
            // selection and hover.
            _poleToEntityMap = skEntMapping.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Entity);
            _entityToPoleMap = skEntMapping.ToDictionary(kvp => kvp.Value.Entity, kvp => kvp.Key);
            _getMousePositionLogical = getMousePositionLogical;
            _projectionFunction = projectionFunction;
            _suppressableLayer = suppressableLayer;

            BuildSpatialGrid();
        }

        /// <summary>
        /// Builds the spatial grid for efficient hit testing
        /// </summary>
        private void BuildSpatialGrid()
        {
            // Without a projection there is no grid, and HitTest then always returns no hit.
            if (_projectionFunction is null)
            {
                _spatialGrid = null;
                return;
            }

            // A fresh grid is built each time, so poles that became hidden drop out and newly
            // visible ones are added.
            _spatialGrid = new SpatialHashGrid<Pole>(SPATIAL_GRID_CELL_SIZE);

            foreach (var (pole, skPoleEntity) in _poleToEntityMap)
            {
                // Eack check is needed here, because the "can be seen" is dependent on the containing structure
                if (skPoleEntity.IsVisible)
                {
                    // Get logical position of pole
                    var v2d = _projectionFunction(skPoleEntity.Entity);

                    // Insert into spatial grid
                    _spatialGrid.Insert(pole, (float)v2d.X, (float)v2d.Y);
                }
            }
        }

        /// <summary>
        /// Rebuilds the spatial grid with updated dimensions (call when control is resized)
        /// </summary>
        public void RebuildSpatialGrid(Func<TrendPlunge, Vector2D> updatedProjectionFunc)
        {
            // Visibility changes are also picked up only through this rebuild; the grid is not
            // refreshed otherwise.
            _projectionFunction = updatedProjectionFunc;
            BuildSpatialGrid();
        }

        // IViewManager2D implementation.

        public object BusinessEntity => this;

        /// <summary>
        /// Enumerates all SKPoleEntity instances managed by this view
        /// </summary>
        public IEnumerable<IDrawableEntity<SKRenderContext>> GetSelectableEntities()
        {            
            // Includes hidden poles, although only visible ones can be hit.
            return _poleToEntityMap.Values;
        }

        // IViewManager2D Implementation
        public Type ManagedEntityType => typeof(Pole);

        public bool OwnsEntity(object businessEntity)
        {
            if (businessEntity is Pole pole)
                return _poleToEntityMap.ContainsKey(pole);
            return false;
        }

        // IHierarchyView2DEntity Implementation

        public IEnumerable<object> GetSelectedBusinessEntities() => _selectedPoles;

        /// <summary>
        /// Finds the nearest pole entity under the cursor, if any.
        /// Returns tuple of (BusinessEntity, ISelectableEntity) or (null, null) if nothing hit.
        /// </summary>
        public (object? businessEntity, IDrawableEntity<SKRenderContext>? drawableEntity) HitTest<TContext>(IIsEntityInsideRegion<IDrawableEntity<SKRenderContext>, PointRegion, TContext> region)
        {
            // The region argument is not used for the position; the logical mouse position comes
            // from the supplied callback instead.
            if (_spatialGrid is null || _projectionFunction is null)
                return (null, null);

            var r = region.GetRegion();

            var mousePositionLogicalMaybe = _getMousePositionLogical?.Invoke();

            // Both levels are checked: the nullable from a missing callback and the Maybe from a
            // cursor with no position.
            if (mousePositionLogicalMaybe != null && mousePositionLogicalMaybe.HasValue && mousePositionLogicalMaybe.Value.HasValue)
            {
                var mousePosLogical = mousePositionLogicalMaybe.Value.Value;

                var mouseLogxf = (float)mousePosLogical.X;
                var mouseLogyf = (float)mousePosLogical.Y;

                // Find the nearest Pole Business Entity
                var hit = _spatialGrid.QueryNearest(mouseLogxf, mouseLogyf, HIT_TEST_RADIUS);
                // The map check guards against a grid entry with no entity.
                if (hit is not null && _poleToEntityMap.TryGetValue(hit, out var poleDrawableEntity))
                {
                    return (hit, poleDrawableEntity);
                }
            }
            return (null, null);
        }

        /// <summary>
        /// Uses suppressable layer to set entire selection state. 
        /// Clears the previous selection and selects each given pole managed by this view.
        /// 
        /// This "outer layer" should take care of what delta changes to make
        /// rather than mutually exlusive selection, as that involves multiple 
        /// passes of the DB. Just set the lot, and we let the higher level logic
        /// evolve.
        /// </summary>
        public void SelectBusinessEntities(IEnumerable<object> businessEntities)
        {
            // SUPPRESS - credible change in visual elements from setting this up
            using var token = _suppressableLayer?.AcquireSuppressionToken();
            
            // Entities are cleared before the set is emptied, so none stays drawn as selected
            // without being tracked.
            foreach (var pole in _selectedPoles)
            {
                if (_poleToEntityMap.TryGetValue(pole, out var poleDrawableEntity))
                    poleDrawableEntity.IsSelected = false;
            }

            _selectedPoles.Clear();

            foreach(var maybePole in businessEntities)
            {
                // Objects that are not managed poles, and duplicates, are ignored, so the set
                // holds only poles this view owns.
                if (maybePole is Pole pole && _poleToEntityMap.TryGetValue(pole, out var poleDrawableEntity))
                {
                    poleDrawableEntity.IsSelected = true;
                    _selectedPoles.Add(pole);
                }
            }
        }

        /// <summary>
        /// The previous entity is always unhighlighted first; a non-pole or null argument leaves
        /// nothing hovered.
        /// </summary>
        public void HoverBusinessEntity(object? businessEntity, IDrawableEntity<SKRenderContext>? drawableEntity)
        {
            // Remove hover from previous entity
            if (_hoveredEntity is not null)
            {
                _hoveredEntity.IsHighlight = false;
            }

            if (drawableEntity is SKPoleEntity skSelectionEntity)
            {
                skSelectionEntity.IsHighlight = true;
                _hoveredEntity = skSelectionEntity;
            }
            else
                _hoveredEntity = null;
        }

        /// <summary>
        /// Handles Shift+click on members of the collection.
        /// 
        /// Shift+click semantics: If the pole is currently unselected, select it without clearing
        /// other selections. If the pole is currently selected, unselect it.
        /// 
        /// </summary>
        public void OnEntitySelected(bool isSelected, object? businessEntity = null, IDrawableEntity<SKRenderContext>? drawableEntity = null)
        {
            // A true flag toggles one pole and keeps the rest; a false flag clears the whole
            // selection. A pole this view does not own is ignored.
            if (isSelected)
            {
                    // See if it this is a managed pole entity            
                if (businessEntity is Pole managedPole && _poleToEntityMap.TryGetValue(managedPole, out var skPoleEntityInSet))
                {
                    if (_selectedPoles.Contains(managedPole))
                    {
                        skPoleEntityInSet.IsSelected = false;
                        _selectedPoles.Remove(managedPole);
                    }
                    else
                    {
                        skPoleEntityInSet.IsSelected = true;
                        _selectedPoles.Add(managedPole);
                    }
                }
            }
            else
            {
                // SUPPRESS - credible change in visual elements from setting this up
                using var token = _suppressableLayer?.AcquireSuppressionToken();

                // Clear all selections in this container
                foreach (var pole in _selectedPoles)
                {
                    if (_poleToEntityMap.TryGetValue(pole, out var skPoleEntity))
                        skPoleEntity.IsSelected = false;
                }
                _selectedPoles.Clear();
            }
        }
        /// <summary>
        /// Only entities mapped back to a pole count as hovered; anything else clears the hover.
        /// </summary>
        public void OnEntityHovered(bool isHovered, IDrawableEntity<SKRenderContext> hoveredEntity)
        {
            if (isHovered && hoveredEntity is SKPoleEntity skPoleEntity && _entityToPoleMap.TryGetValue(skPoleEntity, out var pole))
            {
                // Mouse is over a pole entity - set hover
                HoverBusinessEntity(pole, skPoleEntity);
            }
            else
            {
                // Mouse is not over any pole entity - clear hover
                HoverBusinessEntity(null, null);
            }
        }

        public string BuildTooltipText(IDrawableEntity<SKRenderContext>? hoveredEntity)
        {
            return string.Empty;
        }

        /// <summary>
        /// Dispose resources and clear selection state
        /// </summary>
        public void Dispose()
        {
            // Clear selection state
            foreach (var skPoleEntity in _poleToEntityMap.Values)
            {
                // Resets flags on every entity, not only the selected ones, so shared entities are
                // left in a neutral state.
                skPoleEntity.IsSelected = false;
                skPoleEntity.IsHighlight = false;
            }
            _selectedPoles.Clear();
            _hoveredEntity = null;

            // Clear spatial grid
            _spatialGrid?.Clear();
            _spatialGrid = null;
        }
    }
}
