using CSharpFunctionalExtensions;
using StereonetRender.SKRender;
using StereonetRender.SKRender.SKEntities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace StereonetRender.BaseRender
{
    /// <summary>
    /// A selection manager for 2D renderers that handles selection and hover of entities
    /// across different view types. Supports exact match selectable entities, collection-based routing,
    /// and layer-based hit testing.
    /// </summary>
    public class SelectionManager2D : IDisposable
    {
        /// <summary>
        /// Layers in this set appear in the prioritized hit-test list unless they are also in
        /// _disabledLayers; layers never added here are skipped whenever a priority resolver is
        /// set.
        /// </summary>
        readonly HashSet<IDrawLayerBase> _selectableLayers = new HashSet<IDrawLayerBase>();
        /// <summary>
        /// Only layers already in _selectableLayers are added here, so disabling keeps registration
        /// intact and enabling simply removes the entry.
        /// </summary>
        readonly HashSet<IDrawLayerBase> _disabledLayers = new HashSet<IDrawLayerBase>();
        readonly HashSet<ISelectableEntity2DView> _selectedViews = new HashSet<ISelectableEntity2DView>();
        readonly List<IBusinessEntityResolver> _resolvers = new List<IBusinessEntityResolver>();
        /// <summary>
        /// Reverse index from each drawable to its owning view; the last registration of a drawable
        /// wins when two views share it.
        /// </summary>
        readonly Dictionary<IDrawableEntity<SKRenderContext>, ISelectableEntity2DView> _entityToViewMap =
            new Dictionary<IDrawableEntity<SKRenderContext>, ISelectableEntity2DView>();
        /// <summary>
        /// Forward index kept so unregistering or re-registering a view can remove exactly the
        /// drawables it added before, even if the view's current entity list changed.
        /// </summary>
        readonly Dictionary<ISelectableEntity2DView, HashSet<IDrawableEntity<SKRenderContext>>> _viewToEntitiesMap =
            new Dictionary<ISelectableEntity2DView, HashSet<IDrawableEntity<SKRenderContext>>>();
        /// <summary>
        /// At most one collection view per layer; registering a second collection on the same layer
        /// replaces the earlier mapping, but its resolver stays in _resolvers.
        /// </summary>
        readonly Dictionary<IDrawLayerBase, ISelectableCollectionView2D> _layerToCollectionView =
            new Dictionary<IDrawLayerBase, ISelectableCollectionView2D>();
        
        /// <summary>
        /// When null, hit testing falls back to unordered registration order and ignores layer
        /// enable or disable state entirely.
        /// </summary>
        Func<IDrawLayerBase, int> _layerPriorityResolver;
        DictionaryResolver _dictionaryResolver;
        /// <summary>
        /// Null means stale; every mutation of layers, mappings or disabled state must reset it to
        /// null or hit testing returns outdated pairs.
        /// </summary>
        List<(IDrawableEntity<SKRenderContext> Entity, ISelectableEntity2DView View)> _cachedSortedHitTestItems;
        bool _isMultiSelectionMode;
        IHoverableEntity2DView _currentHoveredView;

        /// <summary>
        /// Callback for when selection changes (Selection Panel integration).
        /// </summary>
        public Action<IReadOnlyList<object>> SelectionChanged { get; set; }

        /// <summary>
        /// Callback for when properties should be displayed (Properties Panel integration).
        /// </summary>
        public Action<object> PropertiesChanged { get; set; }

        /// <summary>
        /// Gets the current number of selected views.
        /// </summary>
        public int SelectedCount => _selectedViews.Count;

        /// <summary>
        /// Initializes a new instance of SelectionManager2D with an optional layer priority resolver.
        /// </summary>
        /// <param name="layerPriorityResolver">Delegate to derive selection priority from a layer</param>
        public SelectionManager2D(Func<IDrawLayerBase, int> layerPriorityResolver = null)
        {
            _layerPriorityResolver = layerPriorityResolver;
        }

        /// <summary>
        /// Sets the layer priority resolver delegate.
        /// </summary>
        /// <param name="layerPriorityResolver">Delegate to derive selection priority from a layer</param>
        public void SetLayerPriorityResolver(Func<IDrawLayerBase, int> layerPriorityResolver)
        {
            if (layerPriorityResolver == null)
                throw new ArgumentNullException(nameof(layerPriorityResolver));

            _layerPriorityResolver = layerPriorityResolver;
        }

        /// <summary>
        /// Gets or creates the dictionary resolver for exact match entities.
        /// </summary>
        DictionaryResolver GetOrCreateDictionaryResolver()
        {
            if (_dictionaryResolver == null)
            {
                _dictionaryResolver = new DictionaryResolver(this);
                // Kept at index 0 so exact business-entity matches are tried before any type-based
                // collection resolver that could also claim the same object.
                _resolvers.Insert(0, _dictionaryResolver); // Dictionary first for O(1) lookup
            }
            return _dictionaryResolver;
        }

        // === REGISTRATION ===

        /// <summary>
        /// Registers a selectable entity view during layer initialization.
        /// Uses Dictionary for O(1) exact matching with businessEntity.
        /// </summary>
        /// <param name="view">The selectable view to register</param>
        /// <param name="layer">The layer containing the view</param>
        public void RegisterSelectableEntityView(ISelectableEntity2DView view, IDrawLayerBase layer)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));
            if (layer == null)
                throw new ArgumentNullException(nameof(layer));

            // Register with dictionary resolver for exact match (BusinessEntity as key)
            GetOrCreateDictionaryResolver().Register(view.BusinessEntity, view);

            // Also maintain DrawableEntity mappings for backward compatibility
            var entities = new HashSet<IDrawableEntity<SKRenderContext>>();
            // The layer argument is not recorded here; the view is only hit-tested if its
            // drawables appear in the Ents of a layer added separately with AddSelectableLayer.
            foreach (var entity in view.GetSelectableEntities())
            {
                _entityToViewMap[entity] = view;
                entities.Add(entity);
            }
            _viewToEntitiesMap[view] = entities;

            // Invalidate hit test cache
            _cachedSortedHitTestItems = null;
        }

        /// <summary>
        /// Registers a selectable collection view (like DecimatingView2D) that contains multiple business entities.
        /// Adds the layer to the selectable list and creates a TypeBasedCollectionResolver.
        /// </summary>
        /// <param name="collectionView">The selectable collection view to register</param>
        /// <param name="layer">The layer containing the collection view</param>
        public void RegisterSelectableCollectionView(ISelectableCollectionView2D collectionView, IDrawLayerBase layer)
        {
            if (collectionView == null)
                throw new ArgumentNullException(nameof(collectionView));
            if (layer == null)
                throw new ArgumentNullException(nameof(layer));

            // Create TypeBasedCollectionResolver for this collection view
            var collectionResolver = new TypeBasedCollectionResolver(collectionView.ManagedEntityType, collectionView);
            // Resolvers are appended, so earlier collection registrations are consulted first when
            // two collections manage overlapping types.
            _resolvers.Add(collectionResolver);

            // Map layer to collection view for hit testing
            _layerToCollectionView[layer] = collectionView;

            // Add layer to selectable layers
            _selectableLayers.Add(layer);

            // Invalidate hit test cache since layers changed
            _cachedSortedHitTestItems = null;
        }

        /// <summary>
        /// Unregisters a selectable collection view and removes it from all data structures.
        /// Also removes its resolver.
        /// </summary>
        /// <param name="collectionView">The collection view to unregister</param>
        public void UnregisterSelectableCollectionView(ISelectableCollectionView2D collectionView)
        {
            if (collectionView == null) return;

            // Clear hover state if this collection is being hovered
            if (_currentHoveredView == collectionView)
            {
                // Hover is cleared first so the view receives its unhover notification while it is
                // still known to the manager.
                ClearHoverState();
            }

            // Remove from selected views if present
            if (_selectedViews.Contains(collectionView))
            {
                _selectedViews.Remove(collectionView);
                // Deselection is announced to the view before its mappings are dropped, and the
                // panels are told immediately because the selected set changed.
                collectionView.OnEntitySelected(false);
                SendSelectionCallbacks();
            }

            // Remove from layer mapping
            var layer = _layerToCollectionView.FirstOrDefault(kvp => kvp.Value == collectionView).Key;
            if (layer != null)
            {
                _layerToCollectionView.Remove(layer);
            }

            // Remove resolver for this collection view
            var resolver = _resolvers.OfType<TypeBasedCollectionResolver>()
                .FirstOrDefault(r => r.ManagesCollectionView(collectionView));
            if (resolver != null)
            {
                _resolvers.Remove(resolver);
            }

            // Invalidate hit test cache since layers changed
            _cachedSortedHitTestItems = null;
        }

        /// <summary>
        /// Unregisters a selectable entity view and removes it from all data structures.
        /// </summary>
        /// <param name="view">The view to unregister</param>
        public void UnregisterSelectableEntityView(ISelectableEntity2DView view)
        {
            if (view == null) return;

            // Clear hover state if this view is being hovered
            if (_currentHoveredView == view)
            {
                ClearHoverState();
            }

            // Remove from selected views if present
            if (_selectedViews.Contains(view))
            {
                _selectedViews.Remove(view);
                view.OnEntitySelected(false);
                SendSelectionCallbacks();
            }

            // Remove from entity mappings
            if (_viewToEntitiesMap.TryGetValue(view, out var entities))
            {
                foreach (var entity in entities)
                {
                    _entityToViewMap.Remove(entity);
                }
                _viewToEntitiesMap.Remove(view);
            }

            // Remove from dictionary resolver
            _dictionaryResolver?.Unregister(view.BusinessEntity);

            // Invalidate hit test cache
            _cachedSortedHitTestItems = null;
        }

        /// <summary>
        /// Re-registers a selectable entity view after its entities changed.
        /// </summary>
        /// <param name="view">The view to re-register</param>
        /// <param name="layer">The layer containing the view</param>
        public void ReRegisterSelectableEntityView(ISelectableEntity2DView view, IDrawLayerBase layer)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));
            if (layer == null)
                throw new ArgumentNullException(nameof(layer));

            // Clear old entity mappings for this view
            if (_viewToEntitiesMap.TryGetValue(view, out var oldEntities))
            {
                // Only the reverse index is cleared here; the forward entry is overwritten below,
                // so stale drawables no longer resolve to this view.
                foreach (var entity in oldEntities)
                {
                    _entityToViewMap.Remove(entity);
                }
            }

            // Re-register with updated entities
            var entities = new HashSet<IDrawableEntity<SKRenderContext>>();
            foreach (var entity in view.GetSelectableEntities())
            {
                _entityToViewMap[entity] = view;
                entities.Add(entity);
            }
            _viewToEntitiesMap[view] = entities;

            // Re-register with dictionary resolver (update business entity mapping)
            GetOrCreateDictionaryResolver().Register(view.BusinessEntity, view);

            // Invalidate hit test cache
            _cachedSortedHitTestItems = null;
        }

        // === SELECTION & HOVER ===
        
        /// <summary>
        /// Handles selection of an entity in the view.
        /// </summary>
        /// <param name="view">The view containing the selected entity</param>
        /// <param name="isMultiSelect">Whether multi-select mode is active</param>
        /// <param name="businessEntity">The business entity associated with the selection (optional, will be inferred if not provided)</param>
        /// <param name="drawableEntity">The drawable entity that was selected (optional, will overwrite ents collection if provided)</param>
        public void HandleEntitySelection(ISelectableEntity2DView view, bool isMultiSelect, object businessEntity = null, IDrawableEntity<SKRenderContext> drawableEntity = null)
        {
            if (view == null) return;

            // Set multi-selection mode at start (either click or escape key can change it)
            SetMultiSelectionMode(isMultiSelect);

            // Handle selection logic
            if (_isMultiSelectionMode && view is ISelectableCollectionView2D)
            {
                // In multi-select mode with collection views, always add (canonical types don't toggle)
                // This allows building selection from multiple clicks
                if (!_selectedViews.Contains(view))
                {
                    _selectedViews.Add(view);
                }
                view.OnEntitySelected(true, businessEntity, drawableEntity);
            }
            else if (_isMultiSelectionMode)
            {
                // In multi-select mode, toggle selection for non-collection views
                if (_selectedViews.Contains(view))
                {
                    _selectedViews.Remove(view);
                    view.OnEntitySelected(false, businessEntity, drawableEntity);
                }
                else
                {
                    _selectedViews.Add(view);
                    view.OnEntitySelected(true, businessEntity, drawableEntity);
                }
            }
            else
            {
                // In single-select mode, clear others and select this one
                ClearAllSelections(sendCallbacks: false);
                _selectedViews.Add(view);
                view.OnEntitySelected(true, businessEntity, drawableEntity);
            }
            
            SendSelectionCallbacks();
        }

        /// <summary>
        /// Handles external selection requests (e.g., from Selection Panel).
        /// Can handle both single-select and multi-select operations.
        /// </summary>
        /// <param name="selectedBusinessEntities">The business entities that should be selected</param>
        public void OnRequestSelection(IReadOnlyList<object> selectedBusinessEntities)
        {
            if (selectedBusinessEntities == null) return;

            // Set multi-selection mode based on entity count
            bool isMultiSelect = selectedBusinessEntities.Count > 1;
            SetMultiSelectionMode(isMultiSelect);

            // Clear current selection
            ClearAllSelections(sendCallbacks: false);

            // Group entities by view for efficient handling
            var entitiesByView = new Dictionary<ISelectableEntity2DView, List<object>>();
            foreach (var businessEntity in selectedBusinessEntities)
            {
                // Resolve the view for this business entity
                ISelectableEntity2DView view = null;
                // First resolver to return a view wins; the dictionary resolver, when present, is
                // at index 0 and so takes precedence.
                foreach (var resolver in _resolvers)
                {
                    view = resolver.ResolveView(businessEntity);
                    if (view != null) break;
                }
                // Entities that no resolver claims are dropped silently and never reach any view.
                if (view != null)
                {
                    if (!entitiesByView.ContainsKey(view))
                    {
                        entitiesByView[view] = new List<object>();
                    }
                    entitiesByView[view].Add(businessEntity);
                }
            }

            // Handle selection for each view
            foreach (var kvp in entitiesByView)
            {
                var view = kvp.Key;
                var entities = kvp.Value;

                _selectedViews.Add(view);

                // If this is a collection view, use the canonical method to select specific entities
                if (view is ISelectableCollectionView2D collectionView)
                {
                    // The collection receives all its requested entities in one call, e.g. three
                    // points from one collection give one call with a list of three.
                    collectionView.SelectBusinessEntities(entities);
                }
                else
                {
                    // For regular views, just call OnEntitySelected
                    view.OnEntitySelected(true);
                }
            }
        }
        
        /// <summary>
        /// Clears all selections across all views.
        /// </summary>
        /// <param name="sendCallbacks">Whether to send selection callbacks</param>
        public void ClearAllSelections(bool sendCallbacks = true)
        {
            // Iterates a copy because a view's OnEntitySelected handler may call back into the
            // manager and alter the set.
            foreach (var view in _selectedViews.ToList())
            {
                view.OnEntitySelected(false);
            }
            _selectedViews.Clear();
            
            if (sendCallbacks)
            {
                SendSelectionCallbacks();
            }
        }

        /// <summary>
        /// Handles hover events for views.
        /// </summary>
        /// <param name="view">The hoverable view, or null if not hovering over anything</param>
        /// <param name="hoveredEntity">The entity being hovered (from the view's ResolveEntityAt), or null</param>
        /// <param name="isHovered">Whether the view is being hovered</param>
        public void HandleEntityHover(IHoverableEntity2DView view, IDrawableEntity<SKRenderContext> hoveredEntity, bool isHovered)
        {
            // Clear previous hover if different
            if (_currentHoveredView != null && (_currentHoveredView != view || !isHovered || hoveredEntity == null))
            {
                _currentHoveredView.OnEntityHovered(false, null);
            }

            // Set new hover state
            if (view != null && isHovered && hoveredEntity != null)
            {
                view.OnEntityHovered(true, hoveredEntity);
                _currentHoveredView = view;
            }
            else
            {
                _currentHoveredView = null;
            }
        }
        
        /// <summary>
        /// Handles the escape key to clear all selections.
        /// </summary>
        public void OnEscapeKey()
        {
            if (_selectedViews.Count > 0)
            {
                ClearAllSelections(sendCallbacks: true);
            }
        }
        
        /// <summary>
        /// Clears the current hover state.
        /// </summary>
        public void ClearHoverState()
        {
            if (_currentHoveredView != null)
            {
                _currentHoveredView.OnEntityHovered(false, null);
                _currentHoveredView = null;
            }
        }
        
        /// <summary>
        /// Gets the business entities currently selected across all views.
        /// </summary>
        public IReadOnlyList<object> GetSelectedBusinessEntities()
        {
            // Collect from all resolvers
            var result = new List<object>();
            // Results are concatenated in resolver order, so the dictionary resolver's entities
            // come first and duplicates are not removed.
            foreach (var resolver in _resolvers)
            {
                result.AddRange(resolver.GetSelectedBusinessEntities());
            }
            return result;
        }
        

        /// <summary>
        /// Gets entities for hit testing in correct z-order.
        /// Sorted by layer priority (high to low), then by entity order within each layer (reversed for proper hit testing).
        /// </summary>
        public IEnumerable<(IDrawableEntity<SKRenderContext> Entity, ISelectableEntity2DView View)> GetEntitiesForHitTesting()
        {
            if (_cachedSortedHitTestItems == null)
            {
                _cachedSortedHitTestItems = BuildSortedHitTestList();
            }

            return _cachedSortedHitTestItems;
        }

        /// <summary>
        /// Builds the sorted hit test list from selectable layers.
        /// Layers are ordered by priority (high to low); within each layer,
        /// entities are added in reverse order (last entity first).
        /// </summary>
        List<(IDrawableEntity<SKRenderContext> Entity, ISelectableEntity2DView View)> BuildSortedHitTestList()
        {
            var items = new List<(IDrawableEntity<SKRenderContext> Entity, ISelectableEntity2DView View)>();

            // If no priority resolver, just iterate in simple order (order doesn't matter for mixed entity/collection)
            if (_layerPriorityResolver == null)
            {
                foreach (var collectionView in _layerToCollectionView.Values)
                {
                    items.Add((null, collectionView));
                }
                foreach (var (entity, view) in _entityToViewMap)
                {
                    items.Add((entity, view));
                }
                return items;
            }

            // OrderByDescending is stable, so layers of equal priority keep HashSet enumeration
            // order, which is not guaranteed.
            var sortedLayers = _selectableLayers
                .Where(layer => !_disabledLayers.Contains(layer))
                .OrderByDescending(layer => _layerPriorityResolver(layer))
                .ToList();

            // Walk enabled layers from high to low priority
            foreach (var layer in sortedLayers.ToList())
            {
                // Add collection view for this layer if it exists (collections take precedence for hit testing)
                if (_layerToCollectionView.TryGetValue(layer, out var collectionView))
                {
                    items.Add((null, collectionView));
                }

                // Add layer's entities in reverse order
                if (layer is IEntDrawLayer<SKRenderContext, IDrawableEntity<SKRenderContext>> entityLayer)
                {
                    // Last drawn is topmost, so reversing makes the topmost drawable of a layer
                    // hit first. Drawables with no registered view are skipped.
                    foreach (var entity in entityLayer.Ents.Reverse())  // REVERSED: Last entity first
                    {
                        if (_entityToViewMap.TryGetValue(entity, out var view))
                        {
                            items.Add((entity, view));
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Sets whether multiple selection is currently active.
        /// </summary>
        void SetMultiSelectionMode(bool isMultiSelectionMode)
        {
            _isMultiSelectionMode = isMultiSelectionMode;
        }
        
        /// <summary>
        /// Sends selection and properties callbacks.
        /// </summary>
        void SendSelectionCallbacks()
        {
            var selectedEntities = GetSelectedBusinessEntities();
            
            SelectionChanged?.Invoke(selectedEntities);
            
            // Send properties only if exactly one view is selected
            if (_selectedViews.Count == 1)
            {
                PropertiesChanged?.Invoke(selectedEntities?.FirstOrDefault());
            }
            else
            {
                PropertiesChanged?.Invoke(null);
            }
        }
        
        /// <summary>
        /// Checks if a specific view is currently selected.
        /// </summary>
        public bool IsViewSelected(ISelectableEntity2DView view)
        {
            return _selectedViews.Contains(view);
        }
        
        /// <summary>
        /// Adds a new selectable layer.
        /// </summary>
        public void AddSelectableLayer(IDrawLayerBase layer)
        {
            // Adding a layer that is already present has no effect besides invalidating the cache.
            _selectableLayers.Add(layer);
            _cachedSortedHitTestItems = null; // Invalidate cache
        }
        
        /// <summary>
        /// Removes a selectable layer.
        /// </summary>
        public void RemoveSelectableLayer(IDrawLayerBase layer)
        {
            // Removing a layer does not clear it from _disabledLayers, so re-adding it keeps it
            // disabled.
            _selectableLayers.Remove(layer);
            _cachedSortedHitTestItems = null; // Invalidate cache
        }
        
        /// <summary>
        /// Disables selection for a layer (keeps it registered but skips during hit testing).
        /// </summary>
        public void DisableLayerSelection(IDrawLayerBase layer)
        {
            if (_selectableLayers.Contains(layer))
            {
                _disabledLayers.Add(layer);
                _cachedSortedHitTestItems = null; // Invalidate cache
            }
        }
        
        /// <summary>
        /// Enables selection for a previously disabled layer.
        /// </summary>
        public void EnableLayerSelection(IDrawLayerBase layer)
        {
            if (_disabledLayers.Remove(layer))
            {
                _cachedSortedHitTestItems = null; // Invalidate cache
            }
        }
        

        public void Dispose()
        {
            ClearHoverState();
            // No callbacks fire on dispose, so panels are not told the selection became empty.
            ClearAllSelections(sendCallbacks: false);
            _selectableLayers.Clear();
            _resolvers.Clear();
            _dictionaryResolver = null;
            _entityToViewMap.Clear();
            _viewToEntitiesMap.Clear();
            _layerToCollectionView.Clear();
            _cachedSortedHitTestItems = null;
        }
    }
}
